using System;

namespace Mango.Data
{
	public static partial class InstrumentTypeHelpers
	{
		public static string PublicName(this InstrumentType code)
		{
			return code switch
			{
				InstrumentType.Nuance => "Nuance EX",
				InstrumentType.MaestroEx => "Maestro 2 VIS",
				InstrumentType.Maestro1 => "Maestro 1 VIS",
				InstrumentType.Maestro2 => "Maestro 2 VIS+NIR",
				InstrumentType.Oosight => "OOSight",
				InstrumentType.VariSpec => "VariSpec",
				InstrumentType.Unconfigured or InstrumentType.UnconfiguredAlt => "Unconfigured",
				InstrumentType.Mantra => "Mantra",
				InstrumentType.Unknown => "Unknown",
				InstrumentType.Vectra => "Vectra",
				InstrumentType.Jenga => "Jenga",
				InstrumentType.Abrio => "Abrio",
				InstrumentType.Lego => "Jenga Nano",
				InstrumentType.CodexKeyence700 => "CODEX Keyence 700i",
				InstrumentType.CodexKeyence800 => "CODEX Keyence 800i",
				InstrumentType.CodexLeicaDmi => "CODEX Leica DMi",
				InstrumentType.CodexZeissAxioObserver => "CODEX ZEISS Axio Observer",
				_ => throw new ArgumentOutOfRangeException($"Unrecognized enum {code}"),
			};
		}
		
		/// <summary>
		/// A null configuration counts as not CODEX instead of throwing.
		/// </summary>
		public static bool IsCODEX(this InstrumentConfiguration inst)
		{
			if (inst is null)
				return false;

			return inst.InstrumentType.IsCODEX();
		}
		
		public static bool IsCODEX(this InstrumentType type)
		{
			// Only the four CODEX microscope types qualify; a new CODEX type must be added here as
			// well as in PublicName and the metadata conversions.
			if (type is InstrumentType.CodexKeyence700 or InstrumentType.CodexKeyence800 or InstrumentType.CodexLeicaDmi or InstrumentType.CodexZeissAxioObserver)
				return true;
			
			return false;
		}
	}
}
