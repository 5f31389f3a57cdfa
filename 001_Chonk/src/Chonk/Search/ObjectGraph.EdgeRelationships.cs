using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.Graph;

namespace Chonk.Search
{
    public partial class ObjectGraph
    {
        /// <summary>
        /// Groups the edges of one component by their relationship: edges whose vectors are equal within
        /// the tolerance fall in one group. Only groups of two or more edges are kept.
        /// </summary>
        private List<List<EnrichedEdge<SearchEdge>>> findEdgeRelationshipsBetween(EnrichedEdge<SearchEdge>[] edges)
        {
            var groups = new List<List<EnrichedEdge<SearchEdge>>>();
            var groupVectors = new List<double[]>();
            foreach (var edge in edges)
            {
                double[] vector = edgeVector(edge);
                // Compares only with each group's first vector, so the grouping depends on edge
                // order. An edge close to a later member but not to the first one starts its own
                // group.
                int groupIndex = groupVectors.FindIndex(v => Similarity.Same(v, vector, Common.EqualDoubles, Globals.absoluteTolerance));
                if (groupIndex < 0)
                {
                    groupVectors.Add(vector);
                    groups.Add(Common.ListFromSingleElement(edge));
                }
                else
                {
                    groups[groupIndex].Add(edge);
                }
            }
            // Edges in single-edge groups are dropped from the graph by the caller.
            return groups.Where(group => group.Count > 1).ToList();
        }
    }
}
