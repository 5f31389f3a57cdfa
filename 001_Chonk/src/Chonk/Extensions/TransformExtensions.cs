/*
 * Compares two Rhino transforms entry by entry within a tolerance, so two transforms built by
 * different floating-point steps can still count as equal.
 */
using Rhino.Geometry;
using Utils;

namespace Chonk.Extensions
{
    /// <summary>
    /// Transform extension methods
    /// </summary>
    public static class TransformExtensions
    {
        /// <summary>
        /// Rhino approximates whether two transforms are equal because of tolerance issues.
        /// </summary>
        /// <param name="transform">left transform</param>
        /// <param name="other">right transform</param>
        /// <param name="epsilon">epsilon value</param>
        /// <returns></returns>
        public static bool AlmostEqualsIsometry(this Transform transform, Transform other, double epsilon = 0.01)
        {
            // Rows 0 to 2 hold the linear part in columns 0 to 2 and the translation in column 3.
            // The fourth row is never read, so transforms that differ only there compare equal.
            // The same epsilon applies to both rotation and translation entries.
            if (!transform.M00.AlmostEquals(other.M00, epsilon)) return false;
            if (!transform.M01.AlmostEquals(other.M01, epsilon)) return false;
            if (!transform.M02.AlmostEquals(other.M02, epsilon)) return false;
            if (!transform.M03.AlmostEquals(other.M03, epsilon)) return false;

            if (!transform.M10.AlmostEquals(other.M10, epsilon)) return false;
            if (!transform.M11.AlmostEquals(other.M11, epsilon)) return false;
            if (!transform.M12.AlmostEquals(other.M12, epsilon)) return false;
            if (!transform.M13.AlmostEquals(other.M13, epsilon)) return false;

            if (!transform.M20.AlmostEquals(other.M20, epsilon)) return false;
            if (!transform.M21.AlmostEquals(other.M21, epsilon)) return false;
            if (!transform.M22.AlmostEquals(other.M22, epsilon)) return false;
            if (!transform.M23.AlmostEquals(other.M23, epsilon)) return false;
            // Reached only when all twelve entries are within epsilon; the first entry outside it
            // returns false at once.
            return true;
        }
    }
}
