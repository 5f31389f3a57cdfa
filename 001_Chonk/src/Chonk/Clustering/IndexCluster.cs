/*
 * Holds a list of indexes with a size and a score, stored exactly as passed; size is not derived
 * from the list. DiffBuilder reads Indexes from the search's best result.
 */
using System.Collections.Generic;

namespace Clustering
{
    class IndexCluster
    {
        private List<int> indexes;
        private int size;
        private double score;

        internal List<int> Indexes() => indexes;
        internal int Size() => size;
        internal double Score() => score;

        public IndexCluster(List<int> indexes, int size, double score)
        {
            this.indexes = indexes;
            this.size = size;
            this.score = score;
        }
    }
}
