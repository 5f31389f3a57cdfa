using Rhino.Geometry;
using System;
using Chonk.GroupingByDescriptor;

namespace Chonk.DocumentGeometries
{
    // Summary:
    //     All Geometry Types implements this interface
    public interface IDocumentGeometry
    {
        // Summary:
        //     Points referenced for Descriptor
        Point3d[] DescriptorPoints { get; }

        // Summary:
        //     ID of Geometry, referencing only GUIDS as for now
        Guid Id { get; }

        // Summary:
        //     Flag to know if Geometry Originates from an external source
        bool External { get; set; }

        // Summary:
        //     If the given other geometry is isometric
        Match EqualsIsometrically(IDocumentGeometry other);

        // Summary:
        //     If the given other geometry is uniformScaled
        Match EqualsUniformlyScaled(IDocumentGeometry other);
    }
}
