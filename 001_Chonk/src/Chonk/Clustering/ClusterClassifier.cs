/*
 * Sorts descriptor clusters into four lists by whether their member geometries are flagged
 * External, not External, or both. Classify looks up each cluster's members in the given geometry
 * array, splits their ids by the External flag, and appends the cluster to exactly one list. The
 * lists are never cleared, so repeated calls keep adding to them.
 */
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Clustering
{
    class ClusterClassifier
    {
        /// <summary>
        /// Filled only when a cluster holds exactly one external and exactly one current geometry,
        /// which is a one-to-one pairing.
        /// </summary>
        internal List<ClusterByDescriptor> ClustersWithBothObjects { get; set; } = new List<ClusterByDescriptor>();
        internal List<ClusterByDescriptor> NonMatchingClusters { get; set; } = new List<ClusterByDescriptor>();
        internal List<ClusterByDescriptor> ClustersWithExternalObject { get; set; } = new List<ClusterByDescriptor>();
        internal List<ClusterByDescriptor> ClustersWithCurrentObject { get; set; } = new List<ClusterByDescriptor>();

        internal ClusterClassifier() { }

        internal void Classify(IDocumentGeometry[] currentDocGeomsMissing, List<ClusterByDescriptor> computedClusters)
        {
            // Loop through the clusters, and for all objects in the cluster check if they have a copy in external or current
            for (int i = 0; i < computedClusters.Count; i++)
            {
                ClusterByDescriptor currCluster = computedClusters[i];
                // GeometryIndex values are used as positions in currentDocGeomsMissing through
                // SelectByIndexes.
                var originalIndices = currCluster.MatchByDescriptors.Select(x => x.GeometryIndex);
                var currDocGeomsInCurrentCluster = currentDocGeomsMissing.SelectByIndexes(originalIndices);
                var foundExternalCopies = currDocGeomsInCurrentCluster.Where(x => x.External).Select(x => x.Id);
                var foundCurrentCopies = currDocGeomsInCurrentCluster.Where(x => !x.External).Select(x => x.Id);

                if (foundExternalCopies.Any() && foundCurrentCopies.Any())
                {
                    // Example: one external id and one current id go here, while two external ids
                    // and one current id go to NonMatchingClusters.
                    if (foundExternalCopies.Count() == 1 && foundCurrentCopies.Count() == 1)
                    {
                        ClustersWithBothObjects.Add(currCluster);
                    }
                    else
                    {
                        // Ex: a staircase with identical
                        NonMatchingClusters.Add(currCluster);
                    }
                }
                else if (foundExternalCopies.Any())
                {
                    ClustersWithExternalObject.Add(currCluster);
                }
                else
                {
                    // Reached when a cluster has only current geometries, and also when it selects
                    // no geometries at all.
                    ClustersWithCurrentObject.Add(currCluster);
                }
            }

        }
    }
}
