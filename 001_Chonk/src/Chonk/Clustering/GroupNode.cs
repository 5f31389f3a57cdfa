/*
 * Holds a source index, a target index and a weight, plus a member set that starts with just the
 * source. Members returns the node's own set, so callers that add to it grow the node's
 * membership.
 */
using System.Collections.Generic;

namespace Clustering
{
    class GroupNode
    {
        private int source;
        private int target;
        private double weight;
        private HashSet<int> members;

        internal int Source() => source;
        internal int Target() => target;
        internal double Weight() => weight;
        internal HashSet<int> Members() => members;

        public GroupNode(int source, int target, double weight)
        {
            this.source = source;
            this.target = target;
            this.weight = weight;

            members = new HashSet<int>() { source };
        }
    }
}
