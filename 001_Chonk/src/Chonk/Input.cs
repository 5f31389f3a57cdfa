/*
 * Pairs a document's full geometry array with the indexes of the geometries chosen for processing,
 * and turns that selection into descriptor point groups. SelectGeometries maps the indexes onto
 * the array through SelectByIndexes. ExtractPointGroups materializes that selection into an array
 * before handing it to ShapeBuilder.GetDescriptorPointGroups.
 */
using System.Collections.Generic;
using System.Linq;
using Clustering;
using Rhino.Geometry;
using Utils;

namespace Chonk
{
    public class Input
    {
        private DocumentGeometries.IDocumentGeometry[] _geometriesDocument;
        private int[] _inputGeometryIndexes;
        public DocumentGeometries.IDocumentGeometry[] GeometriesDocument
        {
            get => _geometriesDocument;
            // Private setter: the geometry array is fixed at construction, while the index array
            // stays publicly replaceable.
            private set => _geometriesDocument = value;
        }
        public int[] InputGeometryIndexes
        {
            get => _inputGeometryIndexes;
            set => _inputGeometryIndexes = value;
        }

        public Input(DocumentGeometries.IDocumentGeometry[] geometriesDocument, int[] inputGeometryIndexes)
        {
            GeometriesDocument = geometriesDocument;
            InputGeometryIndexes = inputGeometryIndexes;
        }

        internal Rhino.Geometry.Point3d[][] ExtractPointGroups()
        {
            return ShapeBuilder.GetDescriptorPointGroups(this.SelectGeometries().ToArray());
        }

        internal IEnumerable<DocumentGeometries.IDocumentGeometry> SelectGeometries()
        {
            return GeometriesDocument.SelectByIndexes(InputGeometryIndexes);
        }
    }
}
