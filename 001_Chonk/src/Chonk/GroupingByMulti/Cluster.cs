/*
 * Holds one meta-cluster result: the document geometry indexes it groups and a nullable mirror
 * flag. The list is kept by reference, not copied.
 */
using System.Collections.Generic;
// ReSharper disable ConvertToAutoProperty

namespace Chonk.GroupingByMulti
{
    public class Cluster
    {
        private readonly List<int> indexes;

        public List<int> Indexes => indexes;
        
        private readonly bool? mirror;
    
        public bool? Mirror => mirror;
        
        public Cluster(List<int> indexes, bool? mirror)
        {
            this.indexes = indexes;
            this.mirror = mirror;
        }
    }
}
