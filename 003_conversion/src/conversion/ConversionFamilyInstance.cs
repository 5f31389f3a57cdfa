/*
 * Converts a family instance into document geometry according to its location. A point-located
 * instance becomes a block instance built from its location and three direction points. A
 * curve-located instance goes through ConversionCurve and gets its family and type names attached.
 * Anything else gives null.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Chonk;
using Chonk.DocumentGeometries;
using Rhino.Geometry;

namespace ConverterRevit;

public static class ConversionFamilyInstance
{
    public static IDocumentGeometry DocumentGeometry(FamilyInstance instance, double zOffset = 0)
    {
        if (instance.Location is LocationPoint location)
        {
            var locationPoint = location.Point;
            var hand = instance.HandOrientation;
            var facing = instance.FacingOrientation;
            // Up is derived as hand × facing. Its Z is negated when the outermost containing
            // instance is mirrored.
            var up = hand.CrossProduct(facing);

            if (IsMirrored(instance)) up = new XYZ(up.X, up.Y, up.Z * -1);

            var loc = Utils.ToRhino3dmPoint(locationPoint, zOffset);
            // Each direction is stored as a point offset from the location, so a consumer recovers
            // the vector by subtracting the first point.
            var handP = Utils.ToRhino3dmPoint(locationPoint + hand, zOffset);
            var facingP = Utils.ToRhino3dmPoint(locationPoint + facing, zOffset);
            var upP = Utils.ToRhino3dmPoint(locationPoint + up, zOffset);

            var rhinoPointsArray = new[] { loc, handP, facingP, upP };

            var specificType = GetSpecificType(instance);

            var idBlock = ConversionElementId.ToGuid(instance.Id);
            return new DocumentGeometryBlockInstance(rhinoPointsArray, idBlock, specificType);
        }

        if (instance.Location is LocationCurve locationCurve && locationCurve.Curve != null)
        {
            var result = ConversionCurve.ConvertCurve(locationCurve.Curve, ConversionElementId.ToGuid(instance.Id),
                instance, zOffset);

            // A null here covers both a failed curve conversion and an unsupported curve type.
            if (!result.IsSuccess())
                return null;

            var data = (DocumentGeometryBase)result.GetGeometry();
            data.Data = new Dictionary<string, string>
            {
                { "Family Name", instance.Symbol.FamilyName },
                { "Type Name", instance.Symbol.Name }
            };

            return data;
        }

        return null;
    }

    private static string GetSpecificType(FamilyInstance instance)
    {
        return instance.Symbol.FamilyName + ":" + instance.Symbol.Name;
    }

    /// <summary>
    /// Walks up SuperComponent to the topmost family instance and returns its Mirrored flag; a null
    /// input counts as not mirrored.
    /// </summary>
    private static bool IsMirrored(FamilyInstance familyInstance)
    {
        if (familyInstance == null)
            return false;
        var superComponent = familyInstance;
        while (superComponent.SuperComponent is FamilyInstance parentInstance)
            superComponent = parentInstance;
        return superComponent.Mirrored;
    }
}
