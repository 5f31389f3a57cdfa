using Chonk.DocumentGeometries;
using Rhino.Geometry;
using System;
using System.CodeDom;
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
			List<int> list = Enumerable.Range(0, this.graph.Nodes.Count).ToList<int>();
			for (int i = 0; i < list.Count; i++)
			{
				int num = list[i];
				this.SearchFrom(num);
			}
		}

		private TreeNode<GroupNode> SearchFrom(int index)
		{
			GroupNode nodeData1 = new GroupNode(index, this.graph.Nodes[index].GetEdges().Count, this.graph.Nodes[index].GetLength());
			nodeData1.Members().UnionWith(this.lookup[index]);
			TreeNode<GroupNode> treeNode = new TreeNode<GroupNode>(nodeData1);
			this.path.Add(index);
			this.Expand(treeNode);
			return treeNode;
		}

		private void Expand(TreeNode<GroupNode> node)
		{
			this.UpdateBest(node);
			bool flag = node.Value.Target() == this.targetCount;
			if (flag)
			{
				this.maxPathLength = Math.Min(this.maxPathLength, this.path.Count);
			}
			bool flag2 = node.Value.Target() == this.targetCount;
			if (flag2)
			{
				this.path.RemoveLast<int>();
			}
			else
			{
				bool flag3 = this.path.Count == this.maxPathLength;
				if (flag3)
				{
					this.path.RemoveLast<int>();
				}
				else
				{
					bool flag4 = !this.CanReachBest(node);
					if (flag4)
					{
						this.path.RemoveLast<int>();
					}
					else
					{
						IEnumerable<int> enumerable = Enumerable.Except<int>(Enumerable.Range(node.Value.Source() + 1, this.graph.Nodes.Count - (node.Value.Source() + 1)), node.Value.Members());
						int num = this.maxPathLength - this.path.Count;
						num = Math.Min(num, this.graph.Nodes.Count - (node.Value.Source() + 1));
						IEnumerable<int> enumerable2 = enumerable.Take(Math.Min(num, enumerable.Count<int>()));
						int num2 = Enumerable.Sum<ClusterCandidate>(this.graph.Nodes.SelectByIndexes(enumerable2), (ClusterCandidate obj) => obj.GetEdges().Count);
						bool flag5 = node.Value.Target() + num2 < this.GetBest().Size();
						if (flag5)
						{
							this.path.RemoveLast<int>();
						}
						else
						{
							foreach (int num3 in enumerable)
							{
								GroupNode nodeData = new GroupNode(num3, this.graph.Nodes[num3].GetEdges().Count + node.Value.Target(), this.graph.Nodes[num3].GetLength() + node.Value.Weight());
								nodeData.Members().UnionWith(node.Value.Members());
								nodeData.Members().UnionWith(this.lookup[num3]);
								TreeNode<GroupNode> treeNode = new TreeNode<GroupNode>(nodeData);
								bool flag6 = treeNode.Value.Target() <= this.targetCount;
								if (flag6)
								{
									node.AddChild(treeNode);
									this.path.Add(num3);
									this.Expand(treeNode);
								}
							}
							this.path.RemoveLast<int>();
						}
					}
				}
			}
		}

		private bool CanReachBest(TreeNode<GroupNode> node)
		{
			int num = this.maxPathLength - this.path.Count;
			num = Math.Min(num, this.graph.Nodes.Count - (node.Value.Source() + 1));
			IEnumerable<int> value = Enumerable.Range(node.Value.Source() + 1, num);
			int num2 = Enumerable.Sum<ClusterCandidate>(this.graph.Nodes.SelectByIndexes(value), (ClusterCandidate obj) => obj.GetEdges().Count);
			return node.Value.Target() + num2 >= this.GetBest().Size();
		}

		private void UpdateBest(TreeNode<GroupNode> node)
		{
			IndexCluster nodeValue = new IndexCluster(Enumerable.Select<int, int>(this.path, (int obj) => obj).ToList<int>(), node.Value.Target(), node.Value.Weight());
			bool flag = this.GetBest() == null;
			if (flag)
			{
				this.SetBest(nodeValue);
			}
			else
			{
				bool flag2 = node.Value.Target() > this.GetBest().Size();
				if (flag2)
				{
					this.SetBest(nodeValue);
				}
				else
				{
					bool flag3 = node.Value.Target() == this.GetBest().Size();
					if (flag3)
					{
						bool flag4 = this.path.Count < this.GetBest().Indexes().Count;
						if (flag4)
						{
							this.SetBest(nodeValue);
						}
						else
						{
							bool flag5 = this.path.Count == this.GetBest().Indexes().Count && node.Value.Weight() < this.GetBest().Score();
							if (flag5)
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

		private int maxPathLength = 2147483647;

		private IndexCluster best;
	}
}
