/*
 * Defines mutable record types used by clustering: a group of clusters, a cluster with an id and
 * member indexes, a geometry tagged with an index, and a selection state. Getters return the
 * stored references directly, so arrays, lists and sets are shared with callers, and changes made
 * through them are visible to every holder.
 */
using System.Collections.Generic;

namespace Clustering
{
    internal class ClusterGroup
    {
        // ===================== PROPERTIES
        private List<Cluster2> clusters;

        internal List<Cluster2> GetClusters()
        {
            return clusters;
        }

        internal void SetClusters(List<Cluster2> clusters)
        {
            this.clusters = clusters;
        }

        internal ClusterGroup(List<Cluster2> clusters)
        {
            this.SetClusters(clusters);
        }
    }

    /// <summary>
    /// The id and member indexes can be replaced after construction through the setters.
    /// </summary>
    internal class Cluster2
    {
        private int clusterId;
        /// <summary>
        /// Member indexes are stored as given; nothing here checks their range or uniqueness.
        /// </summary>
        private int[] memberIndexes;

        internal int GetClusterId()
        {
            return clusterId;
        }

        internal void SetClusterId(int clusterId)
        {
            this.clusterId = clusterId;
        }

        internal int[] GetMemberIndexes()
        {
            return memberIndexes;
        }

        internal void SetMemberIndexes(int[] memberIndexes)
        {
            this.memberIndexes = memberIndexes;
        }

        internal Cluster2(int clusterId, int[] memberIndexes)
        {
            this.SetClusterId(clusterId);
            this.SetMemberIndexes(memberIndexes);
        }
    }

    internal class GeometryIndex
    {
        /// <summary>
        /// Both fields are readonly, so a GeometryIndex cannot be changed after construction.
        /// </summary>
        private readonly Chonk.DocumentGeometries.IDocumentGeometry geometry;
        private readonly int index;

        internal Chonk.DocumentGeometries.IDocumentGeometry GetGeometry()
        {
            return geometry;
        }

        internal int GetIndex()
        {
            return index;
        }

        internal GeometryIndex(Chonk.DocumentGeometries.IDocumentGeometry geometry, int index)
        {
            this.geometry = geometry;
            this.index = index;
        }
    }

    internal class SelectionState
    {
        private int[] indexes;
        /// <summary>
        /// Not set by the constructor, so it stays null until SetFlags is called.
        /// </summary>
        private bool[] flags;
        private System.Collections.Generic.HashSet<int> indexSet;

        internal int[] GetIndexes()
        {
            return indexes;
        }

        internal void SetIndexes(int[] indexes)
        {
            this.indexes = indexes;
        }

        internal bool[] GetFlags()
        {
            return flags;
        }

        internal void SetFlags(bool[] flags)
        {
            this.flags = flags;
        }

        internal System.Collections.Generic.HashSet<int> GetIndexSet()
        {
            return indexSet;
        }

        internal void SetIndexSet(System.Collections.Generic.HashSet<int> indexSet)
        {
            this.indexSet = indexSet;
        }

        /// <summary>
        /// The caller supplies indexes and indexSet separately; nothing here keeps the set
        /// consistent with the array.
        /// </summary>
        internal SelectionState(int[] indexes, System.Collections.Generic.HashSet<int> indexSet)
        {
            this.SetIndexes(indexes);
            this.SetIndexSet(indexSet);
        }
    }
}
