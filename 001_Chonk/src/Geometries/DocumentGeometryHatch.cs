/*
 * Describes a hatch by a shape built from its points as planar points and by the ordered geometry
 * types of its parts, and matches it against another hatch. Point count, exact runtime type and
 * the type sequence are checked before the isometric or scaled shape comparison is called.
 */
using System;
using System.Linq;

using Rhino.Geometry;

using Chonk.GroupingByDescriptor;

namespace Chonk.DocumentGeometries
{
  public class DocumentGeometryHatch : DocumentGeometryBase
  {
    private readonly Clustering.DescriptorShape _Shape;
    private readonly GeometryType[] _GeometryTypes;

    public DocumentGeometryHatch(Point3d[] descriptorPoints, Guid id, GeometryType[] geometryTypes) :
      base(descriptorPoints, id) 
    {
      _GeometryTypes = geometryTypes;
      // Unlike the other geometry kinds here, the shape comes from CreateFromPlanarPoints.
      _Shape = Clustering.ShapeBuilder.CreateFromPlanarPoints(descriptorPoints);
    }

    public override Match EqualsIsometrically(IDocumentGeometry other)
    {
      return EqualsIsometricallyOrUniformallyScaled(other, (a, b) => a.CompareShape(b));
    }

    public override Match EqualsUniformlyScaled(IDocumentGeometry other)
    {
      return EqualsIsometricallyOrUniformallyScaled(other, (a, b) => a.CompareShapeScaled(b));
    }

    private Match EqualsIsometricallyOrUniformallyScaled(IDocumentGeometry a, Func<Clustering.DescriptorShape, Clustering.DescriptorShape, Match> equalsIsometricallyOrUniformallyScaled)
    {
      if (DescriptorPoints.Length != a.DescriptorPoints.Length)
        return new Match();

      if (a.GetType() != GetType())
        return new Match();

      var b = (DocumentGeometryHatch)a;

      // Order matters, so the same types in another order fail.
      if (_GeometryTypes.SequenceEqual(b._GeometryTypes) == false)
        return new Match();

      return equalsIsometricallyOrUniformallyScaled(_Shape, b._Shape);
    }


  }
}
