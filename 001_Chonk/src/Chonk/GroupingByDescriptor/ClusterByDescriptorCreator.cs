/*
 * Groups document geometries into clusters of isometric shapes by first fit. Each geometry is
 * compared with the first member of every existing cluster in order and joins the first one that
 * matches; otherwise it starts a new cluster. The Input built from the document supplies the
 * geometry array and the indexes that may found clusters. Depending on the constructor, other
 * document geometries can then join existing clusters without founding new ones, and the input
 * indexes can be regrouped by cluster. A cluster's position in ClustersByDescriptor is the index
 * carried by ClusterAssignment.
 */
using Chonk.DocumentGeometries;
using Clustering;
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Utils;

namespace Chonk.GroupingByDescriptor
{
    public class ClusterByDescriptorCreator
    {
        private Input input;

        public Input Input
        {
            get
            {
                return input;
            }
            set
            {
                input = value;
            }
        }



        public List<
            ClusterByDescriptor>
                    ClustersByDescriptor
        {
            get
            {
                return clustersByDescriptor;
            }

            private set
            {
                clustersByDescriptor = value;
            }
        }
        private List<
            ClusterByDescriptor
            >
            clustersByDescriptor
            =
                new List<
                    ClusterByDescriptor>();


        /// <summary>
        /// Full run: input geometries form the clusters, any other document geometry that matches
        /// one then joins it, and finally the input indexes are regrouped. The later steps read
        /// ClustersByDescriptor and Input, so this order is required.
        /// </summary>
        public
            ClusterByDescriptorCreator
            (
                IDocumentGeometry[
                    ] geometriesDocument,
                IEnumerable<
                    Guid> ids)
        {

            Create
                (ids, geometriesDocument);
            VerifyPointRelationshipsDescriptorsSimilarity();
            OrderClustersInInput();
        }

        /// <summary>
        /// Clusters only the geometries of the given ids, without admitting other geometries or
        /// reordering; the swapped parameter order tells this overload apart from the one above.
        /// </summary>
        public
            ClusterByDescriptorCreator
            (
                IEnumerable<
                    Guid> ids,
                IDocumentGeometry[
                    ] geometriesDocument)
        {
            Create
                (ids, geometriesDocument);
        }

        /// <summary>
        /// Accepts every document geometry, building clusters in index order over a range derived
        /// from the geometry count.
        /// </summary>
        public
            ClusterByDescriptorCreator
            (
                IDocumentGeometry[
                    ] geometriesDocument)
        {
            Input
                =
                    InputFactory
                .CreateInput
                    (geometriesDocument);
            var
                accepted
                    = Common
                        .RangeArrayFromCount(
                            Input
                                .GeometriesDocument
                                    .Length);
            AddClustersForAccepted(
                accepted);
        }

        /// <summary>
        /// Input must be set first, because AddClustersForAccepted reads its geometry array.
        /// </summary>
        private void Create
            (
                IEnumerable<
                    Guid> ids,
                IDocumentGeometry[
                    ] geometriesDocument)
        {
            Input
                =
                    InputFactory
                .CreateInputFromIds
                    (
                        geometriesDocument,
                        ids);
            AddClustersForAccepted(
                Input
                    .InputGeometryIndexes);
        }

        /// <summary>
        /// Maps each geometry index to the position of the cluster holding it, via
        /// Common.FindIndex. As an iterator it runs lazily, so the cluster sets are read when
        /// enumeration starts, not when this method is called.
        /// </summary>
        internal
            IEnumerable<
                int>
            FilterClusteredIndexes
            (
                IEnumerable<
                    int
                >
                geometryIndexes)
        {
            var
                clusterIndexSets
                    = ClustersByDescriptor
                        .Select(cluster
                             => cluster.GeometryIndexes())
                        .ToArray();
            foreach (var geometryIndex in geometryIndexes)
            {
                yield return
                    Common
                        .FindIndex(
                            clusterIndexSets,
                            indexSet
                                => indexSet.Contains(geometryIndex));
            }
        }

        /// <summary>
        /// Rewrites InputGeometryIndexes cluster by cluster, clusters with fewer input members
        /// first; OrderBy is stable, so ties keep creation order. Members that joined only in the
        /// verification pass are not input indexes, so the intersection leaves them out. E.g.
        /// clusters {0,1,2} and {3} give 3, then 0, 1 and 2 in the order the set yields them.
        /// </summary>
        private void OrderClustersInInput()
        {
            var
                orderedClustersByDescriptor
                    =
                        ClustersByDescriptor
                            .OrderBy(cluster
                             =>
                                cluster
                                    .GeometryIndexes()
                                    .Intersect(
                                        Input.
                                            InputGeometryIndexes)
                                    .Count());
            Input
                .InputGeometryIndexes
                    =
                        orderedClustersByDescriptor
                            .SelectMany(cluster
                             =>
                                cluster
                                    .GeometryIndexes()
                                    .Intersect(
                                        Input.
                                            InputGeometryIndexes))
                            .
                            ToArray();
        }

