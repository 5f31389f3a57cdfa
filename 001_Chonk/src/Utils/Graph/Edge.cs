/*
 * Graph edges stored as pairs of node indexes, From and To; EnrichedEdge adds a payload of any
 * type.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utils.Graph
{
    internal class Edge
    {
        internal int From { get; }
        internal int To { get; }

        internal Edge(int from, int to)
        {
            From = from;
            To = to;
        }

        internal IEnumerable<int> NodeIndices()
        {
            return new[] { From, To };
        }

        /// <summary>
        /// Whether the two edges share a node.
        /// </summary>
        internal bool Connects(Edge other)
        {
            // Direction is ignored, so (1,2) connects with (2,1) and with (2,3), and every edge
            // connects with itself.
            return NodeIndices().Intersect(other.NodeIndices()).Any();
        }
    }

    internal class EnrichedEdge<T> : Edge
    {
        internal T Data { get; }

        internal EnrichedEdge(int from, int to, T data) : base(from, to)
        {
            Data = data;
        }
    }
}
