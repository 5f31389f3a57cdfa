/*
 * Graphs whose nodes sit in a list and whose edges refer to them by index through Edge.From and
 * Edge.To. UndirectedGraph turns the edge list into a neighbour set per node index. TreeNode is a
 * separate value holder with a list of children.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utils.Graph
{
    internal class Graph<TNode, TEdge> where TEdge : Edge
    {
        internal IList<TNode> Nodes { get; }
        internal IList<TEdge> Edges { get; set; }

        internal Graph(IEnumerable<TNode> nodes, IEnumerable<TEdge> edges)
        {
            // ToList takes copies, so later changes to the caller's sequences do not show here.
            Nodes = nodes.ToList();
            Edges = edges.ToList();
        }

        internal IEnumerable<int> NodesInEdgesByIndexes(IEnumerable<int> edgeIndexes)
        {
            // Each selected edge gives both of its node indexes, so shared nodes repeat: edges
            // (0,1) and (1,2) give 0, 1, 1, 2.
            return Edges.SelectByIndexes(edgeIndexes).SelectMany(edge => edge.NodeIndices());
        }
    }

    internal class UndirectedGraph<TNode, TEdge> : Graph<TNode, TEdge> where TEdge : Edge
    {
        internal UndirectedGraph(IEnumerable<TNode> nodes, IEnumerable<TEdge> edges) : base(nodes, edges) { }

        /// <summary>
        /// For every node index, the set of its neighbours.
        /// </summary>
        internal Dictionary<int, HashSet<int>> CreateLookup()
        {
            // Every index from 0 to Nodes.Count - 1 gets a set, including nodes with no edges. An
            // edge index outside that range throws KeyNotFoundException below. A self-loop (2,2)
            // makes 2 its own neighbour, and parallel edges collapse into one set entry.
            Dictionary<int, HashSet<int>> lookup = Common.RangeFromCount(Nodes.Count).ToDictionary(index => index, index => new HashSet<int>());
            foreach (TEdge edge in Edges)
            {
                lookup[edge.From].Add(edge.To);
                lookup[edge.To].Add(edge.From);
            }
            return lookup;
        }
    }

    internal class TreeNode<T>
    {
        internal T Value { get; }
        private readonly List<TreeNode<T>> children = new List<TreeNode<T>>();

        internal TreeNode(T value)
        {
            Value = value;
        }

        internal void AddChild(TreeNode<T> child)
        {
            children.Add(child);
        }
    }
}
