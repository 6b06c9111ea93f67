using static Lego.Core.ProtocolHelpers;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Core
{
	/// <summary>
	/// Provides a way to switch between the available data format types and set the appropriate SaturationProtectionType.
	/// </summary>
	public class SaturationProtectionModel
	{
		/// <summary>
		/// Only Standard and Extended are offered; the SelectedDataFormat setter throws for any
		/// other value.
		/// </summary>
		private Dictionary<DataFormatTypes, string> _availableDataFormats = new Dictionary<DataFormatTypes, string>{ { DataFormatTypes.Standard, ProtocolHelpers.StandardDisplayText }, { DataFormatTypes.Extended, ProtocolHelpers.ExtendedRangeDisplayText} };
		private SaturationProtectionType _defaultStandardSatProtType;
		private DataFormatTypes _selectedDataFormat;
		private SaturationProtectionType _satProtection;
		private SaturationProtectionType[] _SaturationProtectionValues;

		public SaturationProtectionModel(SaturationProtectionType saturationProtectionType, SaturationProtectionType defaultStandardSatProtType)
		{
			this._defaultStandardSatProtType = defaultStandardSatProtType;
			this.SaturationProtectTypes = Enum.GetValues(typeof(SaturationProtectionType)).Cast<SaturationProtectionType>().ToArray();
			// Disabled protection implies Extended format, and setting that format sets Disabled
			// again.
			if (saturationProtectionType == SaturationProtectionType.Disabled)
			{
				this.SelectedDataFormat = DataFormatTypes.Extended;
			}
			else
			{
				this.SelectedDataFormat = DataFormatTypes.Standard;
				// Setting Standard applies the default protection type, so the passed-in type must
				// be restored afterwards.
				this.SaturationProtection = saturationProtectionType;	// force it back to the one that's passed in.
			}
		}

		/// <summary>
		/// Returns a key-value relationship of the available data formats and what their
		/// display names are.
		/// </summary>
		public Dictionary<DataFormatTypes, string> AvailableDataFormats => _availableDataFormats;

		/// <summary>
		/// Returns and sets the selected data format (i.e. Standard, etc.)
		/// </summary>
		public DataFormatTypes SelectedDataFormat
		{
			get => _selectedDataFormat;
			set
			{
				// Reassigning the same format returns early, so a protection type set by hand is
				// not reset to the default.
				if (_selectedDataFormat == value)
				{
					return;
				}

				_selectedDataFormat = value;
				switch (_selectedDataFormat)
				{
					case DataFormatTypes.Standard:
						SaturationProtection = _defaultStandardSatProtType;
						break;
					case DataFormatTypes.Extended:
						SaturationProtection = SaturationProtectionType.Disabled;
						break;
					default:
						throw new NotImplementedException($"Invalid selected data format: {_selectedDataFormat}");
				}			
			}
		}

		/// <summary>
		/// Returns and sets the desired saturation protection type.
		/// </summary>
		public SaturationProtectionType SaturationProtection
		{
			get => _satProtection;
			set
			{
				// No check against the selected format; Standard with Disabled can be set directly
				// here.
				_satProtection = value;
			}
		}

		/// <summary>
		/// Returns all supported saturation protection types.
		/// </summary>
		public SaturationProtectionType[] SaturationProtectTypes
		{
			get => _SaturationProtectionValues;
			private set => _SaturationProtectionValues = value;
		}
	}
}
