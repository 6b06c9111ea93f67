namespace FenteRia
{
	public static partial class AboutBoxUtil
	{
		/// <summary>Window title before the product name.</summary>
		public static string AboutTitle => "About ";

		/// <summary>Between the application title and its version.</summary>
		public static string VersionSeparator => " v";

		/// <summary>Label before the full version number.</summary>
		public static string GetVersionLabelStr()
		{
			return "Version: ";
		}
	}
}
