using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

using d=AstBuilder.Crypto.d; // MAINTAINED AUTOMATICALLY BY CRYPTOR, CAN BE DELETED
#nullable enable
namespace FenteRia {
  public static class CollectionExtensions {

    /// <summary>
    /// Combine together a collection of arrays into a single array
    /// </summary>
    public static T[] Concatenate<T>(this IEnumerable<T[]> list) {

      // Enumerates the list twice, once to size and once to copy, so the source must give the same
      // arrays both times.
      var result = new T[list.Sum(a => a.Length)];
      int offset = 0;
      foreach (var x in list) {
        for (int i = 0; i < x.Length; i++)
          result[offset + i] = x[i];
        offset += x.Length;
      }
      return result;
    }

    /// <summary>
    /// Append a single item to the end of a collection
    /// </summary>
    public static IEnumerable<T> Concat<T>(this IEnumerable<T> collection, T item) {
      return collection.Concat(new[] { item });
    }

    /// <summary>
    /// Return the distinct items of a collection, leaving out the given item
    /// </summary>
    public static IEnumerable<T> Except<T>(this IEnumerable<T> collection, T item) {
      // Enumerable.Except also removes duplicates from the result, so the output holds only
      // distinct items.
      return collection.Except(new[] { item });
    }

    /// <summary>
    /// Wrapped LINQ function.  Compares two IEnumeratables for value based equality.  if either are null, it looks if they're referentially the
    /// same (i.e. both null)
    /// </summary>
    public static bool SequenceEqualSafe<T>(this IEnumerable<T> a, IEnumerable<T> b) {
      
      if (a == null && b == null) return true;
      if (a == null || b == null) return false;

      return a.SequenceEqual(b);
    }

    /// <summary>
    /// Wrapped LINQ function.  Compares two IEnumeratables for equal lengths.  If either are null, it looks if they're referentially the
    /// same (i.e. both null)
    /// </summary>
    public static bool SequenceLengthEqualsSafe<T>(this IEnumerable<T> a, IEnumerable<T> b) {

      if (a == null && b == null) return true;
      if (a == null || b == null) return false;

      // Count enumerates each sequence fully unless it is a collection.
      return a.Count() == b.Count();
    }

    /// <summary>
    /// Wrapped LINQ function.  Compares two IEnumeratables for value based equality.  if either are null, it looks if they're referentially the
    /// same (i.e. both null).  Uses a comparer for element comparison
    /// </summary>
    public static bool SequenceEqualSafe<T>(this IEnumerable<T> a, IEnumerable<T> b, IEqualityComparer<T> comparer) {

      if (a == null && b == null) return true;
      if (a == null || b == null) return false;

      return a.SequenceEqual(b, comparer);
    }

    public static IEqualityComparer<T> MakeEqualityComparer<T>(this Func<T, T, bool> functor) {
      return new EqualityComparer<T>(functor);
    }

    public static IComparer<T> MakeComparer<T>(this Func<T, T, int> functor) {
      return new Comparer<T>(functor);
    }

    public static bool ValueEqualsSafe<T>(this T a, T b) where T:IValueEqualityComparable<T> {
      
      if (a == null && b == null) return true;
      if (a == null || b == null) return false;

      return a.ValueEquals(b);
    }

    /// <summary>
    /// Lists are equal only with the same count and pairwise value equality in order; nulls inside
    /// the lists match only other nulls.
    /// </summary>
    public static bool ValueEqualsSafe<T>(this List<T> a, List<T> b) where T:IValueEqualityComparable<T> {

      if (a == null && b == null) return true;
      if (a == null || b == null) return false;
      if (a.Count != b.Count) return false;

      return Enumerable.Range(0, a.Count).All(i => a[i].ValueEqualsSafe(b[i]));
    }

    /// <summary>
    /// The argument is used only to infer T; its value is ignored.
    /// </summary>
    public static ValueEqualityComparer<T> ValueComparer<T>(this T a) where T:IValueEqualityComparable<T> {
      return new ValueEqualityComparer<T>();
    }

    /// <summary>
    /// Dispose every item of the collection, skipping null items
    /// </summary>
    public static void DisposeAll<T>(this IEnumerable<T> disposables) where T:IDisposable {

      // Count() walks the sequence once more before the loop, so lazy sequences are evaluated
      // twice.
      if (disposables != null && disposables.Count() > 0) {
        foreach (var disposable in disposables) {
          if (disposable != null)
            disposable.Dispose();
        }
      }
    }

    /// <summary>
    /// Renumber the keys of the table in ascending order, starting at startKey
    /// </summary>
    public static void ReKey<T>(this Dictionary<int, T> table, int startKey) {

      // Keeps the relative key order; for example keys 5, 2, 9 with startKey 1 become 1, 2 and 3
      // holding the values of 2, 5 and 9.
      if (table != null && table.Count != 0) {
        var ordered = table.OrderBy(kv => kv.Key).ToArray();
        table.Clear();
        for (int i = 0; i < ordered.Length; i++)
          table[i + startKey] = ordered[i].Value;
      }
    }

    /// <summary>
    /// Fisher-Yates shuffle: each position i is swapped with a random index in 0..i, giving a
    /// uniform permutation. A new Random is seeded from the clock, so calls in quick succession may
    /// produce the same order.
    /// </summary>
    public static void Shuffle<T>(this T[] collection, Random? r = null) {

      if (r == null)
        r = new Random();

      for (int i = collection.Length - 1; i >= 1; i--) {
        int j = r.Next(i + 1);
        var temp = collection[i];
        collection[i] = collection[j];
        collection[j] = temp;
      }
    }

    /// <summary>
    /// Same Fisher-Yates shuffle as the array overload, applied to the list in place.
    /// </summary>
    public static void Shuffle<T>(this List<T> collection, Random? r = null) {

      if (r == null)
        r = new Random();

      for (int i = collection.Count - 1; i >= 1; i--) {
        int j = r.Next(i + 1);
        var temp = collection[i];
        collection[i] = collection[j];
        collection[j] = temp;
      }
    }
  }

}
