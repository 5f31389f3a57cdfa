/*
 * Converts a wall's location curve into document geometry keyed by the wall's id, returning null
 * when the wall has no location curve or the curve type is unsupported.
 */
using Autodesk.Revit.DB;
using Chonk;
using Chonk.DocumentGeometries;
using Rhino.Geometry;

namespace ConverterRevit;

public class ConversionWall
{
    public static IDocumentGeometry DocumentGeometry(Wall wall, double zOffset = 0)
    {
        var location = wall.Location as LocationCurve;
        if (location?.Curve == null)
            return null;

        var result = ConversionCurve.ConvertCurve(location.Curve,
            ConversionElementId.ToGuid(wall.Id), null, zOffset);
        if (!result.IsSuccess())
            return null;
        return result.GetGeometry();
    }
}
