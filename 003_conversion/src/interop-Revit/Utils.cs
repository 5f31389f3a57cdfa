/*
 * Converts Revit geometry into Rhino values and back. XYZ points become Point3d, optionally raised
 * in Z; solids are triangulated face by face to stream their vertices; a Rhino 4x4 transform is
 * repacked into a Revit Transform.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Rhino.Geometry;
namespace ConverterRevit
{
    public static class Utils
    {
        public static Point3d ToRhino3dmPoint(this XYZ point)
        {
            return new(point.X, point.Y, point.Z);
        }

        /// <summary>
        /// Shifts only Z, e.g. (1,2,3) with zOffset 0.5 gives (1,2,3.5).
        /// </summary>
        public static Point3d ToRhino3dmPoint(this XYZ point, double zOffset)
        {
            return new(point.X, point.Y, point.Z + zOffset);
        }

        /// <summary>
        /// Lazy, and repeats vertices shared by adjacent faces.
        /// </summary>
        internal static IEnumerable<Point3d> EnumerateSolidPoints(this Solid solid, double zOffset = 0)
        {
            foreach (Face face in solid.Faces)
            {
                Autodesk.Revit.DB.Mesh mesh = face.Triangulate();
                foreach (XYZ vertex in mesh.Vertices)
                {
                    yield return vertex.ToRhino3dmPoint(zOffset);
                }
            }
        }

        public static Autodesk.Revit.DB.Transform ConvertRhinoToRevitTransform(Rhino.Geometry.Transform rhinoTransform)
        {
            var ret = Autodesk.Revit.DB.Transform.Identity;
            // Rhino's fourth column is the translation and the first three columns are the basis
            // vectors; the bottom row is ignored.
            ret.Origin = new XYZ(rhinoTransform.M03, rhinoTransform.M13, rhinoTransform.M23);
            ret.BasisX = new XYZ(rhinoTransform.M00, rhinoTransform.M10, rhinoTransform.M20);
            ret.BasisY = new XYZ(rhinoTransform.M01, rhinoTransform.M11, rhinoTransform.M21);
            ret.BasisZ = new XYZ(rhinoTransform.M02, rhinoTransform.M12, rhinoTransform.M22);

            return ret;
        }
    }
}
