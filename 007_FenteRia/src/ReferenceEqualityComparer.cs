namespace FenteRia {
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;

	/// <summary>Defines methods to support the comparison of objects for reference equality.</summary>
	public class ReferenceEqualityComparer<T> : IEqualityComparer<T> {
		/// <summary>Determines whether the specified objects are equal.</summary>
		public bool Equals(T a, T b) {
			if (a == null) {
				return false;
			}
			// Compares identity only, ignoring any overridden Equals on T; a null first argument
			// is never equal.
			return (object)a == (object)b;
		}

		/// <summary>Returns a hash code for the specified object.</summary>
		public int GetHashCode(T a) {
			// Uses the object's own hash code, so it must stay consistent for as long as the
			// object sits in a hashed collection.
			return a.GetHashCode();
		}
	}
}
