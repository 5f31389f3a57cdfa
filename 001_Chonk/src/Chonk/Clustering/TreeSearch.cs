/*
 * Runs a pruned depth-first search over a graph of cluster candidates for the node set whose edge
 * counts reach the target total. Each start node from RunSearch grows one shared path with
 * higher-indexed nodes outside the accumulated member set, summing edge counts and lengths in
 * GroupNode values. The best result favors a larger total, then fewer nodes, then a smaller summed
 * length. Once a path reaches the target, maxPathLength shrinks to its depth so deeper paths are
 * cut off.
 */
using Chonk.DocumentGeometries;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils.Graph;
using Utils;

namespace Clustering
{
	internal class TreeSearch
	{

		internal TreeSearch(UndirectedGraph<ClusterCandidate, Edge> graph, int targetCount)
		{
			this.graph = graph;
			this.lookup = this.graph.CreateLookup();
			this.targetCount = targetCount;
		}

		internal void RunSearch()
		{
			for (int i = 0; i < this.graph.Nodes.Count; i++)
			{
				this.SearchFrom(i);
			}
		}

		private TreeNode<GroupNode> SearchFrom(int index)
		{
			GroupNode nodeData = new GroupNode(index, this.graph.Nodes[index].GetEdges().Count, this.graph.Nodes[index].GetLength());
			nodeData.Members().UnionWith(this.lookup[index]);
			TreeNode<GroupNode> treeNode = new TreeNode<GroupNode>(nodeData);
			this.path.Add(index);
			this.Expand(treeNode);
			return treeNode;
		}

		private void Expand(TreeNode<GroupNode> node)
		{
			this.UpdateBest(node);
			if (node.Value.Target() == this.targetCount)
			{
				// Keeps the shallowest depth at which the target was reached. Paths are not
				// extended past that depth, since a longer path cannot win the fewer-nodes
				// tie-break.
				this.maxPathLength = Math.Min(this.maxPathLength, this.path.Count);
			}
			if (node.Value.Target() == this.targetCount)
			{
				this.path.RemoveLast<int>();
			}
			else
			{
				if (this.path.Count == this.maxPathLength)
				{
					this.path.RemoveLast<int>();
				}
				else
				{
					if (!this.CanReachBest(node))
					{
						this.path.RemoveLast<int>();
					}
					else
					{
						// All later uncovered nodes are expanded below; the reachable subset is
						// used only for the tighter bound that follows.
						IEnumerable<int> candidates = Enumerable.Range(node.Value.Source() + 1, this.graph.Nodes.Count - (node.Value.Source() + 1)).Except(node.Value.Members());
						int remainingCount = this.maxPathLength - this.path.Count;
						remainingCount = Math.Min(remainingCount, this.graph.Nodes.Count - (node.Value.Source() + 1));
						IEnumerable<int> reachable = candidates.Take(Math.Min(remainingCount, candidates.Count()));
						// Sums the edge counts of the first uncovered candidates that fit within
						// the depth cap. This bound is tighter than CanReachBest because it leaves
						// out covered nodes.
						int edgeCount = this.graph.Nodes.SelectByIndexes(reachable).Sum(candidate => candidate.GetEdges().Count);
						if (node.Value.Target() + edgeCount < this.GetBest().Size())
						{
							this.path.RemoveLast<int>();
						}
						else
						{
							foreach (int candidate in candidates)
							{
								GroupNode nodeData = new GroupNode(candidate, this.graph.Nodes[candidate].GetEdges().Count + node.Value.Target(), this.graph.Nodes[candidate].GetLength() + node.Value.Weight());
								nodeData.Members().UnionWith(node.Value.Members());
								nodeData.Members().UnionWith(this.lookup[candidate]);
								TreeNode<GroupNode> treeNode = new TreeNode<GroupNode>(nodeData);
								if (treeNode.Value.Target() <= this.targetCount)
								{
									node.AddChild(treeNode);
									this.path.Add(candidate);
									this.Expand(treeNode);
								}
							}
							this.path.RemoveLast<int>();
						}
					}
				}
			}
		}

		/// <summary>
		/// GetBest is not null here because Expand calls UpdateBest first. The bound counts every
		/// following index, covered or not, so it can only overestimate what the branch can add.
		/// </summary>
		private bool CanReachBest(TreeNode<GroupNode> node)
		{
			int remainingCount = this.maxPathLength - this.path.Count;
			remainingCount = Math.Min(remainingCount, this.graph.Nodes.Count - (node.Value.Source() + 1));
			IEnumerable<int> reachable = Enumerable.Range(node.Value.Source() + 1, remainingCount);
			int edgeCount = this.graph.Nodes.SelectByIndexes(reachable).Sum(candidate => candidate.GetEdges().Count);
			return node.Value.Target() + edgeCount >= this.GetBest().Size();
		}

		/// <summary>
		/// Replaces the best when the total is higher; on an equal total, when the path is shorter;
		/// and when both are equal, when the summed length is lower. For example, a total of 6 over
		/// 3 nodes loses to 6 over 2 nodes, whatever their lengths.
		/// </summary>
		private void UpdateBest(TreeNode<GroupNode> node)
		{
			IndexCluster nodeValue = new IndexCluster(this.path.ToList(), node.Value.Target(), node.Value.Weight());
			if (this.GetBest() == null)
			{
				this.SetBest(nodeValue);
			}
			else
			{
				if (node.Value.Target() > this.GetBest().Size())
				{
					this.SetBest(nodeValue);
				}
				else
				{
					if (node.Value.Target() == this.GetBest().Size())
					{
						if (this.path.Count < this.GetBest().Indexes().Count)
						{
							this.SetBest(nodeValue);
						}
						else
						{
							if (this.path.Count == this.GetBest().Indexes().Count && node.Value.Weight() < this.GetBest().Score())
							{
								this.SetBest(nodeValue);
							}
						}
					}
				}
			}
		}

		internal IndexCluster GetBest()
		{
			return this.best;
		}

		internal void SetBest(IndexCluster value)
		{
			this.best = value;
		}

		private readonly UndirectedGraph<ClusterCandidate, Edge> graph;

		private readonly Dictionary<int, HashSet<int>> lookup;

		private readonly int targetCount;

		private List<int> path = new List<int>();

		private int maxPathLength = int.MaxValue;

		private IndexCluster best;
	}
}
