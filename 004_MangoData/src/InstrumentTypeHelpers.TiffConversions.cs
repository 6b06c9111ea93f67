namespace Mango.Data
{
	public static partial class InstrumentTypeHelpers
	{
		/// <summary>
		/// Metadata instrument values without a mapping become Unknown instead of throwing, so
		/// files from unlisted instruments still load.
		/// </summary>
		public static InstrumentType ToMangoEnum(this PelbeTor.PelbeTorInfo.ImagingInstrument it)
		{
			return it switch
			{
				PelbeTor.PelbeTorInfo.ImagingInstrument.Vectra3 => InstrumentType.Vectra,
				PelbeTor.PelbeTorInfo.ImagingInstrument.Polaris => InstrumentType.Jenga,
				PelbeTor.PelbeTorInfo.ImagingInstrument.AxioObserver =>	InstrumentType.CodexZeissAxioObserver,
				PelbeTor.PelbeTorInfo.ImagingInstrument.Dmi8 =>		InstrumentType.CodexLeicaDmi,
				PelbeTor.PelbeTorInfo.ImagingInstrument.Keyence700 =>	InstrumentType.CodexKeyence700,
				PelbeTor.PelbeTorInfo.ImagingInstrument.Keyence800 =>	InstrumentType.CodexKeyence800,
				PelbeTor.PelbeTorInfo.ImagingInstrument.Lego =>				InstrumentType.Lego,
				_ => InstrumentType.Unknown,
			};
		}

		/// <summary>
		/// Every instrument not listed, including Maestro, Nuance and Mantra types, is written as
		/// Unknown and reads back as InstrumentType.Unknown.
		/// </summary>
		public static PelbeTor.PelbeTorInfo.ImagingInstrument ToTiffEunum(this InstrumentType it)
		{
			return it switch
			{
				InstrumentType.Jenga => PelbeTor.PelbeTorInfo.ImagingInstrument.Polaris,
				InstrumentType.Vectra => PelbeTor.PelbeTorInfo.ImagingInstrument.Vectra3,
				InstrumentType.Lego => PelbeTor.PelbeTorInfo.ImagingInstrument.Lego,
				InstrumentType.CodexZeissAxioObserver => PelbeTor.PelbeTorInfo.ImagingInstrument.AxioObserver,
				InstrumentType.CodexLeicaDmi => PelbeTor.PelbeTorInfo.ImagingInstrument.Dmi8,
				InstrumentType.CodexKeyence700 =>	PelbeTor.PelbeTorInfo.ImagingInstrument.Keyence700,
				InstrumentType.CodexKeyence800 =>	PelbeTor.PelbeTorInfo.ImagingInstrument.Keyence800,

				// There was a bug in the PelbeTor where it always just threw an exception if the value had no pre-defined mapping.
				// If I follow that pattern now then I run the risk of breaking something by introducing exceptions from converting Unknownns that never threw them before.
				// Hence for backwards compatibility I'll leave that part out for now and just return the 'Unknown' instrument.
				_ => PelbeTor.PelbeTorInfo.ImagingInstrument.Unknown,
			};

		}

		/// <summary>
		/// Unknown is listed explicitly and also reached through the default, so unmapped lamp
		/// types read from a file never throw.
		/// </summary>
		public static FluorescenceLampType ToMangoEnum(this PelbeTor.PelbeTorInfo.LampType lt) 
		{
			return lt switch
			{
				PelbeTor.PelbeTorInfo.LampType.Colibri7 => FluorescenceLampType.ColibriLed,
				PelbeTor.PelbeTorInfo.LampType.PriorLumen200 => FluorescenceLampType.PriorLumen200,
				PelbeTor.PelbeTorInfo.LampType.PriorLumen220 => FluorescenceLampType.PriorLumen220,
				PelbeTor.PelbeTorInfo.LampType.PriorMimicLed => FluorescenceLampType.PriorMimicLed,
				PelbeTor.PelbeTorInfo.LampType.SolaLed => FluorescenceLampType.SolaLed,
				PelbeTor.PelbeTorInfo.LampType.XCiteMultiBandLed => FluorescenceLampType.MultiBandLed,
				PelbeTor.PelbeTorInfo.LampType.Unknown => FluorescenceLampType.Unknown,
				_ => FluorescenceLampType.Unknown,
			};
		}

		/// <summary>
		/// Each case mirrors ToMangoEnum so lamp types survive a write and read cycle; an unmapped
		/// value is stored as Unknown.
		/// </summary>
		public static PelbeTor.PelbeTorInfo.LampType ToTiffEnum(this FluorescenceLampType lt) 
		{
			return lt switch
			{
				FluorescenceLampType.ColibriLed => PelbeTor.PelbeTorInfo.LampType.Colibri7,
				FluorescenceLampType.MultiBandLed => PelbeTor.PelbeTorInfo.LampType.XCiteMultiBandLed,
				FluorescenceLampType.PriorLumen200 => PelbeTor.PelbeTorInfo.LampType.PriorLumen200,
				FluorescenceLampType.PriorLumen220 => PelbeTor.PelbeTorInfo.LampType.PriorLumen220,
				FluorescenceLampType.PriorMimicLed => PelbeTor.PelbeTorInfo.LampType.PriorMimicLed,
				FluorescenceLampType.SolaLed => PelbeTor.PelbeTorInfo.LampType.SolaLed,
				FluorescenceLampType.Unknown => PelbeTor.PelbeTorInfo.LampType.Unknown,
				_ => PelbeTor.PelbeTorInfo.LampType.Unknown
			};
		}

		public static SensorType ToMangoEnum(this PelbeTor.PelbeTorInfo.SensorType st)
		{
			return st switch
			{
				PelbeTor.PelbeTorInfo.SensorType.HamamatsuC11440 => SensorType.HamamatsuC11440,
				PelbeTor.PelbeTorInfo.SensorType.IMX421 => SensorType.IMX421,
				PelbeTor.PelbeTorInfo.SensorType.SonyICX285AL => SensorType.SonyICX285AL,
				PelbeTor.PelbeTorInfo.SensorType.IMX265 => SensorType.IMX265,
				PelbeTor.PelbeTorInfo.SensorType.Unknown => SensorType.Unknown,
				_ => SensorType.Unknown,
			};
		}

		/// <summary>
		/// Unlike the other direction there is no explicit Unknown case; it falls through to the
		/// default, which gives the same result.
		/// </summary>
		public static PelbeTor.PelbeTorInfo.SensorType ToTiffEnum(this SensorType st)
		{
			return st switch
			{
				SensorType.HamamatsuC11440 => PelbeTor.PelbeTorInfo.SensorType.HamamatsuC11440,
				SensorType.IMX421 => PelbeTor.PelbeTorInfo.SensorType.IMX421,
				SensorType.SonyICX285AL => PelbeTor.PelbeTorInfo.SensorType.SonyICX285AL,
				SensorType.IMX265 => PelbeTor.PelbeTorInfo.SensorType.IMX265,
				_ => PelbeTor.PelbeTorInfo.SensorType.Unknown,
			};
		}
	}
}
