using System.Collections.Generic;

namespace Clustering
{
    class IndexCluster
    {
        private List<int> indexes;
        private int size;
        private double score;

        internal List<int> Indexes { get => indexes; set => indexes = value; }
        internal int Size { get => size; set => size = value; }
        internal double Score { get => score; set => score = value; }

        public IndexCluster(List<int> indexes, int size, double score)
        {
            Indexes = indexes;
            Size = size;
            Score = score;
        }
    }
}
