/*
 * Compares two sets of document geometries, external and current (internal), and sorts their ids
 * into the unchanged, added, removed, changed, isometrically transformed and uniformly scaled
 * lists of a Diff. Run pairs geometries by shared id first, then clusters everything left by
 * descriptor, so that geometries whose ids differ can still be matched by shape. Each cluster is
 * routed by its content: one side only becomes Removed or Added, one of each goes through
 * AddOneToOneCluster, and mixed larger clusters are thinned by position before DiffBuilder
 * compares the rest. Run fills the Diff and DocumentGeometries field that the private helpers
 * read, so they only work after Run has set them.
 */
using Chonk.DocumentGeometries;
using Chonk.GroupingByDescriptor;
using Clustering;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Chonk.Diff
{
    public class Classifier
    {
        /// <summary>
        /// Holds only the geometries whose ids appear on one side, external ones first; cluster
        /// geometry indexes point into this array, so its order must not change between clustering
        /// and classification.
        /// </summary>
        public IDocumentGeometry[] DocumentGeometries { get; set; }
        public Chonk.Diff.Diff Diff { get; set; }
        /// <summary>
        /// Ids present in both input sets; Run fills it and BothInExternalAndInternal reads it.
        /// </summary>
        private HashSet<Guid> ids = new HashSet<Guid>();
        private HashSet<Guid> idsInternal;
        private HashSet<Guid> idsExternal;

        public Classifier()
        {

        }

        /// <summary>
        /// Mutates both passed id sets: after the call they hold only the ids unique to their side.
        /// Every id in the sets that are common must have a geometry with that id in each array,
        /// otherwise First throws.
        /// </summary>
        public Chonk.Diff.Diff Run(IDocumentGeometry[] documentGeometriesExternal, IDocumentGeometry[] documentGeometriesInternal, HashSet<Guid> idsExternal, HashSet<Guid> idsInternal)
        {
            this.idsExternal = idsExternal;
            this.idsInternal = idsInternal;

            // Counts are taken before ExceptWith shrinks the sets, so the unchecked totals at the
            // end are based on the full id sets.
            var uncheckedInInitiallyExternal = idsExternal.Count;
            var uncheckedInInitiallyCurrent = idsInternal.Count;

            this.ids = idsInternal.Intersect(idsExternal).ToHashSet();

            // Removing shared ids here keeps id-matched geometries out of the descriptor
            // clustering below, so no geometry is classified twice.
            idsInternal.ExceptWith(this.ids);
            idsExternal.ExceptWith(this.ids);

            this.Diff = new Diff();

            BothInExternalAndInternal(documentGeometriesExternal, documentGeometriesInternal);

            // Geometries whose ids are in neither set are dropped here and never reach the Diff.
            var documentGeometriesFoundOnlyInExternal = documentGeometriesExternal.Where(b => idsExternal.Contains(b.Id)).ToArray();
            var documentGeometriesFoundOnlyInInternal = documentGeometriesInternal.Where(b => idsInternal.Contains(b.Id)).ToArray();

            this.DocumentGeometries = Common.ConcatenateArrays(documentGeometriesFoundOnlyInExternal, documentGeometriesFoundOnlyInInternal);

            // Clusters group geometries with matching descriptors across both sides, and the
            // classifier splits them by which sides they contain.
            var clustersByDescriptor = new ClusterByDescriptorCreator(this.DocumentGeometries).ClustersByDescriptor;

            var clusterClassifier = new ClusterClassifier();

            clusterClassifier.Classify(this.DocumentGeometries, clustersByDescriptor);

            this.ClassifyAsRemoved(clusterClassifier.ClustersWithExternalObject);
            this.ClassifyAsAdded(clusterClassifier.ClustersWithCurrentObject);

            // Clusters holding exactly one geometry from each side are handled like id matches,
            // except that the ids differ, so results land in the inferred lists.
            this.ClassifyOneToOneClusters(clusterClassifier.ClustersWithBothObjects);

            this.SeparateAndClassifyClustersByDescriptor(clusterClassifier.NonMatchingClusters);

            // Ids given without a geometry count as unchecked; for example 10 external ids and 7
            // external geometries give 3.
            this.Diff.UnCheckedInExternal = uncheckedInInitiallyExternal - documentGeometriesExternal.Length;
            this.Diff.UnCheckedInCurrent = uncheckedInInitiallyCurrent - documentGeometriesInternal.Length;

            return this.Diff;
        }

        private void BothInExternalAndInternal(IDocumentGeometry[] documentGeometriesExternal, IDocumentGeometry[] documentGeometriesInternal)
        {
            var ids = this.ids.ToList();

            for (var index = 0; index < ids.Count; index++)
            {
                var id = ids[index];

                // Only the first geometry carrying the id on each side is used; later duplicates
                // with the same id are ignored.
                var documentGeometryExternalNotFixed = documentGeometriesExternal.First(b => b.Id == id);
                var documentGeometryInternalNotFixed = documentGeometriesInternal.First(b => b.Id == id);

                AddOneToOneCluster(documentGeometryExternalNotFixed, documentGeometryInternalNotFixed);
            }
        }

        /// <summary>
        /// Reduces each mixed cluster in two passes: the first pass classifies what it can
        /// directly, the second hands the remaining external and current groups to DiffBuilder,
        /// which writes into the same Diff.
        /// </summary>
        private void SeparateAndClassifyClustersByDescriptor(List<ClusterByDescriptor> clustersByDescriptor)
        {
            List<GeometryPair> clusterOfClustersByDescriptorCrossed = new List<GeometryPair>();

            foreach (var clusterByDescriptor in clustersByDescriptor)
            {
                var clusterByDescriptorCrossed = CrossedClusterByDescriptorResult(clusterByDescriptor);

                if (clusterByDescriptorCrossed != null)
                {
                    clusterOfClustersByDescriptorCrossed.Add(clusterByDescriptorCrossed);
                }
            }

            var clusterByDescriptorCrossedClassificator = new DiffBuilder(this.Diff);

            foreach (var clusterByDescriptorCrossed in clusterOfClustersByDescriptorCrossed)
            {
                clusterByDescriptorCrossedClassificator.CompareGeometries(clusterByDescriptorCrossed.ExternalGeometries, clusterByDescriptorCrossed.CurrentGeometries);
            }
        }

        /// <summary>
        /// Returns null when the cluster was fully classified here, otherwise the leftover external
        /// and current geometries for DiffBuilder.
        /// </summary>
        private GeometryPair CrossedClusterByDescriptorResult(ClusterByDescriptor clusterByDescriptor)
        {
            var documentGeometries = Common.SelectByIndexes(this.DocumentGeometries, clusterByDescriptor.GeometryIndexes()).ToList();

            var documentGeometriesExternalFixed = documentGeometries.Where(g => g.External).ToList();
            var documentGeometriesInternalFixed = documentGeometries.Where(g => !g.External).ToList();

            var prunedDocumentGeometriesInternalIndexes = new HashSet<int>();

            // Greedy matching: each external geometry takes the first not yet used internal
            // geometry in the same place, and a matched internal index is pruned so it cannot pair
            // twice. With external E1, E2 and internal I1, I2 where E1 and E2 both sit on I1, only
            // E1 pairs with I1.
            for (int indexDocumentGeometryExternalFixed = 0; indexDocumentGeometryExternalFixed < documentGeometriesExternalFixed.Count; indexDocumentGeometryExternalFixed++)
            {
                var documentGeometryExternalFixed = documentGeometriesExternalFixed[indexDocumentGeometryExternalFixed];

                for (int indexDocumentGeometryInternalFixed = 0; indexDocumentGeometryInternalFixed < documentGeometriesInternalFixed.Count; indexDocumentGeometryInternalFixed++)
                {
                    if (!prunedDocumentGeometriesInternalIndexes.Contains(indexDocumentGeometryInternalFixed))
                    {
                        var documentGeometryInternalFixed = documentGeometriesInternalFixed[indexDocumentGeometryInternalFixed];

                        if (IsInSamePlace(documentGeometryExternalFixed, documentGeometryInternalFixed))
                        {
                            this.Diff.UnChanged.Add(documentGeometryExternalFixed.Id);
                            this.Diff.UnChanged.Add(documentGeometryInternalFixed.Id);

                            prunedDocumentGeometriesInternalIndexes.Add(indexDocumentGeometryInternalFixed);

                            break;
                        }
                    }
                }
            }

            // Matched geometries are removed by looking their ids up in UnChanged, which also
            // drops anything whose id was marked unchanged earlier.
            documentGeometriesExternalFixed = documentGeometriesExternalFixed.Where(g => FilterUnchangedById(g)).ToList();
            documentGeometriesInternalFixed = documentGeometriesInternalFixed.Where(g => FilterUnchangedById(g)).ToList();

            if (documentGeometriesExternalFixed.None() && documentGeometriesInternalFixed.None())
            {
                return null;
            }

            if (documentGeometriesExternalFixed.Any() && documentGeometriesInternalFixed.None())
            {
                this.Diff.Removed.AddRange(documentGeometriesExternalFixed.Select(g => g.Id));

                return null;
            }

            if (documentGeometriesInternalFixed.Any() && documentGeometriesExternalFixed.None())
            {
                this.Diff.Added.AddRange(documentGeometriesInternalFixed.Select(g => g.Id));

                return null;
            }

            // A single pair left in a descriptor cluster is taken as isometric without a further
            // equality test; only its transform is computed.
            if (documentGeometriesExternalFixed.Count == 1 && documentGeometriesInternalFixed.Count == 1)
            {
                TransformIsKnownAsIsometricallyTransformed(documentGeometriesExternalFixed[0], documentGeometriesInternalFixed[0]);

                return null;
            }

            // Groups larger than Globals.maxGroupSizeDiff, or any containing a point geometry, are
            // not compared further: every remaining external id is Removed and every remaining
            // current id is Added.
            if (Math.Max(documentGeometriesExternalFixed.Count, documentGeometriesInternalFixed.Count) > Globals.maxGroupSizeDiff || documentGeometriesExternalFixed.Any(g => g is DocumentGeometryPoint) || documentGeometriesInternalFixed.Any(g => g is DocumentGeometryPoint))
            {
                this.Diff.Removed.AddRange(documentGeometriesExternalFixed.Select(g => g.Id));
                this.Diff.Added.AddRange(documentGeometriesInternalFixed.Select(g => g.Id));

                return null;
            }

            var clusterOfClustersByDescriptorCrossedAndSorted = new GeometryPair(documentGeometriesExternalFixed, documentGeometriesInternalFixed);

            return clusterOfClustersByDescriptorCrossedAndSorted;
        }

        private void ClassifyOneToOneClusters(List<ClusterByDescriptor> clustersByDescriptor)
        {
            foreach (var clusterByDescriptor in clustersByDescriptor)
            {
                ClassifyOneToOneCluster(clusterByDescriptor);
            }
        }

        /// <summary>
        /// Assumes the cluster holds at least one external and one internal geometry; First throws
        /// otherwise, and any extra geometries are ignored.
        /// </summary>
        private void ClassifyOneToOneCluster(ClusterByDescriptor clusterByDescriptor)
        {
            var documentGeometries = Common.SelectByIndexes(this.DocumentGeometries, clusterByDescriptor.GeometryIndexes()).ToList();

            var documentGeometryExternal = documentGeometries.Where(g => g.External).First();
            var documentGeometryInternal = documentGeometries.Where(g => !g.External).First();

            AddOneToOneCluster(documentGeometryExternal, documentGeometryInternal);
        }

        /// <summary>
        /// Classifies a pair of document geometries as unchanged, isometrically transformed, uniformly scaled or changed.
        /// </summary>
        /// <param name="documentGeometryA"></param>
        /// <param name="documentGeometryB"></param>
        public void AddOneToOneCluster(IDocumentGeometry documentGeometryA, IDocumentGeometry documentGeometryB)
        {
            // Checks are ordered from cheapest and strictest to loosest: same place, then
            // isometric, then uniform scale, then Changed; the first match returns.
            if (IsInSamePlace(documentGeometryA, documentGeometryB))
            {
                this.Diff.UnChanged.AddRange(new Guid[] { documentGeometryA.Id, documentGeometryB.Id });

                return;
            }

            // This plane-to-plane transform is also the one recorded for Changed pairs when no
            // equality test passes.
            var transformMatrix = TransformByDescriptorPoints(documentGeometryA, documentGeometryB);
            var diffTransform = new DiffTransform(documentGeometryA.Id, documentGeometryB.Id, transformMatrix);

            // Equal ids mean the pair came from id matching and goes to the direct list; differing
            // ids mean it was matched by descriptor and goes to the inferred list.
            if (documentGeometryA.EqualsIsometrically(documentGeometryB).Same)
            {
                if (documentGeometryA.Id == documentGeometryB.Id)
                {
                    this.Diff.IsometricallyTransformed.Add(diffTransform);
                }
                else
                {
                    this.Diff.InferredIsometricallyTransformed.Add(diffTransform);
                }

                return;
            }

            var resultUniform = documentGeometryA.EqualsUniformlyScaled(documentGeometryB);

            if (resultUniform.Same)
            {
                // The reported scale is inverted before building the transform; a Scale of 2 gives
                // a factor of 0.5 about the origin of B's fitted plane.
                transformMatrix = TransformByScaleByDescriptorPoints(documentGeometryA, documentGeometryB, 1.0 / resultUniform.Scale);
                diffTransform = new DiffTransform(documentGeometryA.Id, documentGeometryB.Id, transformMatrix);

                if (documentGeometryA.Id == documentGeometryB.Id)
                {
                    this.Diff.UniformlyScaledTransformed.Add(diffTransform);
                }
                else
                {
                    this.Diff.InferredUniformlyScaledTransformed.Add(diffTransform);
                }

                return;
            }

            this.Diff.Changed.Add(diffTransform);
        }

        /// <summary>
        /// If documentGeometryA has been at least rotated, translated or mirror transformed.
        /// Useful for cases where such type of true/false evaluation has already been done (saving heavy calculations),
        /// and the transform is needed to be calculated afterwards
        /// </summary>
        /// <param name="documentGeometryExternal"></param>
        /// <param name="documentGeometryInternal"></param>
        private void TransformIsKnownAsIsometricallyTransformed(IDocumentGeometry documentGeometryExternal, IDocumentGeometry documentGeometryInternal)
        {
            // Uses the same fitted-plane transform as AddOneToOneCluster but skips the sameness
            // tests.
            var transformMatrix = TransformByDescriptorPoints(documentGeometryExternal, documentGeometryInternal);
            var diffTransform = new DiffTransform(documentGeometryExternal.Id, documentGeometryInternal.Id, transformMatrix);

            this.Diff.InferredIsometricallyTransformed.Add(diffTransform);
        }

        /// <summary>
        /// Find a geometry a to b transform.
        /// </summary>
        /// <param name="documentGeometryA"></param>
        /// <param name="documentGeometryB"></param>
        /// <returns></returns>
        private static Transform TransformByDescriptorPoints(IDocumentGeometry documentGeometryA, IDocumentGeometry documentGeometryB)
        {
            // A plane is fitted through each geometry's descriptor points and the fit deviation is
            // discarded; the result maps A's fitted plane onto B's.
            var documentGeometryPlane = ShapeBuilder.FitPlane(documentGeometryA.DescriptorPoints, out _);
            var documentGeometryPlaneB = ShapeBuilder.FitPlane(documentGeometryB.DescriptorPoints, out _);

            return Transform.PlaneToPlane(documentGeometryPlane, documentGeometryPlaneB);
        }

        /// <summary>
        /// Find a geometry a to b transform. Scales b by factor.
        /// </summary>
        /// <param name="documentGeometryA"></param>
        /// <param name="documentGeometryB"></param>
        /// <param name="factor"></param>
        /// <returns></returns>
        private static Transform TransformByScaleByDescriptorPoints(IDocumentGeometry documentGeometryA, IDocumentGeometry documentGeometryB, double factor)
        {
            var documentGeometryPlane = ShapeBuilder.FitPlane(documentGeometryA.DescriptorPoints, out _);
            var documentGeometryPlaneB = ShapeBuilder.FitPlane(documentGeometryB.DescriptorPoints, out _);

            var transformScale = Transform.Scale(documentGeometryPlaneB.Origin, factor);
            var transformPlaneToPlane = Transform.PlaneToPlane(documentGeometryPlane, documentGeometryPlaneB);

            // In RhinoCommon matrix order the right operand applies first, so the geometry is
            // moved plane to plane and then scaled about B's plane origin.
            return transformScale * transformPlaneToPlane;
        }

        /// <summary>
        /// Total sameness check of 2 documentgeometries that are expected to be in the exact same place.
        /// </summary>
        /// <param name="documentGeometryExternal"></param>
        /// <param name="documentGeometryInternal"></param>
        /// <returns></returns>
        private static bool IsInSamePlace(IDocumentGeometry documentGeometryExternal, IDocumentGeometry documentGeometryInternal)
        {
            // Walks A's descriptor points by index, so B needs at least as many points or indexing
            // throws; extra points on B are not checked, and with no points on A the result is
            // true.
            for (int index = 0; index < documentGeometryExternal.DescriptorPoints.Length; index++)
            {
                var descriptorExternal = documentGeometryExternal.DescriptorPoints[index];
                var descriptorInternal = documentGeometryInternal.DescriptorPoints[index];

                // One point farther than Globals.absoluteTolerance from its counterpart is enough
                // to fail the whole comparison.
                if (descriptorExternal.DistanceTo(descriptorInternal) > Globals.absoluteTolerance)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Flattens the geometry indexes of all given clusters and marks every geometry they select
        /// as Removed.
        /// </summary>
        private void ClassifyAsRemoved(List<ClusterByDescriptor> clustersByDescriptor)
        {
            var onlyExternalGeometries = Common.SelectByIndexes(this.DocumentGeometries, clustersByDescriptor.SelectMany(g => g.GeometryIndexes().ToList()));

            this.Diff.Removed.AddRange(onlyExternalGeometries.Select(g => g.Id));
        }

        /// <summary>
        /// Mirror of ClassifyAsRemoved for clusters holding only current geometries, whose ids go
        /// to Added.
        /// </summary>
        private void ClassifyAsAdded(List<ClusterByDescriptor> clustersByDescriptor)
        {
            var onlyInternalGeometries = Common.SelectByIndexes(this.DocumentGeometries, clustersByDescriptor.SelectMany(g => g.GeometryIndexes().ToList()));

            this.Diff.Added.AddRange(onlyInternalGeometries.Select(g => g.Id));
        }

        /// <summary>
        /// Returns true for geometries whose id is not yet in UnChanged, so it works as a keep
        /// filter after the greedy matching.
        /// </summary>
        private bool FilterUnchangedById(IDocumentGeometry documentGeometry)
        {
            return !this.Diff.UnChanged.Contains(documentGeometry.Id);
        }
    }
}
