/*
 * Turns a Revit line or arc into a DocumentGeometryCurve of Rhino points, wrapped in a
 * ConversionResult that the wall, room separation and family instance converters check before use.
 * A line becomes its two end points, plus two orientation points when a family instance is given.
 * A closed arc becomes its center, its start and one more point on the circle, and an open arc
 * becomes start, center and end. Any other curve type yields a failed result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Chonk;
using Chonk.DocumentGeometries;
using Rhino.Geometry;
using Support;
using Arc = Autodesk.Revit.DB.Arc;
using Curve = Autodesk.Revit.DB.Curve;
using Line = Autodesk.Revit.DB.Line;

namespace ConverterRevit;

public static class ConversionCurve
{
    internal static ConversionResult ConvertCurve(Curve c, Guid id, FamilyInstance instance = null,
        double zOffset = 0)
    {
        var type = c.GetType();
        IDocumentGeometry geometry = null;

        if (type == typeof(Line))
        {
            var start = c.GetEndPoint(0);
            var end = c.GetEndPoint(1);

            var rhinoPointsList = new List<Point3d>
            {
                Utils.ToRhino3dmPoint(start, zOffset),
                Utils.ToRhino3dmPoint(end, zOffset)
            };

            if (instance != null)
            {
                var flipped = instance.FacingFlipped;
                // The axis is the horizontal normal to the line, found as direction × Z. For a
                // line from (0,0,0) to (10,0,0) the axis is (0,-1,0), or (0,1,0) when
                // FacingFlipped is set. The two added points are then (0,-1,1) and (0,0,1), both
                // one unit above the start.
                XYZ axis = (end - start).Normalize().CrossProduct(new XYZ(0, 0, 1)).Normalize();
                if (flipped) axis = axis.Negate();
                rhinoPointsList.Add(Utils.ToRhino3dmPoint(start + axis + new XYZ(0, 0, 1), zOffset));
                rhinoPointsList.Add(Utils.ToRhino3dmPoint(start + new XYZ(0, 0, 1), zOffset));
            }

            geometry = new DocumentGeometryCurve(rhinoPointsList.ToArray(), id, new[] { GeometryType.Line }, false);
        }
        else if (type == typeof(Arc))
        {
            if (c.IsClosed)
            {
                var arc = (Arc)c;
                XYZ[] circlePoints = { arc.Center, arc.GetEndPoint(0), null };
                var middleParameter = 1.0 / 3; // normalized: a third of the way round, so the three points are not in line
                circlePoints[2] = arc.Evaluate(middleParameter, true);

                geometry = new DocumentGeometryCurve(
                    circlePoints.Select(pt => Utils.ToRhino3dmPoint(pt, zOffset)).ToArray(),
                    id, new[] { GeometryType.ThreePointCircle }, true);
            }
            else
            {
                var arc = (Arc)c;
                geometry = new DocumentGeometryCurve(new[] { arc.GetEndPoint(0), arc.Center, arc.GetEndPoint(1) }
                    .Select(pt => Utils.ToRhino3dmPoint(pt, zOffset)).ToArray(), id, new[] { GeometryType.Arc }, true);
            }
        }

        // Unsupported curve types return an empty point geometry flagged as failed, so callers get
        // a non-null geometry object but must check IsSuccess.
        if (geometry == null)
            return new ConversionResult(new DocumentGeometryPoint(Array.Empty<Point3d>(), id), false);

        return new ConversionResult(geometry, true);
    }
}
