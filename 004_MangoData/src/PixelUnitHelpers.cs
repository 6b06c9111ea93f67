using System;

namespace Mango.Data
{
	/// <summary>
	/// Doesn't get much simpler than this.  Use these functions to work with EPixelUnitType
	/// without requiring any next level of knowledge.
	/// </summary>
	public static class PixelUnitHelpers
	{
		public static bool IsPeakWeight(this EPixelUnitType unit)
		{
			// Flags are tested by mask, so a unit may carry the Peak or Total bit along with its
			// base unit.
			return (unit & EPixelUnitType.pu_Peak) == EPixelUnitType.pu_Peak;
		}

		public static bool IsTotalWeight(this EPixelUnitType unit)
		{
			return (unit & EPixelUnitType.pu_Total) == EPixelUnitType.pu_Total;
		}

		public static bool IsMeanWeight(this EPixelUnitType unit)
		{ //And anything else that isn't Total or Peak
			// Anything without the Peak or Total bit counts as mean, including plain Raw and
			// Microns.
			return !IsPeakWeight(unit) && !IsTotalWeight(unit);
		}

		/// <summary>
		/// This function validates the unit as one of Raw, Mean, or Microns.  
		/// Peak/Total versions of Microns are not valid.
		/// 
		/// Sometimes you need to plot something.  It doesn't make sense to plot peak or total.
		/// </summary>
		public static void ValidateMeanWeight(this EPixelUnitType unit)
		{
			if (!IsMeanWeight(unit))
				throw new System.InvalidOperationException(string.Format("Invalid spatial unit type \"{0}\".  This is expected to be pu_Microns or pu_Raw", MsiProperNames.PublicName(unit)));
		}



		public static EPixelUnitType BaseUnitType(this EPixelUnitType unit)
		{
			// The low five bits hold the base unit; the weight bits above them are removed.
			return (EPixelUnitType)((int)unit & 0x1F);
		}

		public static EPixelUnitType WeightType(this EPixelUnitType unit)
		{
			if (IsTotalWeight(unit))
				return EPixelUnitType.pu_Total;
			if (IsPeakWeight(unit))
				return EPixelUnitType.pu_Peak;

			// Mean weight is reported as pu_Raw, since it has no flag of its own.
			return EPixelUnitType.pu_Raw;
		}
	}
}
