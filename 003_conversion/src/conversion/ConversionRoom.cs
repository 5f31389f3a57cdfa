/*
 * Reduces a room to one point at the average of its boundary segment end points, measured at the
 * finish face. It attaches the room's name, loop count, segment count and longest-to-shortest
 * segment length ratio as data. Boundary loops are rebuilt as closed polylines only to compute
 * that ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Chonk.DocumentGeometries;
using Rhino.Geometry;

namespace ConverterRevit;

public class ConversionRoom
{
    public static IDocumentGeometry DocumentGeometry(Room room, double zOffset = 0)
    {
        var options = new SpatialElementBoundaryOptions
        {
            SpatialElementBoundaryLocation = SpatialElementBoundaryLocation.Finish
        };
        IList<IList<BoundarySegment>> roomBoundaries =
            room.GetBoundarySegments(options);

        var polylines =
            from boundary in roomBoundaries
            select ToRhino3dmPolyline(boundary);

        // Convert the room geometry to a set of 3D points
        var roomGeometry = roomBoundaries
            .SelectMany(x => x)
            .Select(x => x.GetCurve())
            .SelectMany(x => new[] { x.GetEndPoint(0), x.GetEndPoint(1) })
            .Select(x => Utils.ToRhino3dmPoint(x, zOffset)).ToArray();

        // Each segment adds both of its end points, so shared corners count twice. For a square
        // with corners (0,0), (4,0), (4,4) and (0,4) the average is (2,2). With no boundaries the
        // center falls back to the origin.
        var center = roomGeometry.Length > 0
            ? new Point3d(roomGeometry.Select(p => p.X).Average(), roomGeometry.Select(p => p.Y).Average(),
                roomGeometry.Select(p => p.Z).Average())
            : new Point3d(0, 0, 0);
        var roomCenter =
            Utils.ToRhino3dmPoint(new XYZ(center.X, center.Y, center.Z));

        Point3d[] rhinoPointsArray = { roomCenter };

        var idBlock = ConversionElementId.ToGuid(room.Id);
        var data = new DocumentGeometryPoint(rhinoPointsArray, idBlock);

        var nameRoom = room.get_Parameter(BuiltInParameter.ROOM_NAME).AsString();

        var numOfPolylines = roomBoundaries.Count.ToString();

        var numOfSegments = roomBoundaries.Sum(x => x.Count);

        // Calculate ratio between longest and shortest segment
        var allLines = polylines.SelectMany(poly => poly.GetSegments());
        // For a 4 by 2 rectangle the segment lengths are 4, 2, 4 and 2, giving a ratio of 2 and
        // the text "2.00". A room with no segments reports 1.
        var ratioLength = allLines.Any()
            ? allLines.Max(l => l.Length) / allLines.Min(l => l.Length)
            : 1;

        string ratioLengthText = ratioLength.ToString("F2");

        data.Data = new Dictionary<string, string>
        {
            { "Name", nameRoom },
            { "Polygon Count", numOfPolylines },
            { "Segment Count", numOfSegments.ToString() },
            { "Segment Length Ratio", ratioLengthText }
        };

        return data;
    }

    /// <summary>
    /// Builds a loop from each segment's start point and repeats the first point at the end when it
    /// differs from the last, so the closing segment is counted.
    /// </summary>
    private static Polyline ToRhino3dmPolyline(IList<BoundarySegment> boundary)
    {
        var points = boundary.Select(segment =>
            Utils.ToRhino3dmPoint(segment.GetCurve().GetEndPoint(0))).ToList();
        if (points.Count > 0)
            if (!points[0].Equals(points[^1]))
                points.Add(points[0]);
        return new Polyline(points);
    }
}
