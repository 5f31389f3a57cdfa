using System;

namespace Utils
{
    internal static class Similarity
    {
        /// <summary>
        /// Whether two arrays have the same length and their elements are equal one by one.
        /// </summary>
        internal static bool Same<T>(T[] a, T[] b, Func<T, T, double, bool> equals, double tolerance)
        {
            return a.Length == b.Length && SameWithSameLength(a, b, equals, tolerance);
        }

        /// <summary>
        /// Whether the elements of two arrays of the same length are equal one by one.
        /// </summary>
        internal static bool SameWithSameLength<T>(T[] a, T[] b, Func<T, T, double, bool> equals, double tolerance)
        {
            for (int i = 0; i < a.Length; i++)
            {
                if (!equals(a[i], b[i], tolerance)) return false;
            }
            return true;
        }
    }
}
