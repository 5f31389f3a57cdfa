/*
 * Builds an undirected graph over clustered geometries, linking each pair whose first descriptor
 * points lie within a search distance and storing that distance on the edge. The constructor then
 * relabels edges in two passes that share the Graph property. joinEnds gives each edge a
 * direction-independent key, keeps only edges whose distance matches another edge with the same
 * key, and numbers those sets as components. findEdgeRelationships then splits each component into
 * finer groups and renumbers them. Graph.Edges is replaced after each pass, so edges dropped by
 * either pass are gone from the final graph.
 */
using Clustering;
using Rhino.Geometry;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.Graph;

namespace Chonk.Search
{
    public partial class ObjectGraph 
    {
        internal UndirectedGraph<GeometryIndex, EnrichedEdge<SearchEdge>> Graph { get; private set; }

        public ObjectGraph(Chonk.GroupingByDescriptor.ClusterByDescriptorCreator input, double searchDistance)
        {
            // Must run first, because createEdgeLabels reads Graph.Nodes and Graph.Edges.
            initializeGraph(input, searchDistance);
            createEdgeLabels();
        }
        private void initializeGraph(GroupingByDescriptor.ClusterByDescriptorCreator input, double searchDistance)
        {
            GeometryIndex[] nodes = findNodes(input);
            List<int> filteredGeometryIndices = input.GetClusteredIndexes().ToList();
            List<EnrichedEdge<SearchEdge>> edges = new List<EnrichedEdge<SearchEdge>>();
            // Starting j at i + 1 visits each unordered pair once and never pairs a geometry with
            // itself. Only the first descriptor point of each geometry is compared.
            for (int i = 0; i < filteredGeometryIndices.Count; i++)
            {
                int sourceGeometryIndex = filteredGeometryIndices[i];
                var sourcePoint = input.Input.GeometriesDocument[sourceGeometryIndex].DescriptorPoints[0];
                for (int j = i + 1; j < filteredGeometryIndices.Count; j++)
                {
                    int targetGeometryIndex = filteredGeometryIndices[j];
                    var targetPoint = input.Input.GeometriesDocument[targetGeometryIndex].DescriptorPoints[0];
                    double distance = sourcePoint.DistanceTo(targetPoint);
                    // The test is inclusive, so a pair exactly searchDistance apart is still
                    // linked. Endpoints are stored as geometry indices, not as positions in the
                    // filtered list.
                    if (distance <= searchDistance)
                        edges.Add(new EnrichedEdge<SearchEdge>(sourceGeometryIndex, targetGeometryIndex, new SearchEdge(distance)));
                }
            }
            Graph = new UndirectedGraph<GeometryIndex, EnrichedEdge<SearchEdge>>(nodes, edges);
        }
        private GeometryIndex[] findNodes(Chonk.GroupingByDescriptor.ClusterByDescriptorCreator input)
        {
            int[] clusters = input.FilterClusteredIndexes(Common.RangeFromCount(input.Input.GeometriesDocument.Length)).ToArray();
            // Node i pairs document geometry i with the i-th filtered index, so there is one node
            // per filtered index.
            return Common.RangeFromCount(clusters.Length).Select(i => new GeometryIndex(input.Input.GeometriesDocument[i], clusters[i])).ToArray();
        }

        /// <summary>
        /// Create labels for the edges describing the relationships between the geometries.
        /// </summary>
        private void createEdgeLabels()
        {
            // joinEnds must come first because it sets the Component values that
            // findEdgeRelationships groups by.
            joinEnds();
            findEdgeRelationships();
        }
        private void findEdgeRelationships()
        {
                var startEdges = Graph.Edges.Select(e => e.Data.Component).Distinct().ToArray();
                var edgeGroups = new List<List<EnrichedEdge<SearchEdge>>>();
                foreach (int edgeStartNode in startEdges)
                {
                    // Each component is split separately. Only edges inside the returned lists
                    // survive, since Graph.Edges is rebuilt from them below.
                    var edgeSubset = Graph.Edges.Where(e => e.Data.Component == edgeStartNode).ToArray();
                    var newEdges = findEdgeRelationshipsBetween(edgeSubset);
                    edgeGroups.AddRange(newEdges);

                }
                // Groups are renumbered 0, 1, 2, … in list order, so ids stay unique across all
                // original components.
                int groupNumber = 0;
                for (int i = 0; i < edgeGroups.Count; i++)
                {
                    for (int j = 0; j < edgeGroups[i].Count; j++)
                        edgeGroups[i][j].Data.Component = groupNumber;
                    groupNumber++;
                }
                Graph.Edges = edgeGroups.SelectMany(e => e).ToArray();
        }

