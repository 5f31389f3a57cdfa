/*
 * Describes a brep by a descriptor shape and a jagged table of edge geometry types, and decides
 * whether two breps match isometrically or under uniform scaling. Cheap rejections run first:
 * descriptor point count, then exact runtime type, then the edge type table. Only after that is
 * the chosen shape comparison called.
 */
using System;

using Rhino.Geometry;

using Utils;

using Chonk.GroupingByDescriptor;

namespace Chonk.DocumentGeometries
{
  public class DocumentGeometryBrep : DocumentGeometryBase
  {
    private readonly Clustering.DescriptorShape _Shape;
    /// <summary>
    /// Holds one inner array per entry, compared entry by entry in _AreEqualWhenFlat.
    /// </summary>
    private readonly GeometryType[][] _GeometryTypesEdges;


    public DocumentGeometryBrep(Point3d[] descriptorPoints, Guid id, GeometryType[][] geometryTypesEdges) :
      base(descriptorPoints, id) 
    {
      _GeometryTypesEdges = geometryTypesEdges;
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

      if (a.GetType() != GetType())
        return new Match();

      var b = (DocumentGeometryBrep)a;
      if (_AreEqualWhenFlat(b._GeometryTypesEdges) == false)
        return new Match();

      return equalsIsometricallyOrUniformallyScaled(_Shape, b._Shape);
    }


    /// <summary>
    /// Returns true only when both tables have the same outer length, the same inner lengths in
    /// order and the same values. For example, [[A,B],[C]] against [[A],[B,C]] holds the same
    /// values in sequence but fails at the inner length check.
    /// </summary>
    private bool _AreEqualWhenFlat(GeometryType[][] geometryTypesEdges)
    {
      if (_GeometryTypesEdges.Length != geometryTypesEdges.Length)
        return false;

      for (int i = 0; i < _GeometryTypesEdges.Length; i++)
        if (_GeometryTypesEdges[i].Length != geometryTypesEdges[i].Length)
          return false;

      // All lengths are checked above, so indexing the other table here cannot go out of range.
      for (int i = 0; i < _GeometryTypesEdges.Length; i++)
        for (int j = 0; j < _GeometryTypesEdges[i].Length; j++)
          if (_GeometryTypesEdges[i][j] != geometryTypesEdges[i][j])
            return false;

      return true;
    }
  }

}
