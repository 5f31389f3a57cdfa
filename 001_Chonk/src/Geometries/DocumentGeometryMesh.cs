/*
 * Describes a mesh only by the descriptor shape built from its points and matches it against
 * another mesh. With no extra attributes, a match needs the same point count and the exact runtime
 * type, and then rests wholly on the isometric or uniformly scaled shape comparison passed in.
 */
using System;

using Rhino.Geometry;

using Chonk.GroupingByDescriptor;

namespace Chonk.DocumentGeometries
{
  public class DocumentGeometryMesh : DocumentGeometryBase
  {
    private readonly Clustering.DescriptorShape _Shape;

    public DocumentGeometryMesh(Point3d[] descriptorPoints, Guid id) :
      base(descriptorPoints, id) 
    {
      _Shape = Clustering.ShapeBuilder.CreateFromPoints(descriptorPoints);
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

      // The cast below depends on this exact type check.
      if (a.GetType() != GetType())
        return new Match();

      var b = (DocumentGeometryMesh)a;

      return equalsIsometricallyOrUniformallyScaled(_Shape, b._Shape);
    }
  }
}
