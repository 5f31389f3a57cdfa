/*
 * Converts a model line's geometry curve through ConversionCurve with no instance, so a line
 * yields only its two end points. A missing curve or an unsupported curve type returns null.
 */
using Autodesk.Revit.DB;
using Chonk;
using Chonk.DocumentGeometries;
using Rhino.Geometry;

namespace ConverterRevit;

public class ConversionRoomSeparationCurve
{
    public static IDocumentGeometry DocumentGeometry(ModelCurve modelLine, double zOffset = 0)
    {
        var idModelLine = ConversionElementId.ToGuid(modelLine.Id);

        var curve = modelLine.GeometryCurve;
        if (curve != null)
        {
            var result = ConversionCurve.ConvertCurve(curve, idModelLine, null, zOffset);
            if (result.IsSuccess())
                return result.GetGeometry();
        }

        return null;
    }
}
