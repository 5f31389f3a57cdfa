/*
 * Matches points by type and attached data only and builds no descriptor shape, so the isometric
 * and scaled checks always give the same answer.
 */
using System;

using Rhino.Geometry;

using Clustering;

using Chonk.GroupingByDescriptor;

namespace Chonk.DocumentGeometries
{
  public class DocumentGeometryPoint : DocumentGeometryBase
  {
    public DocumentGeometryPoint(Point3d[] descriptorPoints, Guid id) :
      base(descriptorPoints, id) { }

    public override Match EqualsIsometrically(IDocumentGeometry other)
    {
      return EqualsIsometricallyOrUniformallyScaled(other);
    }

    public override Match EqualsUniformlyScaled(IDocumentGeometry other)
    {
      return EqualsIsometricallyOrUniformallyScaled(other);
    }

    private Match EqualsIsometricallyOrUniformallyScaled(IDocumentGeometry a)
    {
      if (a.GetType() != GetType())
        return new Match();

      // A cast to the base type is enough, since only Data is read.
      var b = (DocumentGeometryBase)a;

      // Both null also passes, while one null alone fails.
      if(Data != null && b.Data != null)
      {
        if (DocumentGeometryBase.DataEquals(Data, b.Data) == false)
          return new Match();
      } else
      {
        if (Data != b.Data)
          return new Match();
      }

      // No geometry is compared here, so equal data is a match.
      return new Match(true, null);
    }
  }
}
