namespace Cyvirel.ImageMath.Impl {
	/// <summary>
	/// Lookup of the part's hidden strings by number. The texts are not in the repository: each number
	/// gives a stable placeholder made from it.
	/// </summary>
	internal static class Messages {
		public static string br(int id) {
			return "s" + id;
		}
	}
}
