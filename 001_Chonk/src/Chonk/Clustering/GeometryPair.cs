/*
 * Holds a list of external geometries next to a list of current geometries. The constructor stores
 * the list references as given, so later changes to those lists show through both properties.
 */
using System.Collections.Generic;
using Chonk.DocumentGeometries;

namespace Clustering
{
    class GeometryPair
    {
        private List<IDocumentGeometry> externalGeometries;
        private List<IDocumentGeometry> currentGeometries;

        internal List<IDocumentGeometry> ExternalGeometries { get => externalGeometries; set => externalGeometries = value; }
        internal List<IDocumentGeometry> CurrentGeometries { get => currentGeometries; set => currentGeometries = value; }

        public GeometryPair(List<IDocumentGeometry> externalGeometries, List<IDocumentGeometry> currentGeometries)
        {
            ExternalGeometries = externalGeometries;
            CurrentGeometries = currentGeometries;
        }
    }
}
