/*
 * Shared helpers for the commands: the list of supported categories, interactive picking,
 * conversion of Revit elements into the geometry library's document geometries, and placing an
 * element by a transform. TransformElement works in three steps. It moves the element by the
 * transform's origin, then rotates it about a vertical axis through that origin by the plan angle
 * of BasisX. Last, it mirrors the element if the transform has a reflection.
 */
using System.Collections.Concurrent;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Chonk;
using ChonkRevit2026.Commands;
using ConverterRevit;
using PluginUtils;
using Transform = Autodesk.Revit.DB.Transform;
using XYZ = Autodesk.Revit.DB.XYZ;

namespace ChonkRevit2026;

internal static class Utils
{
    /// <summary>
    /// Drives both the shared selection filter and the category list shown in the feedback message,
    /// in this order.
    /// </summary>
    internal static BuiltInCategory[] supportedCategories = new[]
        {
            BuiltInCategory.OST_GenericModel,
            BuiltInCategory.OST_Walls,
            BuiltInCategory.OST_Floors,
            BuiltInCategory.OST_Rooms,
            BuiltInCategory.OST_RoomSeparationLines,
        };
    /// <summary>
    /// If the user cancels picking, Revit's PickObjects throws an OperationCanceledException, which
    /// is not caught here.
    /// </summary>
    internal static List<ElementId> SelectObjects(UIDocument uiDoc, FilterByCategory filter)
    {
        var list = uiDoc.Selection.PickObjects(
            ObjectType.Element,
            filter,
            "pick objects").Select(refs => refs.ElementId).ToList();

        return list;
    }

    /// <summary>
    /// Elements of any other type, and rooms without a location, are skipped, so the result can be
    /// shorter than the input. zOffset is passed unchanged to every converter.
    /// </summary>
    internal static List<Chonk.DocumentGeometries.IDocumentGeometry> CreateDocumentGeometries(Document doc, IEnumerable<ElementId> idsInterest, double zOffset = 0)
    {
        var documentGeometries = new List<Chonk.DocumentGeometries.IDocumentGeometry>();
        foreach (var id in idsInterest)
        {
            var elem = doc.GetElement(id);
            Chonk.DocumentGeometries.IDocumentGeometry docGeoms = null;

            if (elem is FamilyInstance fi)
            {
                docGeoms = ConversionFamilyInstance.DocumentGeometry(fi, zOffset);
            }
            else if (elem is Wall wall)
            {
                docGeoms = ConversionWall.DocumentGeometry(wall, zOffset);
            }
            else if (elem is Room room && room.Location != null)
            {
                docGeoms = ConversionRoom.DocumentGeometry(room, zOffset);
            }
            else if (elem is Floor floor)
            {
                docGeoms = ConversionFloor.DocumentGeometry(floor, zOffset);
            }
            else if (elem is ModelCurve mc)
            {
                docGeoms = ConversionRoomSeparationCurve.DocumentGeometry(mc, zOffset);
            }

            if (docGeoms != null)
            {
                documentGeometries.Add(docGeoms);
            }
        }
        return documentGeometries;
    }

    /// <summary>
    /// AngleTo gives only 0 to π, so the sign of the cross product's Z sets the direction. For
    /// BasisX (0,1,0) the angle is π/2 and Z is +1, giving +π/2; for (0,-1,0), Z is -1, giving
    /// -π/2.
    /// </summary>
    internal static double GetZRotationFromTransform(Transform transform)
    {
        var basisX = transform.BasisX;
        var standardX = XYZ.BasisX;
        var projectedBasisX = new XYZ(basisX.X, basisX.Y, 0).Normalize();
        var projectedStandardX = new XYZ(standardX.X, standardX.Y, 0).Normalize();
        var angle = projectedStandardX.AngleTo(projectedBasisX);
        var cross = projectedStandardX.CrossProduct(projectedBasisX);
        if (cross.Z < 0)
        {
            angle = -angle;
        }
        return angle;
    }

    /// <summary>
    /// Moves shorter than 1e-6 are skipped. The rotation and mirror that follow pivot on
    /// revitTransform.Origin, which is where the move puts an element that started at the model
    /// origin.
    /// </summary>
    internal static void TransformElement(Document doc, Transform revitTransform, ElementId elementId)
    {
        var translation = revitTransform.Origin;

        if (translation.GetLength() > 1e-6)
        {
            ElementTransformUtils.MoveElement(doc, elementId, translation);
        }

        RotateAndMirrorElement(doc, revitTransform, elementId);
    }

    internal static void RotateAndMirrorElement(Document doc, Transform revitTransform, ElementId elementId)
    {
        double rotationAngle = GetZRotationFromTransform(revitTransform);
        // Rotations smaller than 1e-6 radians are skipped, which avoids needless edits.
        if (Math.Abs(rotationAngle) > 1e-6)
        {
            ElementTransformUtils.RotateElement(doc, elementId, Line.CreateBound(revitTransform.Origin, revitTransform.Origin + XYZ.BasisZ), rotationAngle);
        }

        // The mirror plane is vertical, passes through the origin and contains BasisX's plan
        // direction, and its normal is that direction turned +90°. For BasisX (1,0,0) the normal
        // is (0,1,0). A vertical BasisX falls back to world X, and false mirrors in place without
        // making a copy.
        if (revitTransform.HasReflection)
        {
            var verticalVectorAtTransform = new XYZ(revitTransform.BasisX.X, revitTransform.BasisX.Y, 0);
            if (verticalVectorAtTransform.IsZeroLength())
            {
                verticalVectorAtTransform = XYZ.BasisX;
            }
            verticalVectorAtTransform = verticalVectorAtTransform.Normalize();
            var planeNormal = new XYZ(verticalVectorAtTransform.Y * -1, verticalVectorAtTransform.X, 0).Normalize();

            var planeToMirror = Plane.CreateByNormalAndOrigin(planeNormal, revitTransform.Origin);
            ElementTransformUtils.MirrorElements(doc, new List<ElementId> { elementId }, planeToMirror, false);
        }
    }
}
