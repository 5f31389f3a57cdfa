using System;
using System.Collections.Generic;
using System.Linq;
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Clustering;
using Rhino.Geometry;
using Utils;
// ReSharper disable InconsistentNaming

namespace Chonk.GroupingByMulti
{
    /// <summary>
    /// Meta-clustering on instances of different geometries within one document essentially associating geometries of the same category/grapheme
    /// </summary>
    public class MetaCluster
    {
        private readonly ClusterByDescriptorCreator clusterByDescriptor;
        
        private readonly Point3d[][] transformedDescriptorsPointsOfDocumentGeometries;

        private readonly int[] inputGeometryIndexesAsArray;

        public MetaCluster(ClusterByDescriptorCreator clusterByDescriptor)
        {
            this.clusterByDescriptor = clusterByDescriptor;
            transformedDescriptorsPointsOfDocumentGeometries = 
                this.clusterByDescriptor.Input.ExtractPointGroups();
            // The iteration walks positions of this filtered array, not the full input index list.
            inputGeometryIndexesAsArray = this.clusterByDescriptor
                .FilterClusteredIndexes(this.clusterByDescriptor.Input.InputGeometryIndexes)
                .ToArray();
        }
        
        /// <summary>
        /// Create clusters of meta-clusters
        /// </summary>
        /// <returns>meta-clusters.</returns>
        public List<Cluster> Create()
        {
            List<Cluster> metaClusters = new List<Cluster>();
            
            var exhaustedOutlierIndexes = new HashSet<int>();

            // Each pass either records a complete cluster, whose members then count as used, or
            // exhausts its seed. This shrinks the candidates, and the loop stops once some
            // position has none left.
            while (CreateMetaClusterIteration(metaClusters, exhaustedOutlierIndexes)) {}

            return metaClusters;
        }

        /// <summary>
        /// Iterates through all input geometries by order of their index trying to create new
        /// meta-clusters
        /// </summary>
        /// <param name="metaClusterMatches">[in/out] meta-clusters found in the current iteration.</param>
        /// <param name="exhaustedOutlierIndexes">[in/out] document geometry indexes that were used to
        /// try and create a new cluster but failed. This is used to make sure that the function doesn't
        /// get into an endless loop.</param>
        /// <returns>true if another iteration should be run, false once no candidates are left</returns>
        private bool CreateMetaClusterIteration(List<Cluster> metaClusterMatches, 
            HashSet<int> exhaustedOutlierIndexes)
        {
            // Fresh state every pass. Only the found clusters and the exhausted seeds carry over.
            ClusterState metaCluster = new ClusterState();

            for (int i = 0; i < inputGeometryIndexesAsArray.Length; i++)
            {
                MatchByDescriptor[] candidateMatches = FindCandidatesMatches(i, metaClusterMatches, 
                    metaCluster, exhaustedOutlierIndexes);
                // No candidate at any position ends the whole search, and this pass's partial
                // cluster is dropped.
                if (candidateMatches.None())
                {
                    return false;
                }
                if (!AddMatchToMetaClusterIfValid(metaCluster, candidateMatches))
                {
                    // The partial cluster is kept only to exhaust its seed below.
                    break;
                }
            }
            
            // Complete only when it has as many members as the unfiltered input has geometries.
            if (metaCluster.GetIndexes().Count == clusterByDescriptor.Input.InputGeometryIndexes.Length)
            {
                metaClusterMatches.Add(new Cluster(metaCluster.GetIndexes(), metaCluster.GetMirror()));
            }
            else
            {
                // The first member is the seed. Position 0 always accepts its first candidate, so
                // this index exists whenever the loop ran.
                exhaustedOutlierIndexes.Add(metaCluster.GetIndexes()[0]);
            }

            return true;
        }

