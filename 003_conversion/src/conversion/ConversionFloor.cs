/*
 * Gathers the points of every Solid in the floor's default geometry, passing zOffset along, into
 * one flat array and returns it as a mesh keyed by the floor's id; non-solid geometry objects are
 * skipped.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Chonk;
using Chonk.DocumentGeometries;
using Rhino.Geometry;

namespace ConverterRevit;

public static class ConversionFloor
{
    public static IDocumentGeometry DocumentGeometry(Floor floor, double zOffset = 0)
    {
        var options = new Options();
        var floorGeometry = floor.get_Geometry(options);
        var triangles = new List<Point3d>();
        foreach (var geomObj in floorGeometry)
            if (geomObj is Solid solidGeometry)
                triangles.AddRange(Utils.EnumerateSolidPoints(solidGeometry, zOffset));

        var idMesh = ConversionElementId.ToGuid(floor.Id);

        return new DocumentGeometryMesh(triangles.ToArray(), idMesh);
    }
}
