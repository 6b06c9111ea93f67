/*
 * Exposes two constant support contact strings as static read-only properties that keep no state.
 */
namespace FenteRia
{
	public static partial class AboutBoxUtil
	{
		public static string SupportPhone
		{
			get
			{
				return "Support phone: 1.555.555.0100";
			}
		}

		public static string SupportWebsite
		{
			get
			{
				return "https://support.example/company/contact-us";
			}
		}
	}
}
