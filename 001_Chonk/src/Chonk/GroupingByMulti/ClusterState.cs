/*
 * Mutable working state for a meta-cluster that MetaCluster grows one match at a time. It holds
 * the geometry indexes collected so far, the fitted plane, the plane's flip flag and the mirror
 * choice.
 */
using System.Collections.Generic;
using Rhino.Geometry;

namespace Clustering
{
    internal class ClusterState
    {
        private List<int> indexes = new List<int>();

        /// <summary>
        /// Once this is true, MetaCluster stops refitting the plane and reuses the stored one for
        /// every later candidate.
        /// </summary>
        private bool flipped;

        private Plane plane;
        
        private bool? mirror;

        internal List<int> GetIndexes()
        {
            return indexes;
        }

        internal void SetIndexes(List<int> value)
        {
            indexes = value;
        }

        internal bool GetFlipped()
        {
            return flipped;
        }

        internal void SetFlipped(bool value)
        {
            flipped = value;
        }

        internal Plane GetPlane()
        {
            return plane;
        }

        internal void SetPlane(Plane value)
        {
            plane = value;
        }

        internal bool? GetMirror()
        {
            return mirror;
        }

        internal void SetMirror(bool? value)
        {
            mirror = value;
        }
    }
}
