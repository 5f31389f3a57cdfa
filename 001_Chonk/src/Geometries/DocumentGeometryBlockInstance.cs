/*
 * Describes a block instance by a descriptor shape built from its points plus its instance
 * definition name, and compares two of them for grouping. Both public comparisons share one
 * private check and differ only in which shape comparison, isometric or uniformly scaled, they
 * pass in as the last step.
 */
using System;

using Rhino.Geometry;

using Chonk.GroupingByDescriptor;

namespace Chonk.DocumentGeometries
{
  public class DocumentGeometryBlockInstance : DocumentGeometryBase
  {
    private readonly Clustering.DescriptorShape _Shape;
    private readonly string _InstanceDefinitionName;

    public DocumentGeometryBlockInstance(Point3d[] descriptorPoints, Guid id, string instanceDefinitionName) :
      base(descriptorPoints, id) 
    {
      _Shape = Clustering.ShapeBuilder.CreateFromPoints(descriptorPoints);
      _InstanceDefinitionName = instanceDefinitionName;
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
      // The exact runtime type must match, so a subclass fails; the cast below relies on this.
      if (a.GetType() != GetType())
        return new Match();

      var b = (DocumentGeometryBlockInstance)a;

      // This is an ordinal, case-sensitive name check, and the name stored here must not be null.
      if (_InstanceDefinitionName.Equals(b._InstanceDefinitionName) == false)
        return new Match();

      return equalsIsometricallyOrUniformallyScaled(_Shape, b._Shape);
    }
  }
}
