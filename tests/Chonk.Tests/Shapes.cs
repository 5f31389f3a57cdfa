using Chonk.DocumentGeometries;
using Rhino.Geometry;

namespace Chonk.Tests;

/// <summary>Document geometries made the way a caller makes them, with new ids.</summary>
internal static class Shapes
{
    /// <summary>
    /// A line is an open two-point polyline.
    /// </summary>
    public static DocumentGeometryCurve Line(double x0, double y0, double x1, double y1, double z = 0) =>
        Curve(new Point3d(x0, y0, z), new Point3d(x1, y1, z));

    public static DocumentGeometryCurve Curve(params Point3d[] points) =>
        new(points, Guid.NewGuid(), [GeometryType.Polyline], false);

    /// <summary>A block instance's four points: its origin and the ends of its hand, facing and up axes, turned by angle about Z.</summary>
    public static DocumentGeometryBlockInstance Block(string name, double x, double y, double angle = 0, bool mirrored = false)
    {
        var origin = new Point3d(x, y, 0);
        var hand = new Vector3d(Math.Cos(angle), Math.Sin(angle), 0);
        var facing = new Vector3d(-Math.Sin(angle), Math.Cos(angle), 0);
        // Only up flips, while hand and facing stay, so the axes turn left-handed.
        var up = new Vector3d(0, 0, mirrored ? -1 : 1);
        return new DocumentGeometryBlockInstance([origin, origin + hand, origin + facing, origin + up], Guid.NewGuid(), name);
    }

    /// <summary>
    /// Point3d is a struct, so only the local copy changes and the caller's point stays as it was.
    /// </summary>
    public static Point3d Transformed(Point3d point, Transform transform)
    {
        point.Transform(transform);
        return point;
    }

    /// <summary>
    /// This 1e-6 bound applies only to the tests and is separate from Globals.absoluteTolerance.
    /// </summary>
    public static void AssertNear(Point3d expected, Point3d actual) =>
        Assert.True(expected.DistanceTo(actual) < 1e-6, $"expected {expected}, got {actual}");
}
