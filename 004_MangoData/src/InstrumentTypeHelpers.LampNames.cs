namespace Mango.Data
{
	public static partial class InstrumentTypeHelpers
	{
		public static string PublicName(this FluorescenceLampType code)
		{
			// Any lamp type not listed throws, so adding an enum value without a name here breaks
			// display.
			return code switch
			{
				FluorescenceLampType.Unknown => "Unknown",
				FluorescenceLampType.PriorLumen200 => "PRIOR Lumen 200",
				FluorescenceLampType.PriorLumen220 => "PRIOR Lumen 220",
				FluorescenceLampType.MultiBandLed => "Multi-Band LED",
				FluorescenceLampType.PriorMimicLed => "PRIOR Mimic",
				FluorescenceLampType.SolaLed => "Lumencor SOLA LED",
				FluorescenceLampType.ColibriLed => "Zeiss Colibri",
				_ => throw FenteRia.EnumUtils.UnrecognizedException(code, nameof(code)),
			};
		}
	}
}
