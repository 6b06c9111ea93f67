/*
 * Exposes two support contact strings, each fetched by numeric id through
 * StringResources.GetString.
 */
namespace FenteRia
{
	public static class AboutBoxUtil
	{
		public static string SupportPhone => StringResources.GetString(-2074095706);

		public static string SupportWebsite => StringResources.GetString(-2074095734);
	}
}
