using System;
using System.Collections.Generic;
using System.Linq;

namespace FenteRia
{
  public static class CollectionExtensions
  {
    /// <summary>
    /// Concatenates all T arrays in the IEnumerable to a single T array.
    /// Useful for converting a list of smaller vector.VectorD objects into one large vector.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="list"></param>
    /// <returns></returns>
    public static T[] Concatenate<T>(this IEnumerable<T[]> list)
    {
      // The sequence is enumerated twice, once to size the result and once to copy, so it must
      // give the same arrays both times; a null array throws.
      T[] result = new T[list.Sum(x => x.Length)];
      int i = 0;
      foreach (var arr in list)
      {
        for (int j = 0; j < arr.Length; j++)
        {
          result[i + j] = arr[j];
        }

        i += arr.Length;
      }

      return result;
    }

    /// <summary>
    /// Tests whether two enumerable collections contain equal members.  Both can be null which would be considered equal.
    /// If one is null and the other is not, that is not equal.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool SequenceEqualSafe<T>(this IEnumerable<T> a, IEnumerable<T> b)
    {
      if (a == null && b == null)
      {
        return true;
      }
      else if (a == null || b == null)
      {
        return false;
      }
      else
      {
        return a.SequenceEqual(b);
      }
    }

    /// <summary>
    /// Tests whether the sequences of two enumerable collections are the same length.  This doesn't compare the items, just the counts.
    /// Both can be null which would be considered equal.
    /// If one is null and the other is not, that is not equal.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool SequenceLengthEqualsSafe<T>(this IEnumerable<T> a, IEnumerable<T> b)
    {
      if (a == null && b == null)
      {
        return true;
      }
      else if (a == null || b == null)
      {
        return false;
      }
      else
      {
        // Count() may walk both sequences fully when they are not collections.
        return a.Count() == b.Count();
      }
    }

    /// <summary>
    /// Tests whether two enumerable collections contain equal members using the given equality comparer.
    /// Both can be null which would be considered equal.  If one is null and the other is not, that is not equal.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <param name="comparer"></param>
    /// <returns></returns>
    public static bool SequenceEqualSafe<T>(this IEnumerable<T> a, IEnumerable<T> b, IEqualityComparer<T> comparer)
    {
      if (a == null && b == null)
      {
        return true;
      }
      else if (a == null || b == null)
      {
        return false;
      }
      else
      {
        return a.SequenceEqual(b, comparer);
      }
    }

    /// <summary>
    /// Tests whether two dictionary objects are equal given that the value for each key is IEquatable.  This is a
    /// value-equals comparison, not a reference comparison.
    /// Both can be null which would be considered equal.  If one is null and the other is not, that is not equal.
    /// </summary>
    /// <typeparam name="K"></typeparam>
    /// <typeparam name="V"></typeparam>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool DictionaryEqualSafe<K, V>(this Dictionary<K, V> a, Dictionary<K, V> b) where V : IEquatable<V>
    {
      if (a == null && b == null)
      {
        return true;
      }
      else if (a == null || b == null)
      {
        return false;
      }
      else
      {
        if (a.Count != b.Count)
        {
          return false;
        }

        foreach (var kvp in a)
        {
          // Values are compared with the value's own Equals, so a null value in b throws.
          if (b.ContainsKey(kvp.Key) && b[kvp.Key].Equals(kvp.Value))
          {
            continue;
          }

          return false;
        }

        return true;
      }
    }

    /// <summary>
    /// Creates an equality comparer object for type T from the functor provided.  This is useful for creating
    /// unique comparison tests or test with tuples
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="functor"></param>
    /// <returns></returns>
    public static IEqualityComparer<T> MakeEqualityComparer<T>(this Func<T, T, bool> functor)
    {
      return new EqualityComparer<T>(functor);
    }

    /// <summary>
    /// Creates an Icomparer object for type T from the functor provided
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="functor"></param>
    /// <returns></returns>
    public static IComparer<T> MakeComparer<T>(this Func<T, T, int> functor)
    {
      return new Comparer<T>(functor);
    }

    /// <summary>
    /// Tests whether two IValueEqualityComparable objects are equal, allowing nulls
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool ValueEqualsSafe<T>(this T a, T b) where T : IValueEqualityComparable<T>
    {
      if (a == null && b == null)
      {
        return true;
      }
      else
      {
        if (a == null || b == null)
        {
          return false;
        }

        return a.ValueEquals(b);
      }
    }

    /// <summary>
    /// Compares two List objects of IValueEqualityComparable items for equality safely, allowing nulls
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="a"></param>
    /// <param name="b"></param>
    /// <returns></returns>
    public static bool ValueEqualsSafe<T>(this List<T> a, List<T> b) where T : IValueEqualityComparable<T>
    {
      if (a == null && b == null)
      {
        return true;
      }
      else
      {
        if (a == null || b == null)
        {
          return false;
        }

        if (a.Count != b.Count)
        {
          return false;
        }

        // Compares items pairwise by position, with each pair allowed to be null on both sides.
        return Enumerable.Range(0, a.Count).All(i => ValueEqualsSafe<T>(a[i], b[i]));
      }
    }

