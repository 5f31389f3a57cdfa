/*
 * Provides two immutable generic two-value holders with value-based equality and hashing, plus an
 * arithmetic mean for Rhino points. Pair and Couple behave the same way and differ only in the
 * string template and hash seed they use. Both are sealed, and their fields are set once in the
 * constructor. CentroidCalculator averages the coordinates separately on each axis.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Clustering
{
    internal sealed class Pair<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 first;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 second;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as Pair<T0, T1>;
            // Equal when both refer to the same object, or when the other is the same closed type
            // and both fields match under the default equality comparers; && binds tighter than
            // ||, so the null check guards both field comparisons.
            return this == other || (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(first, other.first)) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(second, other.second);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Combines the two field hashes in order, so swapping the values generally changes the
            // hash; equal pairs give equal hashes because the same default comparers are used as
            // in Equals.
            return (unchecked(-1335452891 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(first)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(second);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            // Null fields format as empty text because ToString is applied through the
            // null-conditional operator.
            return string.Format(null, Resources.StringTable.GetFirstText(), first?.ToString(), second?.ToString());
        }

        public T0 ReadFirst()
        {
            return first;
        }

        public T1 ReadSecond()
        {
            return second;
        }

        [DebuggerHidden]
        public Pair(T0 first, T1 second)
        {
            this.first = first;
            this.second = second;
        }
    }

    internal sealed class Couple<T0, T1>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T0 left;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly T1 right;

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            var other = value as Couple<T0, T1>;
            // Same equality rule as Pair: reference identity, or same closed type with both fields
            // equal under the default comparers.
            return this == other || (other != null && System.Collections.Generic.EqualityComparer<T0>.Default.Equals(left, other.left)) && System.Collections.Generic.EqualityComparer<T1>.Default.Equals(right, other.right);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            return (unchecked(68735449 * -1521134295) + System.Collections.Generic.EqualityComparer<T0>.Default.GetHashCode(left)) * -1521134295 + System.Collections.Generic.EqualityComparer<T1>.Default.GetHashCode(right);
        }

        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format(null, Resources.StringTable.GetSecondText(), left?.ToString(), right?.ToString());
        }

        public T0 ReadLeft()
        {
            return left;
        }

        public T1 ReadRight()
        {
            return right;
        }

        [DebuggerHidden]
        public Couple(T0 left, T1 right)
        {
            this.left = left;
            this.right = right;
        }
    }

    internal static class CentroidCalculator
    {
        internal static Rhino.Geometry.Point3d Centroid(Rhino.Geometry.Point3d[] points)
        {
            double sumX = 0.0;
            double sumY = 0.0;
            double sumZ = 0.0;
            foreach (Rhino.Geometry.Point3d point3d in points)
            {
                sumX += point3d.X;
                sumY += point3d.Y;
                sumZ += point3d.Z;
            }
            // An empty array gives NaN in every coordinate, since 0.0 divided by 0 is NaN. For
            // (0,0,0) and (2,4,6) the sums are (2,4,6) and the result is (1,2,3).
            return new Rhino.Geometry.Point3d(sumX / points.Length, sumY / points.Length, sumZ / points.Length);
        }
    }
}
