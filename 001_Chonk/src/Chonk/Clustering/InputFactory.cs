/*
 * Builds Chonk.Input objects over a shared geometry array, either selecting geometries by their
 * Ids or selecting none.
 */
using Chonk.DocumentGeometries;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Clustering
{
    internal static class InputFactory
    {
        internal static Chonk.Input CreateInputFromIds(IDocumentGeometry[] geometries, IEnumerable<Guid> inputRhinoObjects)
        {
            // Each Id is turned into a position in geometries through FindIndex, keeping the order
            // of inputRhinoObjects.
            var indexes = inputRhinoObjects
                .Select(g => geometries.FindIndex(r => r.Id == g))
                .ToArray();

            return new Chonk.Input(geometries, indexes);
        }

        internal static Chonk.Input CreateInput(IDocumentGeometry[] geometries)
        {
            return new Chonk.Input(geometries, new int[0]);
        }
    }
}
