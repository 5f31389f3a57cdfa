/*
 * Small generic helpers for arrays, sequences, lists, dictionaries and doubles, called as
 * extension methods or as static methods. They keep no state and do not depend on one another,
 * except that RemoveLast uses IndexOfLastElement and the AlmostEquals overloads go through
 * EqualDoubles.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Utils
{
    internal static class Common
    {
        /// <summary>
        /// The result holds the elements of first followed by those of second, so [1, 2] and [3]
        /// give [1, 2, 3]. Either array may be empty, but a null array throws when its Length is
        /// read.
        /// </summary>
        internal static T[] ConcatenateArrays<T>(this T[] first, T[] second)
        {
            T[] result = new T[first.Length + second.Length];
            first.CopyTo(result, 0);
            second.CopyTo(result, first.Length);
            return result;
        }

        internal static bool EqualDoubles(double a, double b, double tolerance)
        {
            // The bound is inclusive: 2 and 2.5 with tolerance 0.5 differ by exactly 0.5 and count
            // as equal.
            return Math.Abs(a - b) <= tolerance;
        }

        /// <summary>
        /// Returns the zero-based position of the first item that matches and stops there, so {5,
        /// 7, 7} with x == 7 gives 1. No match, or an empty source, gives -1.
        /// </summary>
        internal static int FindIndex<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (T item in source)
            {
                if (predicate(item)) return index;
                index++;
            }
            return -1;
        }

        internal static List<T> ListFromSingleElement<T>(T element)
        {
            return new List<T> { element };
        }

        internal static bool None<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        internal static int[] RangeArrayFromCount(int count)
        {
            return RangeFromCount(count).ToArray();
        }

        internal static IEnumerable<int> RangeFromCount(int count)
        {
            return Enumerable.Range(0, count);
        }

        internal static void RemoveAll<TKey, TValue>(Dictionary<TKey, TValue> dictionary, Func<TValue, bool> predicate)
        {
            // ToList collects the keys before any removal, because removing entries while the lazy
            // Where still enumerates the dictionary would throw InvalidOperationException.
            foreach (TKey key in dictionary.Where(pair => predicate(pair.Value)).Select(pair => pair.Key).ToList())
            {
                dictionary.Remove(key);
            }
        }

        internal static IEnumerable<T> SelectByIndexes<T>(this IList<T> source, IEnumerable<int> indexes)
        {
            // This is lazy, so each index is looked up only when the result is enumerated. An
            // out-of-range index throws at that point, and a repeated index yields its element
            // again.
            return indexes.Select(index => source[index]);
        }

        internal static HashSet<int> UnionMultiple(IEnumerable<HashSet<int>> sets)
        {
            // An empty sequence of sets gives an empty set, and values found in several sets
            // appear once.
            HashSet<int> union = new HashSet<int>();
            foreach (HashSet<int> set in sets)
            {
                union.UnionWith(set);
            }
            return union;
        }

        internal static T[] ToFlattenedArray<T>(this IEnumerable<T[]> arrays)
        {
            return arrays.SelectMany(array => array).ToArray();
        }

        internal static void RemoveLast<T>(this List<T> list)
        {
            // On an empty list, IndexOfLastElement gives -1 and RemoveAt(-1) throws
            // ArgumentOutOfRangeException.
            list.RemoveAt(list.IndexOfLastElement());
        }

        internal static int IndexOfLastElement<T>(this List<T> list)
        {
            return list.Count - 1;
        }

        internal static bool AlmostEquals(this double a, double b, double epsilon)
        {
            return EqualDoubles(a, b, epsilon);
        }

        internal static bool AlmostEquals(this double a, double b)
        {
            // The tolerance here is the shared Chonk.Globals.absoluteTolerance.
            return a.AlmostEquals(b, Chonk.Globals.absoluteTolerance);
        }
    }
}
