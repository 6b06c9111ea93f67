/*
 * Maps pixel-unit and imaging-mode enum values to display strings through extension methods, each
 * built on one switch. A value that no case lists raises ArgumentOutOfRangeException instead of
 * returning a fallback label.
 */
using System;

namespace Mango.Data
{
	public static class MsiProperNames
	{
		/// <summary>
		/// Several unit types share one label. Raw and dark-mean-subtracted both read "Signal
		/// Intensity", and the peak and total variants pair up the same way. Any value not listed
		/// falls out of the switch to the throw.
		/// </summary>
		public static string PublicName(this EPixelUnitType value)
		{
			switch (value)
			{
				case EPixelUnitType.pu_Raw:
				case EPixelUnitType.pu_DarkMeanSubtract:
					return "Signal Intensity";
				case EPixelUnitType.pu_OpticalDensity:
					return "Optical Density";
				case EPixelUnitType.pu_NormalizedCounts:
					return "Fraction Of Count Rate";
				case EPixelUnitType.pu_Photons:
					return "Signal Intensity in Photons";
				case EPixelUnitType.pu_ScaledPhotons:
					return "Estimated Absolute Counts in Photons";
				case EPixelUnitType.pu_Radiance:
					return "Estimated Absolute Counts in Radiance";
				case EPixelUnitType.pu_Peak:
				case EPixelUnitType.pu_DarkMeanSubtractPeak:
					return "Background Subtracted Peak Signal Intensity";
				case EPixelUnitType.pu_DarkMeanSubtractTotal:
				case EPixelUnitType.pu_Total:
					return "Background Subtracted Total Signal Intensity";
				case EPixelUnitType.pu_OpticalDensityPeak:
					return "Peak Optical Density";
				case EPixelUnitType.pu_NormalizedCountsPeak:
					return "Peak Fraction of Count Rate";
				case EPixelUnitType.pu_NormalizedCountsTotal:
					return "Total Fraction of Count Rate";
			}
			throw new ArgumentOutOfRangeException(nameof(value), "pu_UNKNOWN");
		}

		/// <summary>
		/// Gives the short unit label rather than the descriptive name. Every counting unit,
		/// whether peak, total or normalized, collapses to "count", and both optical-density kinds
		/// become "OD". The photon and radiance units reuse their full public names.
		/// </summary>
		public static string UnitsNickName(this EPixelUnitType value)
		{
			switch (value)
			{
				case EPixelUnitType.pu_Raw:
				case EPixelUnitType.pu_NormalizedCounts:
				case EPixelUnitType.pu_DarkMeanSubtract:
				case EPixelUnitType.pu_DarkMeanSubtractTotal:
				case EPixelUnitType.pu_Total:
				case EPixelUnitType.pu_Peak:
				case EPixelUnitType.pu_NormalizedCountsPeak:
				case EPixelUnitType.pu_NormalizedCountsTotal:
				case EPixelUnitType.pu_DarkMeanSubtractPeak:
					return "count";
				case EPixelUnitType.pu_OpticalDensity:
				case EPixelUnitType.pu_OpticalDensityPeak:
					return "OD";
				case EPixelUnitType.pu_Photons:
					return "Signal Intensity in Photons";
				case EPixelUnitType.pu_ScaledPhotons:
					return "Estimated Absolute Counts in Photons";
				case EPixelUnitType.pu_Radiance:
					return "Estimated Absolute Counts in Radiance";
			}
			throw new ArgumentOutOfRangeException(nameof(value), "pu_UNKNOWN");
		}

		/// <summary>
		/// Unlike the unit mappings, im_Unknown is a listed case and returns a label. Only values
		/// outside the three listed modes throw, and the message carries the numeric value.
		/// </summary>
		public static string PublicName(this EImagingMode value)
		{
			switch (value)
			{
				case EImagingMode.im_Unknown:
					return "Unknown";
				case EImagingMode.im_Fluorescence:
					return "Fluorescence";
				case EImagingMode.im_Brightfield:
					return "Brightfield";
				default:
					throw new ArgumentOutOfRangeException($"MsiProperNames.PublicName: Unexpected ImageMode {(int)value}.");
			}
		}
	}
}
