/*
 * Pairs removed geometries with added ones that look like rigid moves of them, and records the
 * result in a Diff. CompareGeometries takes a plane for each geometry, groups every
 * removed-to-added pair by its plane-to-plane transform, and turns each group into a
 * ClusterCandidate. When there are several candidates, SelectClusters ranks them, links the
 * overlapping ones in a graph and lets BoundedTreeSearch pick a set. ApplyClusters then writes the
 * inferred transforms and reports unpaired geometries as removed or added.
 */
using Chonk.Extensions;
using Chonk.Diff;
using Chonk.DocumentGeometries;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;
using Utils.Graph;

namespace Clustering
{
    class DiffBuilder
    {
        private Diff diff;

        internal Diff Result { get => diff; set => diff = value; }

        public DiffBuilder(Diff diff)
        {
            Result = diff;
        }

        internal void CompareGeometries(List<IDocumentGeometry> removed, List<IDocumentGeometry> added)
        {
            // The out flag from FitPlane is discarded, so every geometry gets a plane whatever the
            // fit reports. Plane r lines up with removed[r].
            List<Plane> removedPlanes = removed.Select(x => ShapeBuilder.FitPlane(x.DescriptorPoints, out bool _)).ToList();
            List<Plane> addedPlanes = added.Select(x => ShapeBuilder.FitPlane(x.DescriptorPoints, out bool _)).ToList();

            // Group every removed/added pair by the transform that maps one plane onto the other
            var transformGroups = new Dictionary<Transform, List<Edge>>();
            for (int r = 0; r < removedPlanes.Count; r++)
            {
                for (int a = 0; a < addedPlanes.Count; a++)
                {
                    // Every removed/added combination is tried, so n removed and m added give n*m
                    // transforms. Each Edge(r, a) keeps indexes into removed and added.
                    Transform transform = Transform.PlaneToPlane(removedPlanes[r], addedPlanes[a]);
                    bool isNewTransform = true;
                    foreach (var group in transformGroups)
                    {
                        // A pair joins the first existing group whose key matches within tolerance
                        // 0.01, and the key stays the first transform seen for that group.
                        // Example: two parts shifted by the same vector give edges (0,0) and (1,1)
                        // in one group.
                        if (group.Key.AlmostEqualsIsometry(transform, 0.01))
                        {
                            group.Value.Add(new Edge(r, a));
                            isNewTransform = false;
                            break;
                        }
                    }
                    if (isNewTransform)
                    {
                        transformGroups.Add(transform, new List<Edge>() { new Edge(r, a) });
                    }
                }
            }

            List<ClusterCandidate> candidates = transformGroups.Select(g => new ClusterCandidate(g.Key, g.Value)).ToList();
            // A single candidate leaves nothing to choose between, so it is applied without
            // ranking or search.
            if (candidates.Count == 1)
            {
                ApplyClusters(removed, added, candidates);
                return;
            }

            IEnumerable<ClusterCandidate> selected = SelectClusters(removed, added, candidates);
            ApplyClusters(removed, added, selected);
        }

        private void ApplyClusters(List<IDocumentGeometry> removed, List<IDocumentGeometry> added, IEnumerable<ClusterCandidate> clusters)
        {
            foreach (ClusterCandidate cluster in clusters)
            {
                foreach (Edge edge in cluster.GetEdges())
                {
                    Guid sourceId = removed[edge.From].Id;
                    Guid targetId = added[edge.To].Id;
                    Result.InferredIsometricallyTransformed.Add(new DiffTransform(sourceId, targetId, cluster.GetTransform()));
                }
            }

            // Indexes used by any applied edge count as matched. All other indexes fall through to
            // Removed or Added below.
            IEnumerable<int> matchedRemoved = clusters.SelectMany(c => c.GetEdges().Select(e => e.From));
            IEnumerable<int> matchedAdded = clusters.SelectMany(c => c.GetEdges().Select(e => e.To));

            foreach (IDocumentGeometry geometry in removed.SelectByIndexes(Enumerable.Range(0, removed.Count).Except(matchedRemoved)))
            {
                Result.Removed.Add(geometry.Id);
            }
            foreach (IDocumentGeometry geometry in added.SelectByIndexes(Enumerable.Range(0, added.Count).Except(matchedAdded)))
            {
                Result.Added.Add(geometry.Id);
            }
        }

        private IEnumerable<ClusterCandidate> SelectClusters(List<IDocumentGeometry> removed, List<IDocumentGeometry> added, List<ClusterCandidate> candidates)
        {
            foreach (ClusterCandidate candidate in candidates)
            {
                candidate.MeasureLength(removed, added);
            }

            // Candidates with more edges come first, and ties go to the shorter measured length.
            // The search result indexes into this ordered list, so the graph and the final lookup
            // must use the same ordering.
            List<ClusterCandidate> ordered = candidates
                .OrderByDescending(c => c.GetEdges().Count)
                .ThenBy(c => c.GetLength())
                .ToList();

            UndirectedGraph<ClusterCandidate, Edge> overlapGraph = BuildOverlapGraph(ordered);
            // No selection can pair more geometries than the smaller side holds. For example, 3
            // removed and 5 added give a cap of 3.
            int maxMatches = Math.Min(removed.Count, added.Count);

            var search = new BoundedTreeSearch(overlapGraph, maxMatches);
            search.RunSearch();
            IndexCluster best = search.GetBest();

            return ordered.SelectByIndexes(best.Indexes());
        }

        /// <summary>
        /// The nodes are the candidates, and an Edge here holds two candidate positions rather than
        /// geometry indexes. Each unordered pair is tested once: three candidates test (0,1), (0,2)
        /// and (1,2).
        /// </summary>
        private static UndirectedGraph<ClusterCandidate, Edge> BuildOverlapGraph(List<ClusterCandidate> candidates)
        {
            var edges = new List<Edge>();
            for (int i = 0; i < candidates.Count - 1; i++)
            {
                for (int j = i + 1; j < candidates.Count; j++)
                {
                    if (candidates[i].OverlapsWith(candidates[j]))
                    {
                        edges.Add(new Edge(i, j));
                    }
                }
            }
            return new UndirectedGraph<ClusterCandidate, Edge>(candidates, edges);
        }
    }
}
