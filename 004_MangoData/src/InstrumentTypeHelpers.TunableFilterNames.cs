using FenteRia;

namespace Mango.Data
{
	public static partial class InstrumentTypeHelpers
	{
		public static string PublicName(this TunableFilterType code)
		{
			// Any value not listed throws, so new filter types need a name here.
			return code switch
			{
				TunableFilterType.Unknown => "Unknown",
				TunableFilterType.NotPresent => "NOT PRESENT",
				TunableFilterType.MsiVis40FlexNoHotMirror => "MSI VIS40Flex NoHotMirror",
				TunableFilterType.MsiVis40Flex => "MSI VIS40Flex",
				_ => throw EnumUtils.UnrecognizedException(code, nameof(code)),
			};
		}
	}
}