        /// <summary>
        /// For a given index and a cluster that is being created in the current iteration, this function
        /// returns candidate matches that can be added to the cluster.
        /// </summary>
        /// <param name="currentIndex">current index of <see cref="inputGeometryIndexesAsArray"/> for which candidates should be
        /// returned.</param>
        /// <param name="metaClusters">meta-cluster of the current iteration.</param>
        /// <param name="metaCluster">cluster to be assessed.</param>
        /// <param name="exhaustedOutlierIndexes">outliers that were already used to create meta-clusters.</param>
        /// <returns></returns>
        private MatchByDescriptor[] FindCandidatesMatches(int currentIndex, 
            List<Cluster> metaClusters, ClusterState metaCluster, 
            HashSet<int> exhaustedOutlierIndexes)
        {
            int index = inputGeometryIndexesAsArray[currentIndex];
            HashSet<int> alreadyUsedIndexes = FindAlreadyUsedIndexesByTheseMatches(currentIndex, metaClusters,
                metaCluster, exhaustedOutlierIndexes);
            
            // Candidates keep the order of the descriptor matches, and the first valid one wins.
            return clusterByDescriptor.ClustersByDescriptor[index].MatchByDescriptors
                .Where(m => !alreadyUsedIndexes.Contains(m.GeometryIndex)).ToArray();
        }

        /// <summary>
        /// Function finds already used indexes by the matches. These geometries include: all geometries
        /// by the original input list - cluster indexes are a shuffled version of these, geometries that were
        /// already clustered in previous iterations, geometries that are found in
        /// the current cluster in the current iteration and if it is the first iteration, then all the
        /// outliers that were used to try and form a new cluster in this function but failed.
        /// </summary>
        /// <param name="currentIndex">current index of <see cref="inputGeometryIndexesAsArray"/> for which candidates should be
        /// returned.</param>
        /// <param name="metaClusters">meta-cluster of the current iteration.</param>
        /// <param name="metaCluster">cluster to be assessed.</param>
        /// <param name="exhaustedOutlierIndexes">instances that were already used to create meta-clusters.</param>
        /// <returns></returns>
        private HashSet<int> FindAlreadyUsedIndexesByTheseMatches(int currentIndex,
            List<Cluster> metaClusters, ClusterState metaCluster,
            HashSet<int> exhaustedOutlierIndexes)
        {
            HashSet<int> alreadyUsedIndexes = new HashSet<int>();
            // The input geometries are the reference instance and never join a meta-cluster
            // themselves.
            alreadyUsedIndexes.UnionWith(clusterByDescriptor.Input.InputGeometryIndexes);
            alreadyUsedIndexes.UnionWith(metaClusters.SelectMany(m => m.Indexes));
            alreadyUsedIndexes.UnionWith(metaCluster.GetIndexes());
            // Exhausted indexes only block seeds; later positions may still pick them.
            if (currentIndex == 0) alreadyUsedIndexes.UnionWith(exhaustedOutlierIndexes);

            return alreadyUsedIndexes;
        }

        /// <summary>
        /// Function loops through possible matches for a given meta-cluster and tries to add a match.
        /// If a match can be added to the meta-cluster the function breaks out of looping.
        /// </summary>
        /// <param name="metaCluster">meta-cluster to be modified.</param>
        /// <param name="candidateMatches">matches that we try to add to the metaCluster.</param>
        /// <returns></returns>
        private bool AddMatchToMetaClusterIfValid(ClusterState metaCluster, MatchByDescriptor[] candidateMatches)
        {
            // Greedy: the first valid candidate is kept and there is no backtracking.
            foreach (MatchByDescriptor candidateMatch in candidateMatches)
            {
                if (AddMatchToMetaClusterIfValid(metaCluster, candidateMatch)) return true;
            }
            return false;
        }

