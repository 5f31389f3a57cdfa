/*
 * Finds repeated, non-overlapping arrangements in an object graph and returns each one as the
 * geometry Ids of one instance's nodes. The constructor splits the graph edges by component into
 * selection states, largest first, and flags each edge whose descriptor points differ from the
 * component's first edge. FindProposals then grows a cluster group from each state in turn. A
 * group collects equal-sized states whose edges pair one-to-one, pass an index-set overlap check,
 * have equal or fully inverted flags and have matching centroid-distance profiles. Groups are
 * ranked by the nodes they cover, overlapping ones are dropped greedily, and each survivor is
 * turned into a list of node Ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Chonk.DocumentGeometries;
using Clustering;
using Rhino.Geometry;
using Utils;
using Utils.Graph;

namespace Chonk.Search
{
    public class Searcher
    {
        private readonly ObjectGraph objectGraph;
        /// <summary>
        /// One selection state per edge component, ordered by edge count descending. Cluster ids
        /// throughout this class are indexes into this array, and the size ordering lets
        /// FindOriginatorInfo stop its candidate scan early.
        /// </summary>
        private readonly SelectionState[] compDocs;
        private readonly IProgress<int> progress;

        public Searcher(ObjectGraph objectGraph, IProgress<int> progress = null)
        {
            this.objectGraph = objectGraph;
            compDocs = GetCompatibleDocuments();
            this.progress = progress;
        }

        /// <summary>
        /// Returns an empty list when the search is cancelled or finds no state. The result is
        /// lazy, so FindProposal runs for each kept group only when the caller enumerates it.
        /// </summary>
        public IEnumerable<IEnumerable<System.Guid>> FindProposals(CancellationToken cancellationToken = default)
        {
            IEnumerable<ClusterGroup> originatorInfos = FindOriginatorsInfo(cancellationToken);
            if (Common.None(originatorInfos))
            {
                return new List<IEnumerable<System.Guid>>();
            }
            // Ranks groups by distinct nodes covered, then by the first cluster's member count,
            // both descending. For example, a group covering 12 nodes outranks one covering 9,
            // whatever their member counts.
            List<ClusterGroup> orderedInfos = originatorInfos
                .OrderByDescending(CountNodes)
                .ThenByDescending(e => e.GetClusters()[0].GetMemberIndexes().Length)
                .ToList();
            // The top-ranked group is always kept. Each later group is kept only if none of its
            // indexes were claimed by a group kept earlier, so kept groups never share an index.
            List<int> indexesToKeep = Common.ListFromSingleElement(0);
            HashSet<int> setToKeep = GetPathNodesSet(orderedInfos[0]);
            for (int i = 1; i < orderedInfos.Count; i++)
            {
                ClusterGroup info = orderedInfos[i];
                HashSet<int> pathNodesSet = GetPathNodesSet(info);
                if (setToKeep.Intersect(pathNodesSet).Any()) continue;
                indexesToKeep.Add(i);
                setToKeep.UnionWith(pathNodesSet);
            }
            return Common.SelectByIndexes(orderedInfos, indexesToKeep)
                .Select(FindProposal);
        }

        /// <summary>
        /// Union of the index sets of every state referenced by the group's clusters, used as the
        /// group's footprint in overlap tests.
        /// </summary>
        private HashSet<int> GetPathNodesSet(ClusterGroup info)
        {
            IEnumerable<int> clusterIds = info.GetClusters().Select(x => x.GetClusterId());
            return Common.UnionMultiple(Common.SelectByIndexes(compDocs, clusterIds).Select(x => x.GetIndexSet()));
        }

        /// <summary>
        /// Lists the nodes of one instance of the arrangement. It takes the nodes of the first
        /// cluster's first edge, then, for each later cluster, the not-yet-listed nodes of the edge
        /// at that cluster's first member position, keeping first-seen order.
        /// </summary>
        private List<int> GetPathNodes(ClusterGroup info)
        {
            Cluster2 firstPath = info.GetClusters().First();
            // The first cluster's member indexes are 0..n-1, so reading edge position 0 directly
            // is the same as reading member index 0.
            int firstSimilarIndex = compDocs[firstPath.GetClusterId()].GetIndexes()[0];
            List<int> pathNodes = objectGraph.Graph.Edges[firstSimilarIndex].NodeIndices().ToList();
            for (var i = 1; i < info.GetClusters().Count; i++)
            {
                Cluster2 path = info.GetClusters()[i];
                SelectionState compDoc = compDocs[path.GetClusterId()];
                int similarDocIndex = path.GetMemberIndexes()[0];
                int similarEdgesIndex = compDoc.GetIndexes()[similarDocIndex];
                var newNodes = objectGraph.Graph.Edges[similarEdgesIndex].NodeIndices().Except(pathNodes);
                pathNodes.AddRange(newNodes);
            }
            return pathNodes;
        }

        /// <summary>
        /// Builds one group per state in array order and reports progress before each. On
        /// cancellation all partial work is discarded and an empty sequence is returned.
        /// </summary>
        private IEnumerable<ClusterGroup> FindOriginatorsInfo(CancellationToken cancellationToken)
        {
            List<ClusterGroup> originatorsInfos = new List<ClusterGroup>();
            for (int originatorIndex = 0; originatorIndex < compDocs.Length; originatorIndex++)
            {
                ReportProgress(originatorIndex, compDocs.Length);
                if (cancellationToken.IsCancellationRequested)
                {
                    return Enumerable.Empty<ClusterGroup>();
                }
                ClusterGroup info = FindOriginatorInfo(originatorIndex);
                originatorsInfos.Add(info);
            }
            return originatorsInfos;
        }

        private void ReportProgress(int progress, int amount)
        {
            // Maps the loop position onto a range starting at TuningLimits.Standard. For example,
            // position 5 of 10 reports Standard plus half of Largest, rounded. amount is not zero
            // here, because the caller's loop does not run for an empty array.
            this.progress?.Report((int)Math.Round(progress / (double)amount * TuningLimits.Largest) + TuningLimits.Standard);
        }

        private IEnumerable<Guid> FindProposal(ClusterGroup info)
        {
            List<int> indexes = GetPathNodes(info);
            return Common.SelectByIndexes(objectGraph.Graph.Nodes, indexes)
                .Select(x => x.GetGeometry().Id);
        }

        /// <summary>
        /// Starts with the originator covering all its own edge positions. Each pass takes the
        /// cluster at pathIndex as the father and scans later states, appending every match found
        /// in that pass. pathIndex advances by one cluster per successful pass, and the loop ends
        /// after a pass that adds nothing.
        /// </summary>
        private ClusterGroup FindOriginatorInfo(int originatorIndex)
        {
            SelectionState originatorCompDoc = compDocs[originatorIndex];
            ClusterGroup info = new ClusterGroup(Common.ListFromSingleElement(new Cluster2(originatorIndex, Common.RangeArrayFromCount(originatorCompDoc.GetIndexes().Length))));
            var pathIndex = 0;
            bool pathFound;
            do
            {
                Cluster2 path = info.GetClusters()[pathIndex];
                SelectionState compDoc = compDocs[path.GetClusterId()];
                IEnumerable<EnrichedEdge<SearchEdge>> fatherEdges = Common.SelectByIndexes(objectGraph.Graph.Edges, compDoc.GetIndexes());
                pathFound = false;
                // Only states after the originator are tried, so a state can join only groups
                // grown from earlier originators.
                for (int candidateIndex = originatorIndex + 1; candidateIndex < compDocs.Length; candidateIndex++)
                {
                    if (info.GetClusters().Any(p => p.GetClusterId() == candidateIndex)) continue;
                    SelectionState candidateCompDoc = compDocs[candidateIndex];
                    // compDocs is sorted by size descending and every cluster in the group has the
                    // originator's size, so the first size mismatch means all remaining candidates
                    // are smaller.
                    if (candidateCompDoc.GetIndexes().Length != compDoc.GetIndexes().Length) break;
                    IEnumerable<EnrichedEdge<SearchEdge>> candidateEdges = candidateCompDoc.GetIndexes().Select(GetEdge);
                    // Requires a one-to-one pairing: each candidate edge connects to exactly one
                    // father edge, and each father edge to exactly one candidate edge.
                    bool candidateUnique = candidateEdges.All(edge => fatherEdges.Count(x => x.Connects(edge)) == 1);
                    bool fatherUnique = fatherEdges.All(edge => candidateEdges.Count(x => x.Connects(edge)) == 1);
                    if (!fatherUnique || !candidateUnique)
                    {
                        continue;
                    }
                    // The candidate is kept only when the number of its index-set entries absent
                    // from the group's combined index sets equals its edge count.
                    HashSet<int> newIndexes = Common.UnionMultiple(Common.SelectByIndexes(compDocs, info.GetClusters().Select(x => x.GetClusterId())).Select(x => x.GetIndexSet()));
                    if (candidateCompDoc.GetIndexSet().Except(newIndexes).Count() != candidateCompDoc.GetIndexes().Length)
                    {
                        continue;
                    }
                    // For each father position, this is the candidate edge position paired with
                    // it; it becomes the candidate's member mapping if the candidate is accepted.
                    int[] pathSwitchIndexes = ComputePathSwitches(candidateCompDoc, compDoc, path);
                    bool[] switches = Common.SelectByIndexes(candidateCompDoc.GetFlags(), pathSwitchIndexes).ToArray();
                    // The candidate's flags, read through the mapping, must equal the father's or
                    // be their exact inverse.
                    if (!AreEqual(compDoc, path, switches))
                    {
                        continue;
                    }
                    if (!SwitchesAreCongruent(info, candidateIndex, pathSwitchIndexes))
                    {
                        continue;
                    }
                    // There is no break here, so several candidates can join in one pass, each
                    // checked against the group as it has grown so far.
                    info.GetClusters().Add(new Cluster2(candidateIndex, pathSwitchIndexes));
                    pathFound = true;
                }
                if (pathFound) pathIndex++;
            } while (pathFound);
            return info;
        }

        /// <summary>
        /// The first element decides which test applies. For example, father flags [F,T,F] match
        /// [F,T,F] and [T,F,T] but not [T,T,T].
        /// </summary>
        private static bool AreEqual(SelectionState compDoc, Cluster2 path, bool[] switches)
        {
            bool[] originalSwitches = Common.SelectByIndexes(compDoc.GetFlags(), path.GetMemberIndexes()).ToArray();
            if (originalSwitches[0] == switches[0])
            {
                return originalSwitches.SequenceEqual(switches);
            }
            return originalSwitches.Zip(switches, (x, y) => x != y).All(x => x);
        }

        /// <summary>
        /// For each edge position i, collects all nodes of the first cluster's edge at i, then the
        /// first uncollected node of each later cluster's edge and of the candidate's edge. It then
        /// computes distances from their descriptor points to the points' centroid. Position 0 sets
        /// the reference profile, and any later profile that differs beyond
        /// Globals.absoluteTolerance rejects the candidate.
        /// </summary>
        private bool SwitchesAreCongruent(ClusterGroup info, int candidateIndex, int[] pathSwitchIndexes)
        {
            EnrichedEdge<SearchEdge>[] candidateEdges = GetEdges(candidateIndex, pathSwitchIndexes);
            EnrichedEdge<SearchEdge>[][] infoEdges = info.GetClusters().Select(GetEdges).ToArray();
            double[] distances = null;
            for(int i = 0; i < candidateEdges.Length; i++)
            {
                EnrichedEdge<SearchEdge>[] infoEdgesAtIndex = infoEdges.Select(x => x[i]).ToArray();
                var indexes = new List<int>();
                EnrichedEdge<SearchEdge> first = infoEdgesAtIndex.First();
                indexes.AddRange(first.NodeIndices());
                for(int j = 1; j < infoEdgesAtIndex.Length; j++)
                {
                    // First() requires each later edge to bring at least one node not already
                    // collected.
                    indexes.Add(infoEdgesAtIndex[j].NodeIndices().Except(indexes).First());
                }
                indexes.Add(candidateEdges[i].NodeIndices().Except(indexes).First());
                IEnumerable<Point3d> points = Common.SelectByIndexes(objectGraph.Graph.Nodes, indexes)
                    .SelectMany(x => x.GetGeometry().DescriptorPoints);
                double[] distancesToCenter = DistanceCalculator.ComputeDistances(points.ToArray());
                if (i == 0)
                {
                    distances = distancesToCenter;
                }
                else if (!Similarity.Same(distances, distancesToCenter, Common.EqualDoubles, Globals.absoluteTolerance))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// edgeIndex is a cluster id into compDocs. fromIndexes are positions within that state's
        /// edge list, resolved to graph edges in the given order.
        /// </summary>
        private EnrichedEdge<SearchEdge>[] GetEdges(int edgeIndex, IEnumerable<int> fromIndexes)
        {
            SelectionState doc = compDocs[edgeIndex];
            return fromIndexes.Select(x => doc.GetIndexes()[x])
                .Select(x => objectGraph.Graph.Edges[x]).ToArray();
        }

        /// <summary>
        /// For each father position i, finds the destination edge position that connects to the
        /// father edge at member i. For example, if father member 2 pairs with destination edge 4,
        /// the result at 2 is 4. Destination and origin have equal sizes for every call made here.
        /// </summary>
        private int[] ComputePathSwitches(SelectionState destination, SelectionState origin, Cluster2 pathToConnect)
        {
            int[] pathSwitches = new int[destination.GetIndexes().Length];
            for (int i = 0; i < origin.GetIndexes().Length; i++)
            {
                int searchIndex = origin.GetIndexes()[pathToConnect.GetMemberIndexes()[i]];
                EnrichedEdge<SearchEdge> originEdge = objectGraph.Graph.Edges[searchIndex];
                int destinationSwitch = Common.FindIndex(destination.GetIndexes(), x => objectGraph.Graph.Edges[x].Connects(originEdge));
                pathSwitches[i] = destinationSwitch;
            }
            return pathSwitches;
        }

        /// <summary>
        /// Node indices touched by the given edges, deduplicated.
        /// </summary>
        private HashSet<int> GetTargetIndexes(IEnumerable<int> edgeIndexes)
        {
            return Common.SelectByIndexes(objectGraph.Graph.Edges, edgeIndexes)
                .SelectMany(edge => edge.NodeIndices()).ToHashSet();
        }

        /// <summary>
        /// Groups edge indexes by their Component and orders the groups by size, descending. Each
        /// group is wrapped as a state holding its edges and the nodes they touch, and then every
        /// state's flags are computed.
        /// </summary>
        private SelectionState[] GetCompatibleDocuments()
        {
            SelectionState[] compDocs = objectGraph.Graph.Edges
                .Select((edge, index) => new Couple<EnrichedEdge<SearchEdge>, int>(edge, index))
                .GroupBy(x => x.ReadLeft().Data.Component)
                .Select(x => x.Select(y => y.ReadRight()).ToArray())
                .OrderByDescending(x => x.Length)
                .ToArray()
                .Select(CreateGeometriesInfo)
                .ToArray();
            foreach (SelectionState docInfo in compDocs)
            {
                ComputeSwitches(docInfo);
            }
            return compDocs;
        }

        /// <summary>
        /// Marks each edge after the first as true when any descriptor point of its nodes differs
        /// from the matching point of the first edge beyond Globals.absoluteTolerance. The first
        /// edge is the reference and stays false.
        /// </summary>
        private void ComputeSwitches(SelectionState docInfo)
        {
            var edge = objectGraph.Graph.Edges[docInfo.GetIndexes()[0]];
            var similarGeometries = ShapeBuilder.GetDescriptorPointGroups(Common
                .SelectByIndexes(objectGraph.Graph.Nodes, edge.NodeIndices())
                .Select(nodeIndex => nodeIndex.GetGeometry())
                .ToArray());
            bool[] switches = new bool[docInfo.GetIndexes().Length];
            switches[0] = false;
            for (int i = 1; i < docInfo.GetIndexes().Length; i++)
            {
                EnrichedEdge<SearchEdge> anotherEdge = objectGraph.Graph.Edges[docInfo.GetIndexes()[i]];
                Point3d[][] anotherGeometries = ShapeBuilder.GetDescriptorPointGroups(Common
                    .SelectByIndexes(objectGraph.Graph.Nodes, anotherEdge.NodeIndices())
                    .Select(nodeIndex => nodeIndex.GetGeometry())
                    .ToArray());

                // The loops follow the reference's group and point counts, so the other edge must
                // have at least as many of each. The inner break plus the check below exit both
                // loops at the first mismatch.
                for (int j = 0; j < similarGeometries.Length; j++)
                {
                    for (int k = 0; k < similarGeometries[j].Length; k++)
                    {
                        Point3d point1 = similarGeometries[j][k];
                        Point3d point2 = anotherGeometries[j][k];
                        if (point1.EpsilonEquals(point2, Globals.absoluteTolerance)) continue;
                        switches[i] = true;
                        break;
                    }
                    if (switches[i])
                    {
                        break;
                    }
                }
            }
            docInfo.SetFlags(switches);
        }

        /// <summary>
        /// Counts the distinct results of NodesInEdgesByIndexes over every edge of every state in
        /// the group; FindProposals uses this count as its primary ranking key.
        /// </summary>
        private int ComputeScore(ClusterGroup info)
        {
            IEnumerable<int> edgeIndexes = info.GetClusters().Select(x => x.GetClusterId());
            IEnumerable<int> nodeIndexes = Common.SelectByIndexes(compDocs, edgeIndexes).SelectMany(x => x.GetIndexes());
            int count = objectGraph.Graph.NodesInEdgesByIndexes(nodeIndexes).ToHashSet().Count;
            return count;
        }

        private int CountNodes(ClusterGroup info)
        {
            return ComputeScore(info);
        }

        private EnrichedEdge<SearchEdge> GetEdge(int index)
        {
            return objectGraph.Graph.Edges[index];
        }

        private EnrichedEdge<SearchEdge>[] GetEdges(Cluster2 pathInfo)
        {
            return GetEdges(pathInfo.GetClusterId(), pathInfo.GetMemberIndexes());
        }

        private SelectionState CreateGeometriesInfo(int[] edgeIndexes)
        {
            return new SelectionState(edgeIndexes, GetTargetIndexes(edgeIndexes));
        }
    }
}
