/*
 * Lets arrays serve as keys in hashed collections by comparing them element by element through
 * ArrayUtil.ElementsEqual.
 */
using System;
using System.Collections.Generic;

namespace FenteRia
{
  public class ArrayComparer<T> : IEqualityComparer<T[]> where T : IEquatable<T>
  {
    public bool Equals(T[] a, T[] b)
    {
      return ArrayUtil.ElementsEqual(a, b);
    }

    public int GetHashCode(T[] a)
    {
      if (a == null)
      {
        return 0;
      }

      int hash = 17;
      foreach (var item in a)
      {
        // The hash depends on order: for int arrays, {1,2} hashes to 16370 and {2,1} to 16400.
        hash = unchecked(hash * 31 + (item == null ? 0 : item.GetHashCode()));
      }

      return hash;
    }
  }
}