        /// <summary>
        /// Function checks whether new match is valid for added to a meta cluster and sets the new
        /// plane of the meta cluster.
        /// </summary>
        /// <param name="metaCluster">meta-cluster to be modified.</param>
        /// <param name="candidateMatch">match that we are trying to add to the meta-cluster.</param>
        /// <returns></returns>
        private bool AddMatchToMetaClusterIfValid(ClusterState metaCluster, MatchByDescriptor candidateMatch)
        {
            // Added before validation, because FitPlane and IsValidMatch read the list including
            // the candidate. It is removed again on failure.
            metaCluster.GetIndexes().Add(candidateMatch.GeometryIndex);
            Plane metaClusterPlane = metaCluster.GetPlane();
            bool metaClusterPlaneFlip = metaCluster.GetFlipped();
            // Once a fit reports flipped, the plane is frozen and the stored plane and flag are
            // reused.
            if (!metaCluster.GetFlipped())
            {
                // The plane is fitted through the descriptor points of all members, including the
                // candidate.
                metaClusterPlane = ShapeBuilder.FitPlane(
                    clusterByDescriptor.Input.GeometriesDocument.SelectByIndexes(metaCluster.GetIndexes())
                        .Select(g => g.DescriptorPoints)
                        .ToFlattenedArray(), out metaClusterPlaneFlip);
            }

            bool isValidMatch = IsValidMatch(metaCluster, metaClusterPlaneFlip, metaClusterPlane);

            if (isValidMatch)
            {
                // State is committed only for an accepted candidate.
                metaCluster.SetPlane(metaClusterPlane);
                metaCluster.SetFlipped(metaClusterPlaneFlip);
                // A count of 1 means the candidate is the seed.
                if (metaCluster.GetIndexes().Count == 1)
                {
                    metaCluster.SetMirror(
                        candidateMatch
                            .RelativeReflection); //placing the first matched transformation as reference
                }
            }
            else
            {
                metaCluster.GetIndexes().RemoveLast();
            }

            return isValidMatch;
        }

        /// <summary>
        /// Function checks whether the last geometry added to the meta cluster fits to it. The first
        /// geometry always fits, for a plane that is not flipped the distances to the first descriptor
        /// points are compared and otherwise the points are tested against the meta cluster plane.
        /// </summary>
        /// <param name="metaCluster">meta cluster</param>
        /// <param name="metaClusterPlaneFlip">whether the plane of the meta cluster is flipped</param>
        /// <param name="metaClusterPlane">plane of the current meta cluster</param>
        /// <returns>True if the last geometry fits to the meta cluster, false otherwise.</returns>
        private bool IsValidMatch(ClusterState metaCluster, bool metaClusterPlaneFlip, 
            Plane metaClusterPlane)
        {
            // A lone seed is always valid.
            if (metaCluster.GetIndexes().Count == 1) return true;
            if (!metaClusterPlaneFlip) return DistancesToFirstPointsAreEqual(metaCluster.GetIndexes());
            return AllPointsAreLocatedOnHorizontalPlane(metaCluster, metaClusterPlane);
        }

        /// <summary>
        /// Function compares the distances of the first and the last descriptor point of the last geometry
        /// to the first descriptor point of the meta cluster with the same distances within the input geometries.
        /// </summary>
        /// <param name="metaClusterIndexes">document geometry indexes of the meta cluster</param>
        /// <returns>True if both distances are equal, false otherwise.</returns>
        private bool DistancesToFirstPointsAreEqual(List<int> metaClusterIndexes)
        {
            var input = clusterByDescriptor.Input;
            // The reference point is the first descriptor point of the first input geometry.
            Point3d inputFirstPoint = input.GeometriesDocument[input.InputGeometryIndexes[0]].DescriptorPoints[0];
            // The input counterpart of the candidate is picked by the candidate's position in the
            // member list.
            Point3d[] inputGeometryPoints =
                input.GeometriesDocument[input.InputGeometryIndexes[metaClusterIndexes.IndexOfLastElement()]].DescriptorPoints;
            double inputFirstDistance = inputGeometryPoints[0].DistanceTo(inputFirstPoint);
            double inputLastDistance = inputGeometryPoints.Last().DistanceTo(inputFirstPoint);

            Point3d[] lastGeometryPoints = input.GeometriesDocument[metaClusterIndexes.Last()].DescriptorPoints;
            Point3d metaClusterFirstPoint = input.GeometriesDocument[metaClusterIndexes[0]].DescriptorPoints[0];
            double firstDistance = lastGeometryPoints[0].DistanceTo(metaClusterFirstPoint);
            double lastDistance = lastGeometryPoints.Last().DistanceTo(metaClusterFirstPoint);

            // Example: if the counterpart's first and last points lie 5 and 7 from the reference
            // point, the candidate's first and last points must lie about 5 and 7 from the seed's
            // first point. Only two distances are checked, and these do not change under rotation
            // or reflection.
            return inputFirstDistance.AlmostEquals(firstDistance) && inputLastDistance.AlmostEquals(lastDistance);
        }

