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
	internal class BoundedTreeSearch
	{
		internal BoundedTreeSearch(UndirectedGraph<ClusterCandidate, Edge> graph, int targetCount)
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
				this.Backtrack();
			}
			else
			{
				bool flag2 = this.path.Count == this.maxPathLength;
				if (flag2)
				{
					this.Backtrack();
				}
				else
				{
					bool flag3 = !this.CanReachBest(node);
					if (flag3)
					{
						this.Backtrack();
					}
					else
					{
						IEnumerable<int> enumerable = Enumerable.Except<int>(Enumerable.Range(node.Value.Source() + 1, this.graph.Nodes.Count - (node.Value.Source() + 1)), node.Value.Members());
						bool flag4 = enumerable.None<int>();
						if (flag4)
						{
							this.Backtrack();
						}
						else
						{
							bool flag5 = !this.firstPass;
							if (flag5)
							{
								int requiredCount = this.graph.Nodes[this.GetBest().Indexes()[this.path.Count]].GetEdges().Count;
								Func<int, bool> func = (int i) => this.graph.Nodes[i].GetEdges().Count == requiredCount;
								enumerable = Enumerable.Where<int>(enumerable, func);
								bool flag6 = enumerable.None<int>();
								if (flag6)
								{
									this.Backtrack();
									return;
								}
							}
							int num = this.maxPathLength - this.path.Count;
							num = Math.Min(num, this.graph.Nodes.Count - (node.Value.Source() + 1));
							IEnumerable<int> enumerable2 = Enumerable.Take<int>(enumerable, Math.Min(num, enumerable.Count<int>()));
							IEnumerable<ClusterCandidate> enumerable3 = this.graph.Nodes.SelectByIndexes(enumerable2);
							int num2 = Enumerable.Max<ClusterCandidate>(enumerable3, (ClusterCandidate obj) => obj.GetEdges().Count);
							Func<int, bool> func2 = (int i) => this.graph.Nodes[i].GetEdges().Count == num2;

							enumerable2 = Enumerable.Where<int>(enumerable2, func2);

							bool flag7 = enumerable2.None<int>();
							if (flag7)
							{
								this.Backtrack();
							}
							else
							{
								foreach (int num3 in enumerable2)
								{
									GroupNode nodeData = new GroupNode(num3, this.graph.Nodes[num3].GetEdges().Count + node.Value.Target(), this.graph.Nodes[num3].GetLength() + node.Value.Weight());
									nodeData.Members().UnionWith(node.Value.Members());
									nodeData.Members().UnionWith(this.lookup[num3]);
									TreeNode<GroupNode> treeNode = new TreeNode<GroupNode>(nodeData);
									bool flag8 = treeNode.Value.Target() <= this.targetCount;
									if (flag8)
									{
										node.AddChild(treeNode);
										this.path.Add(num3);
										this.Expand(treeNode);
									}
								}
								this.Backtrack();
							}
						}
					}
				}
			}
		}

		private void Backtrack()
		{
			bool flag = this.firstPass;
			if (flag)
			{
				this.firstPath = Enumerable.Select<int, int>(this.path, (int index) => index).ToList<int>();
				this.targetCount = this.GetBest().Size();
				this.maxPathLength = this.path.Count;
				this.firstPass = false;
			}
			this.path.RemoveLast<int>();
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
				bool flag2 = this.firstPass;
				if (flag2)
				{
					bool flag3 = node.Value.Target() > this.GetBest().Size();
					if (flag3)
					{
						this.SetBest(nodeValue);
					}
				}
				else
				{
					bool flag4 = node.Value.Target() == this.GetBest().Size();
					if (flag4)
					{
						bool flag5 = node.Value.Weight() < this.GetBest().Score();
						if (flag5)
						{
							this.SetBest(nodeValue);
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

		private int targetCount;

		private bool firstPass = true;

		private List<int> firstPath = new List<int>();

		private List<int> path = new List<int>();

		private int maxPathLength = 2147483647;

		private IndexCluster best;
	}
}