        private double[] edgeVector(EnrichedEdge<SearchEdge> edge)
        {
            var from = Graph.Nodes[edge.From];
            var to = Graph.Nodes[edge.To];  
            return edgeVector(from, to);
        }
        private static double[] edgeVector(GeometryIndex from, GeometryIndex to)
        {
            var fromPoints = from.GetGeometry().DescriptorPoints;
            var toPoints = to.GetGeometry().DescriptorPoints;
            // Points are concatenated with the lower node index first, so edgeVector(a, b) and
            // edgeVector(b, a) give the same array.
            return  DistanceCalculator.ComputeDistances(from.GetIndex() < to.GetIndex() ? Common.ConcatenateArrays(fromPoints, toPoints) : Common.ConcatenateArrays(toPoints, fromPoints));
        }

        private void joinEnds()
        {
            setEdgeReferenceParallelAndOrthogonality();
            // Edges are grouped by the key set just above, and distances are compared only within
            // a group.
            var edgeGroups = Graph.Edges.GroupBy(e => e.Data.Key).ToArray();
            var edges = new List<EnrichedEdge<SearchEdge>>();
            int groupNumber = 0;
            foreach (var edgeGroup in edgeGroups)
            {
                Dictionary<double, List<EnrichedEdge<SearchEdge>>> edgesByDistance = new Dictionary<double, List<EnrichedEdge<SearchEdge>>>();
                foreach (var edge in edgeGroup)
                {
                    var foundLabel = false;

                    // The first bucket whose key Common.EqualDoubles matches within
                    // Globals.absoluteTolerance takes the edge. A bucket's key stays the distance
                    // of the edge that opened it.
                    foreach (var item in edgesByDistance)
                    {
                        if (Common.EqualDoubles(item.Key, edge.Data.Distance, Globals.absoluteTolerance))
                        {
                            edgesByDistance[item.Key].Add(edge);
                            foundLabel = true;
                            break;
                        }

                    }
                    if (!foundLabel)
                        edgesByDistance[edge.Data.Distance] = Common.ListFromSingleElement(edge);
                }
                // Distances shared by no other edge in the key group are discarded, so unmatched
                // edges never reach the rebuilt list.
                Common.RemoveAll(edgesByDistance, x => x.Count == 1);
                foreach (var set in edgesByDistance)
                {
                    foreach (var subEdge in set.Value)
                    {
                        // groupNumber is not reset per key group, so every surviving bucket across
                        // all keys gets its own component id.
                        subEdge.Data.Component = groupNumber;
                        edges.Add(subEdge);
                    }
                    groupNumber++;
                }
            }
            Graph.Edges = edges;
        }

      
        private void setEdgeReferenceParallelAndOrthogonality()
        {
            // The largest node index is the multiplier that folds two indices into one key.
            var max = Graph.Nodes.Max(x => x.GetIndex());
            for (int i = 0; i < Graph.Edges.Count; i++)
                setEdgeNumber(max, i);
           
        }
        private void setEdgeNumber(int max, int i)
        {
            var edge = Graph.Edges[i];
            var fromIndex = Graph.Nodes[edge.From].GetIndex();
            var toIndex = Graph.Nodes[edge.To].GetIndex();

            // The key is the smaller index times max plus the larger index, so direction does not
            // matter: indices 2 and 5 with max 7 give 2*7+5 = 19 either way.
            var key = fromIndex <= toIndex ? (fromIndex * max + toIndex) : ((toIndex * max) + fromIndex);
            Graph.Edges[i].Data.Key = key;
        }

    }
}