    /// <summary>
    /// Returns an IEqualityComparer proxy object for a IValueEqualityComparable object type
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="a"></param>
    /// <returns></returns>
    public static ValueEqualityComparer<T> ValueComparer<T>(this T a) where T : IValueEqualityComparable<T>
    {
      return new ValueEqualityComparer<T>();
    }

    /// <summary>
    /// Dispose all objects in the IEnumerSafe collection
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="disposables"></param>
    public static void DisposeAll<T>(this IEnumerable<T> disposables) where T : IDisposable
    {
      // Count() walks the sequence once before the dispose pass, so a lazy sequence is enumerated
      // twice.
      if ((disposables != null) && (disposables.Count() > 0))
      {
        foreach (T disposable in disposables)
        {
          if (disposable != null)
          {
            disposable.Dispose();
          }
        }
      }
    }

    /// <summary>
    /// Efficiently re-keys a dictionary of integer to T.  This assumes that the dictionary has no missing keys - any existing keys are assumed
    /// to be contiguous.  The keys are re-ordered to this contiguous sequence, prepended with the startKey.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="table"></param>
    public static void ReKey<T>(this Dictionary<int, T> table, int startKey)
    {
      if ((table == null) || (table.Count == 0))
      {
        return;
      }

      // Entries are sorted by key before the clear, so the original order is kept; for example
      // keys 3, 7, 9 with startKey 1 become 1, 2, 3.
      var oldKeys = table.OrderBy(kvp => kvp.Key).ToArray();
      table.Clear();

      for (int i = 0; i < oldKeys.Length; i++)
      {
        table[i + startKey] = oldKeys[i].Value;
      }
    }

    /// <summary>
    /// Shuffle the elements of an array in place
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="collection"></param>
    public static void Shuffle<T>(this T[] collection, Random r = null)
    {
      if (r == null)
      {
        r = new Random();
      }

      // Fisher–Yates: each slot i swaps with a random index in 0..i inclusive, which gives every
      // ordering equal chance.
      for (int i = collection.Length - 1; i >= 1; i--)
      {
        int j = r.Next(i + 1);

        T tmp = collection[i];
        collection[i] = collection[j];
        collection[j] = tmp;
      }
    }

    /// <summary>
    /// Shuffle the elements of a list in place
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <param name="collection"></param>
    public static void Shuffle<T>(this List<T> collection, Random r = null)
    {
      if (r == null)
      {
        r = new Random();
      }

      for (int i = collection.Count - 1; i >= 1; i--)
      {
        int j = r.Next(i + 1);

        T tmp = collection[i];
        collection[i] = collection[j];
        collection[j] = tmp;
      }
    }
  }

  /// <summary>
  /// value equality comparer proxy object
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class ValueEqualityComparer<T> : IEqualityComparer<T> where T : IValueEqualityComparable<T>
  {
    public bool Equals(T a, T b)
    {
      // A null first argument always compares unequal, even to another null.
      return (a != null) && a.ValueEquals(b);
    }

    public int GetHashCode(T a)
    {
      return a.GetHashCode();
    }
  }

  /// <summary>
  /// Reference equality comparer proxy object
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class ReferenceEqualityComparer<T> : IEqualityComparer<T>
  {
    public bool Equals(T a, T b)
    {
      // This comparison is by reference only; a null first argument is never equal.
      return (a != null) && ((object)a == (object)b);
    }

    public int GetHashCode(T a)
    {
      return a.GetHashCode();
    }
  }

  /// <summary>
  /// Implements a IEqualityComparer proxy that calls a functor to implement the equality test
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class EqualityComparer<T> : IEqualityComparer<T>
  {
    private Func<T, T, bool> m_functor;

    public EqualityComparer(Func<T, T, bool> func)
    {
      m_functor = func;
    }

    /// <summary>
    /// Hashing uses the item's own GetHashCode, so the functor must agree with it for hashed
    /// collections to work.
    /// </summary>
    public int GetHashCode(T a)
    {
      return a.GetHashCode();
    }

    public bool Equals(T a, T b)
    {
      return m_functor(a, b);
    }
  }

  /// <summary>
  /// Implements an IComparer proxy that calls a functor to implement the compare operation
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class Comparer<T> : IComparer<T>
  {
    private Func<T, T, int> m_functor;

    public Comparer(Func<T, T, int> func)
    {
      m_functor = func;
    }

    public int Compare(T a, T b)
    {
      return m_functor(a, b);
    }
  }
}