        /// <summary>
        /// Function checks whether points by the candidate geometry lie on a horizontal plane determined
        /// by the meta cluster and the instance of interest.
        /// </summary>
        /// <param name="metaCluster">meta cluster</param>
        /// <param name="metaClusterPlane">plane of the current meta cluster</param>
        /// <returns>
        /// True if points lay on a horizontal plane determined by the meta cluster and the instance
        /// of interest, false otherwise.
        /// </returns>
        private bool AllPointsAreLocatedOnHorizontalPlane(ClusterState metaCluster, Plane metaClusterPlane)
        {
            // World descriptor points of the candidate, compared against the extracted point group
            // at the candidate's position.
            Point3d[] otherGeometryDescriptorPointsTransformed =
                clusterByDescriptor.Input.GeometriesDocument[metaCluster.GetIndexes().Last()].DescriptorPoints;
            Point3d[] otherGeometryDescriptorPoints =
                transformedDescriptorsPointsOfDocumentGeometries[metaCluster.GetIndexes().IndexOfLastElement()];

            // An undecided mirror tries unmirrored first, then mirrored. A decided mirror tries
            // only its own value.
            foreach (var mirror in metaCluster.GetMirror() == null ? new[] { false, true } : new[] { metaCluster.GetMirror().Value })
            {
                if (AllPointsAreLocatedOnHorizontalPlane(otherGeometryDescriptorPoints, metaClusterPlane,
                        otherGeometryDescriptorPointsTransformed, mirror, out bool planeFlipShouldBeChanged))
                {
                    // The mirror is fixed only when some point lay off the plane, since only then
                    // does the sign of Z matter.
                    if (planeFlipShouldBeChanged) metaCluster.SetMirror(mirror);
                    return true;
                }
            }

            return false;
        }
        
        private static bool AllPointsAreLocatedOnHorizontalPlane(Point3d[] currentGeometryPoints,
            Plane metaClusterPlane, Point3d[] otherGeometryDescriptorPointsTransformed, bool mirror,
            out bool planeFlip)
        {
            planeFlip = false;
            // Points are paired by position, so the reference group needs at least as many points
            // as the candidate.
            for (int j = 0; j < otherGeometryDescriptorPointsTransformed.Length; j++)
            {
                Point3d otherGeometryDescriptorPointTransformed = otherGeometryDescriptorPointsTransformed[j];
                
                Point3d otherGeometryDescriptorPointLocal = ShapeBuilder.ProjectPoint(metaClusterPlane,
                    otherGeometryDescriptorPointTransformed);
                
                if (!Utils.Common.EqualDoubles(otherGeometryDescriptorPointLocal.Z, 0,
                        Globals.absoluteTolerance))
                {
                    // A non-zero Z means the point is out of the meta-cluster plane, which makes
                    // the mirror choice meaningful.
                    planeFlip = true;
                }
                
                Point3d currentGeometryPointToBeTested = currentGeometryPoints[j];
                
                // Point3d is a struct, so negating Z changes only this copy, not the reference
                // array.
                if (mirror) currentGeometryPointToBeTested.Z = -currentGeometryPointToBeTested.Z;
                
                if (!otherGeometryDescriptorPointLocal.EpsilonEquals(currentGeometryPointToBeTested,
                        Globals.absoluteTolerance))
                {
                    // On an early false return, planeFlip may be incomplete; the caller ignores it
                    // in that case.
                    return false;
                }
            }

            return true;
        }
    }
}
