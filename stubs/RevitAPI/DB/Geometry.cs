// Stand-in for Revit's API (RevitAPI.dll): geometry types, with only the members that Chonk's code calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisY => new XYZ(0, 1, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);

        public static XYZ operator +(XYZ a, XYZ b) => new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static XYZ operator -(XYZ a, XYZ b) => new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        public static XYZ operator *(XYZ a, double f) => new XYZ(a.X * f, a.Y * f, a.Z * f);

        public double GetLength() => Math.Sqrt(DotProduct(this));
        public bool IsZeroLength() => GetLength() < 1e-9;
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public XYZ Normalize() => IsZeroLength() ? Zero : this * (1 / GetLength());
        public double DotProduct(XYZ other) => X * other.X + Y * other.Y + Z * other.Z;
        public XYZ CrossProduct(XYZ o) => new XYZ(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);

        /// <summary>The angle between the two vectors, from 0 to pi.</summary>
        public double AngleTo(XYZ other) => Math.Atan2(CrossProduct(other).GetLength(), DotProduct(other));

        public override string ToString() => $"({X}, {Y}, {Z})";
    }

    public class Transform
    {
        public static Transform Identity => new Transform();

        public XYZ Origin { get; set; } = XYZ.Zero;
        public XYZ BasisX { get; set; } = XYZ.BasisX;
        public XYZ BasisY { get; set; } = XYZ.BasisY;
        public XYZ BasisZ { get; set; } = XYZ.BasisZ;

        /// <summary>Whether the basis is left-handed, that is the transform mirrors.</summary>
        public bool HasReflection => BasisX.CrossProduct(BasisY).DotProduct(BasisZ) < 0;
    }

    public class Plane
    {
        public XYZ Normal { get; private init; }
        public XYZ Origin { get; private init; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin) => new Plane { Normal = normal.Normalize(), Origin = origin };
    }

    public abstract class GeometryObject { }

    public abstract class Curve : GeometryObject
    {
        public abstract XYZ GetEndPoint(int index);
        public virtual bool IsClosed => false;
    }

    public class Line : Curve
    {
        private readonly XYZ start;
        private readonly XYZ end;

        private Line(XYZ start, XYZ end)
        {
            this.start = start;
            this.end = end;
        }

        /// <summary>
        /// This stub accepts any two points; Revit throws when the points are closer than its
        /// short-curve tolerance.
        /// </summary>
        public static Line CreateBound(XYZ start, XYZ end) => new Line(start, end);

        public override XYZ GetEndPoint(int index) => index == 0 ? start : end;
    }

    /// <summary>An arc from startAngle to endAngle (radians) in the plane of xAxis and yAxis; a full turn or more makes it a closed circle.</summary>
    public class Arc : Curve
    {
        private readonly double radius;
        private readonly double startAngle;
        private readonly double endAngle;
        private readonly XYZ xAxis;
        private readonly XYZ yAxis;

        public Arc(XYZ center, double radius, double startAngle, double endAngle, XYZ xAxis, XYZ yAxis)
        {
            Center = center;
            this.radius = radius;
            this.startAngle = startAngle;
            this.endAngle = endAngle;
            this.xAxis = xAxis.Normalize();
            this.yAxis = yAxis.Normalize();
        }

        public XYZ Center { get; }
        public override bool IsClosed => endAngle - startAngle >= 2 * Math.PI - 1e-9;

        public double GetEndParameter(int index) => index == 0 ? startAngle : endAngle;
        public override XYZ GetEndPoint(int index) => Evaluate(GetEndParameter(index), false);

        /// <summary>The point at the angle <paramref name="parameter"/>, or, normalized, at that fraction from start to end.</summary>
        public XYZ Evaluate(double parameter, bool normalized)
        {
            double angle = normalized ? startAngle + parameter * (endAngle - startAngle) : parameter;
            return Center + xAxis * (radius * Math.Cos(angle)) + yAxis * (radius * Math.Sin(angle));
        }
    }

    /// <summary>
    /// Options carries no settings here; Revit's Options has settings such as the detail level and
    /// whether references are computed.
    /// </summary>
    public class Options { }

    public class GeometryElement : List<GeometryObject>
    {
        public GeometryElement(IEnumerable<GeometryObject> objects) : base(objects) { }
    }

    public class Solid : GeometryObject
    {
        public Solid(params Face[] faces)
        {
            Faces = faces.ToList();
        }

        public IList<Face> Faces { get; }
    }

    /// <summary>A planar face bounded by a polygon.</summary>
    public class Face
    {
        private readonly XYZ[] polygon;

        public Face(params XYZ[] polygon)
        {
            this.polygon = polygon;
        }

        /// <summary>A planar polygon triangulates without new vertices: the mesh's vertices are the polygon's.</summary>
        public Mesh Triangulate() => new Mesh(polygon);
    }

    /// <summary>
    /// This Mesh keeps only vertices and has no triangles, whereas Revit's Mesh also lists its
    /// triangles.
    /// </summary>
    public class Mesh
    {
        internal Mesh(IList<XYZ> vertices)
        {
            Vertices = vertices;
        }

        public IList<XYZ> Vertices { get; }
    }
}
