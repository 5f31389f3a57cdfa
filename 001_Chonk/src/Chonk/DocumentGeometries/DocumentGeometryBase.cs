using System;
using System.Collections.Generic;
using Chonk.GroupingByDescriptor;
using Rhino.Geometry;

namespace Chonk.DocumentGeometries
{
    /// <summary>
    /// Base for document geometries. The descriptor points and the id are fixed at construction,
    /// while External and Data can still be changed.
    /// </summary>
    public abstract class DocumentGeometryBase : IDocumentGeometry
    {
        private readonly Point3d[] descriptorPoints;

        public Point3d[] DescriptorPoints => descriptorPoints;

        private readonly Guid id;

        public Guid Id => id;

        private bool external;

        /// <summary>
        /// whether is an external document geometry reference compared to the document. Sometimes
        /// this is relevant if one wants to exclude referenced geometries in the clustering
        /// process.
        /// </summary>
        public bool External 
        { 
            get => external;
            set => external = value;
        }

        /// <summary>
        /// arbitrary dictionary for writing additional data, for example, when serializing it to the database.
        /// </summary>
        private Dictionary<string, string> data;

        public Dictionary<string, string> Data
        {
            get => data;
            set => data = value;
        }

        protected DocumentGeometryBase(Point3d[] descriptorPoints, Guid id)
        {
            // The array reference is kept as given, so later changes the caller makes to the array
            // show through DescriptorPoints.
            this.descriptorPoints = descriptorPoints;
            this.id = id;
        }
        
        /// <summary>
        /// Compares contents regardless of order. Both dictionaries must be non-null, because Count
        /// is read on each.
        /// </summary>
        internal static bool DataEquals(Dictionary<string, string> dict1, Dictionary<string, string> dict2)
        {
            // Check if the dictionaries have the same number of key-value pairs
            if (dict1.Count != dict2.Count) return false;

            // Compare each key-value pair
            foreach (var kvp in dict1)
            {
                // With equal counts, finding every key of dict1 in dict2 means the key sets are
                // identical. Values are compared by ordinal string equality.
                if (!dict2.TryGetValue(kvp.Key, out string value) || value != kvp.Value) 
                    return false;
            }

            return true;
        }

        public abstract Match EqualsIsometrically(IDocumentGeometry other);
        
        public abstract Match EqualsUniformlyScaled(IDocumentGeometry other);
    }
}
