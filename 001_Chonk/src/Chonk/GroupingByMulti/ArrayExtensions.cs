/*
 * Multiplies each element of a double array by a factor into a new array, leaving the input
 * unchanged; a null array throws ArgumentNullException.
 */
using System;

namespace Clustering
{
    internal static class ArrayExtensions
    {
        public static double[] Scale(this double[] values, double factor)
        {
            if (values == null)
                throw new ArgumentNullException(Resources.StringTable.GetThirdText());
            var result = new double[values.Length];
            for (int i = 0; i < values.Length; i++)
                result[i] = values[i] * factor;
            return result;
        }
    }
}
