/*
 * Describes a curve by a descriptor shape, the geometry types of its parts, a closed flag and
 * optional data, and matches it against another curve. The shared check rejects on point count,
 * exact type, the ordered type sequence, the closed flag and then the data, in that order. Only
 * then does it run the isometric or scaled shape comparison.
 */
using System;
using System.Linq;

using Rhino.Geometry;

using Chonk.GroupingByDescriptor;

namespace Chonk.DocumentGeometries
{
  public class DocumentGeometryCurve : DocumentGeometryBase
  {
    private readonly Clustering.DescriptorShape _Shape;
    private readonly GeometryType[] _GeometryTypes;
    private readonly bool _IsClosed;


    public DocumentGeometryCurve(Point3d[] descriptorPoints, Guid id, GeometryType[] geometryTypes, bool isClosed) :
      base(descriptorPoints, id) 
    {
      _Shape = Clustering.ShapeBuilder.CreateFromPoints(descriptorPoints);
      _GeometryTypes = geometryTypes;
      _IsClosed = isClosed;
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

      var b = (DocumentGeometryCurve)a;

      // SequenceEqual needs the same types in the same order, and neither array may be null.
      if (_GeometryTypes.SequenceEqual(b._GeometryTypes) == false)
        return new Match();

      if (_IsClosed != b._IsClosed)
        return new Match();

      // When both sides have data it goes through DataEquals; otherwise both null passes and one
      // null alone fails.
      if(Data != null && b.Data != null)
      {
        if (DocumentGeometryBase.DataEquals(Data, b.Data) == false)
          return new Match();
      } else
      {
        if (Data != b.Data)
          return new Match();
      }

      return equalsIsometricallyOrUniformallyScaled(_Shape, b._Shape);
    }
  }
}
