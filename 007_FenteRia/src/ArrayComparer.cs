/*
 * Lets arrays serve as keys in hashed collections by comparing and hashing their contents.
 */
using System;
using System.Collections.Generic;

namespace FenteRia
{
	public class ArrayComparer<T> : IEqualityComparer<T[]> where T : IEquatable<T>
	{
		public bool Equals(T[] a, T[] b)
		{
			return ArrayUtil.ElementsEqual<T>(a, b);
		}

		public int GetHashCode(T[] a)
		{
			if (a == null)
			{
				return 0;
			}
			// Null gives 0, empty gives 17, and one element hashing to 5 gives 17 * 31 + 5 = 532.
			int hashCode = 17;
			foreach (T item in a)
			{
				hashCode = hashCode * 31 + (item == null ? 0 : item.GetHashCode());
			}
			return hashCode;
		}
	}
}
