/*
 * Assigns an integer label to each cluster of document geometries, so that clusters holding the
 * same arrangement of shapes share a label. Clusters are first grouped by a histogram of
 * descriptor point counts. Within each group of two or more, pairs are then confirmed with
 * MetaCluster. Create drives both stages and returns one label per cluster, numbered from 0 in the
 * order the groups are found.
 */
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Chonk.GroupingByMulti
{
    /// <summary>
    /// Meta-clustering on instances of different geometries within one document essentially associating geometries of the same category/grapheme
    /// </summary>
    public class MetaClusterNested
    {
        /// <summary>
        /// The outer index is a cluster, and each inner array holds that cluster's geometries;
        /// labels from Create follow this outer order.
        /// </summary>
        private IDocumentGeometry[][] documentGeometries;
        public MetaClusterNested(IDocumentGeometry[][] documentGeometries)
        {
            this.documentGeometries = documentGeometries;
        }

        /// <summary>
        /// Every index lands in exactly one group and, inside it, in exactly one list, so each
        /// label slot is written. For example, with histograms {4:2},{4:2},{5:1}, labels come out
        /// [0,0,1] if the pair matches and [0,1,2] otherwise.
        /// </summary>
        public int[] Create()
        {
            int[] labels = new int[documentGeometries.Length];
            int labelIndex = 0;

            var clusterIndexesByEquals = Group();

            for (int i = 0; i < clusterIndexesByEquals.Count; i++)
            {
                var clusterIndexes = clusterIndexesByEquals[i];
                if (clusterIndexes.Count == 1)
                {
                    labels[clusterIndexes[0]] = labelIndex;
                    labelIndex++;
                    continue;
                }

                var clustersByGroup = documentGeometries.SelectByIndexes(clusterIndexes).ToList();
                var metaClusters = TryCreateMetaClusters(clustersByGroup);
                foreach (var metaCluster in metaClusters)
                {
                    foreach (var index in metaCluster)
                    {
                        // The index is a position inside the group, so it is mapped back through
                        // clusterIndexes to the cluster's position in documentGeometries.
                        labels[clusterIndexes[index]] = labelIndex;
                    }
                    labelIndex++;
                }
            }

            return labels;
        }

        private List<List<int>> TryCreateMetaClusters(List<IDocumentGeometry[]> clusters)
        {
            // note that this code may contain duplications in creations of meta-clusters
            var metaClusterIndexes = new List<List<int>>();

            for (int i = 0; i < clusters.Count; i++)
            {
                // Clusters already absorbed by an earlier list are skipped, so no cluster gets two
                // labels; each remaining i starts its own list even if it matches nothing.
                if (metaClusterIndexes.Any(x => x.Contains(i))) continue;
                var metaClusterIndex = new List<int> { i };
                for (int j = i + 1; j < clusters.Count; j++)
                {
                    if (!metaClusterIndexes.Any(x => x.Contains(j)))
                    {
                        // The combined geometries of clusters i and j are clustered, with cluster
                        // i's ids passed as the input set. j joins only when exactly one
                        // meta-cluster results.
                        var metaCluster = new MetaCluster(new ClusterByDescriptorCreator(
                            clusters[i].ConcatenateArrays(clusters[j]), 
                            clusters[i].Select(x => x.Id)));
                        if (metaCluster.Create().Count == 1)
                        {
                            metaClusterIndex.Add(j);
                        }
                    }
                }
                metaClusterIndexes.Add(metaClusterIndex);
            }

            return metaClusterIndexes;
        }

        /// <summary>
        /// Builds a map per cluster from descriptor point count to the number of geometries with
        /// that count; counts 4,4,6 give {4:2, 6:1}. Clusters with identical maps are grouped
        /// greedily in index order, and the lowest unused index seeds each group.
        /// </summary>
        private List<List<int>> Group()
        {
            var dictionaries = new Dictionary<int, int>[documentGeometries.Length];

            for (int i = 0; i < documentGeometries.Length; i++)
            {
                Dictionary<int, int> dictionary = new Dictionary<int, int>();
                for (int j = 0; j < documentGeometries[i].Length; j++)
                {
                    IDocumentGeometry documentGeometry = documentGeometries[i][j];
                    if (dictionary.ContainsKey(documentGeometry.DescriptorPoints.Length))
                    {
                        dictionary[documentGeometry.DescriptorPoints.Length]++;
                    }
                    else
                    {
                        dictionary.Add(documentGeometry.DescriptorPoints.Length, 1);
                    }
                }
                dictionaries[i] = dictionary;
            }

            var clusterIndexesByEquals = new List<List<int>>();
            for (int i = 0; i < documentGeometries.Length; i++)
            {
                var isContained = clusterIndexesByEquals.SelectMany(x => x).Contains(i);
                if (isContained) continue;

                var currentDictionary = dictionaries[i];
                List<int> matches = new List<int>() { i };
                // add the remaining documents
                for (int j = i + 1; j < documentGeometries.Length; j++)
                {
                    var isJContained = clusterIndexesByEquals.SelectMany(x => x).Contains(j);
                    if (isJContained) continue;

                    var testDictionary = dictionaries[j];
                    if (HasEqualEntries(currentDictionary, testDictionary))
                    {
                        matches.Add(j);
                    }
                }
                clusterIndexesByEquals.Add(matches);
            }

            return clusterIndexesByEquals;
        }

        /// <summary>
        /// Equal counts, plus every key of dict1 found in dict2 with the same value, mean the maps
        /// are identical regardless of key order.
        /// </summary>
        private bool HasEqualEntries(Dictionary<int, int> dict1, Dictionary<int, int> dict2)
        {
            if (dict1.Count != dict2.Count) return false;

            foreach (var kvp in dict1)
            {
                if (!dict2.TryGetValue(kvp.Key, out int otherValue) || otherValue != kvp.Value)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