        /// <summary>
        /// Second pass over document geometries outside the input: each is matched against the
        /// existing clusters and appended if it matches, while an unmatched one starts no cluster.
        /// </summary>
        private void VerifyPointRelationshipsDescriptorsSimilarity()
        {
            for (var i = 0;
                 i <
                 Input
                     .GeometriesDocument
                     .Length;
                 i++)
            {
                if (!Input
                        .InputGeometryIndexes
                        .Contains(i))
                {
                    var match
                        =
                            MatchClusterOrGet(
                                i);
                    if (match
                        .
                        IsMatched())
                    {
                        AddItemToClusterMatches(
                            i,
                            match);
                    }
                }
            }
        }

        /// <summary>
        /// The order of accepted decides which geometry founds each cluster. E.g. with [4, 7, 9],
        /// where 7 mirrors 4 and 9 matches nothing, cluster 0 gets 4 (reflection false) and 7
        /// (reflection from its match), and cluster 1 gets 9.
        /// </summary>
        private void AddClustersForAccepted
            (
                int[
                ] accepted)
        {
            for
                (var acceptedIndex = 0;
                 acceptedIndex <
                 accepted
                     .Length;
                 acceptedIndex++)
            {
                var
                    geometryDocumentIndex
                        = accepted[
                            acceptedIndex];
                ClusterAssignment
                    geometryMatchStatus
                        =
                            MatchClusterOrGet(
                                geometryDocumentIndex);
                if (!geometryMatchStatus
                        .IsMatched())
                {
                    AddClusterContaining(
                        geometryDocumentIndex);
                }
                else
                {
                    AddItemToClusterMatches(
                        geometryDocumentIndex,
                        geometryMatchStatus);
                }
            }
        }

        /// <summary>
        /// The founding member is its own reference, so its relative reflection is false; it stays
        /// at position 0, and later geometries are compared against it.
        /// </summary>
        private void AddClusterContaining
            (
                int
                    geometryDocumentIndex)
        {
            MatchByDescriptor
                pointRelationshipCluster
                    =
                        new MatchByDescriptor
                        (
                            geometryDocumentIndex,
                            false);
            ClustersByDescriptor
                .Add(
                    new
                        ClusterByDescriptor(
                            Common
                                .ListFromSingleElement
                                    (
                                        pointRelationshipCluster)));
        }

        /// <summary>
        /// Takes Mirror from the match as the member's reflection relative to the cluster's first
        /// member; it is null when the match left reflection undecided.
        /// </summary>
        private void AddItemToClusterMatches
            (
                int
                    geometryDocumentIndex,
                ClusterAssignment
                matchingCluster)
        {
            MatchByDescriptor
                match
                    =
                        new MatchByDescriptor(geometryDocumentIndex,
                            matchingCluster.GetMatch().Mirror);
            ClustersByDescriptor
                [matchingCluster.GetClusterIndex()]
                    .MatchByDescriptors
                    .Add(match);
        }

        /// <summary>
        /// Compares the geometry with each cluster's first member in order via EqualsIsometrically
        /// and returns the first hit with its cluster index and Match. With no clusters or no hit
        /// it returns an unmatched assignment. Clusters are created here with one member, so index
        /// 0 exists.
        /// </summary>
        private
            ClusterAssignment
        MatchClusterOrGet(
                int
                    geometryDocumentIndex)
        {
            var
                geometry
                    =
                        Input
                            .GeometriesDocument
                            [
                                geometryDocumentIndex
                            ];
            for
                (var
                     indexClusters = 0;
                 indexClusters
                 <
                 ClustersByDescriptor
                     .Count;
                 indexClusters++)
            {
                var
                    cluster
                        = ClustersByDescriptor
                            [
                                indexClusters
                            ];
                var
                    clusterGeometry
                        =
                            Input
                                .GeometriesDocument
                                [
                                    cluster
                                        .MatchByDescriptors
                                            [
                                                0
                                            ]
                                        .GeometryIndex
                                ];
                Match
                    matchByDescriptor
                        = geometry
                            .EqualsIsometrically(
                                clusterGeometry);
                if (matchByDescriptor
                    .
                    Same)
                {
                    return new ClusterAssignment
                    (
                        indexClusters,
                        matchByDescriptor);
                }
            }

            return new ClusterAssignment
                ();
        }

        /// <summary>
        /// Geometry indexes from clusters with at least two members, leaving out geometries alone
        /// in their own cluster; evaluated lazily.
        /// </summary>
        internal IEnumerable<int> GetClusteredIndexes()
        {
            return
                ClustersByDescriptor
                    .
                    Where(
                        b
                            =>
                            b
                                .
                                MatchByDescriptors
                                    .Count
                            >
                            1)
                    .SelectMany(b
                     => b.GeometryIndexes());
        }
    }
}
