using System;

namespace Mango.Data {
	/// <summary>
	/// Helper functions that factor out string name comparisons amongst entities.
	/// Catagories, Materials, Classes will all do these comparisons.
	/// This will make all comparison behavior consistent across Mango.
	/// </summary>
	public static partial class NameHelpers {
		/// <summary>
		/// Checks if two strings "match".
		/// null and empty strings match each other.
		/// otherwise we will check if the strings are equal, ignoring case
		/// this should be called anytime we are comparing two strings that are names
		/// </summary>
		public static bool NamesMatch(this string a, string b) {
			// Null and empty count as the same name, so exactly one being blank is a mismatch.
			if (string.IsNullOrEmpty(a) != string.IsNullOrEmpty(b)) {
				return false;
			}
			if (string.IsNullOrEmpty(a)) {
				return true;
			}
			// Culture-invariant, so results don't vary with the machine locale.
			return string.Equals(a, b, StringComparison.InvariantCultureIgnoreCase);
		}
	}
}
