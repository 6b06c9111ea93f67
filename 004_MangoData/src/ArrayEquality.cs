using System;

namespace Mango.Data
{
    /// <summary>Element-by-element equality of two- and three-dimensional arrays.</summary>
    internal static class ArrayEquality
    {
        /// <summary>Equal when both are null, or when the shapes match and every element is equal.</summary>
        internal static bool ElementsEqual<T>(this T[,] lhs, T[,] rhs) where T : IEquatable<T>
        {
            return ElementsEqualArray(lhs, rhs);
        }

        /// <summary>Equal when both are null, or when the shapes match and every element is equal.</summary>
        internal static bool ElementsEqual<T>(this T[,,] lhs, T[,,] rhs) where T : IEquatable<T>
        {
            return ElementsEqualArray(lhs, rhs);
        }

        private static bool ElementsEqualArray(Array lhs, Array rhs)
        {
            if (ReferenceEquals(lhs, rhs)) return true;
            if (lhs == null || rhs == null || lhs.Rank != rhs.Rank) return false;
            for (int d = 0; d < lhs.Rank; d++)
                if (lhs.GetLength(d) != rhs.GetLength(d)) return false;
            var a = lhs.GetEnumerator();
            var b = rhs.GetEnumerator();
            while (a.MoveNext() && b.MoveNext())
                if (!a.Current.Equals(b.Current)) return false;
            return true;
        }
    }
}
