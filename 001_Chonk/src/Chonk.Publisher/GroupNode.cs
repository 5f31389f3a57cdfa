using System.Collections.Generic;

namespace Clustering
{
    class GroupNode
    {
        private int source;
        private int target;
        private double weight;
        private HashSet<int> members;

        internal int Source { get => source; set => source = value; }
        internal int Target { get => target; set => target = value; }
        internal double Weight { get => weight; set => weight = value; }
        internal HashSet<int> Members { get => members; set => members = value; }

        public GroupNode(int source, int target, double weight)
        {
            Source = source;
            Target = target;
            Weight = weight;

            Members = new HashSet<int>() { source };
        }
    }
}
