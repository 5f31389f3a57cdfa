/*
 * Records the result of looking a geometry up among existing clusters: which cluster it joined,
 * the Match found against that cluster's first member, and whether any cluster matched at all.
 */
using Chonk.GroupingByDescriptor;

namespace Clustering
{
    internal class ClusterAssignment
    {
        private int clusterIndex;

        private Match match;

        private bool matched;

        internal int GetClusterIndex()
        {
            return clusterIndex;
        }

        internal void SetClusterIndex(int value)
        {
            clusterIndex = value;
        }

        internal Match GetMatch()
        {
            return match;
        }

        internal void SetMatch(Match value)
        {
            match = value;
        }

        internal bool IsMatched()
        {
            return matched;
        }

        internal void SetMatched(bool value)
        {
            matched = value;
        }

        public ClusterAssignment(int clusterIndex, Match match)
        {
            SetClusterIndex(clusterIndex);
            SetMatch(match);
            SetMatched(true);
        }

        /// <summary>
        /// Unmatched result: the cluster index stays 0 and the match stays null, so callers check
        /// IsMatched before reading either.
        /// </summary>
        public ClusterAssignment()
        {
            SetMatched(false);
        }
    }
}
