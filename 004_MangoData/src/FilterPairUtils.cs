/*
 * Extension helpers that read band information from a FilterPair. They give the excitation band
 * names and their count, one ExcitedFilterPair ID per excitation band, and a label for how many
 * transmission bands the emission filter has.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
	public static class FilterPairUtils
	{
		public static IReadOnlyList<string> ExcitationBands(this FilterPair fp)
		{
			return fp.ExcitationFilter.BandNames;
		}

		public static int ExcitationBandCount(this FilterPair fp)
		{
			return fp.ExcitationFilter.BandNames.Count;
		}

		public static IReadOnlyList<string> ExcitedFilterIDs(this FilterPair fp)
		{
			List<string> stringList = new List<string>();
			// The loop index is the band index, so a filter with three band names yields three
			// IDs, for indices 0, 1 and 2.
			for (int index = 0; index < fp.ExcitationFilter.BandNames.Count; ++index)
				stringList.Add(new ExcitedFilterPair(fp, index).IDString);
			return stringList;
		}

		public static string BandTypeText(this FilterPair epiFilter)
		{
			// Counts of 1 to 4 map to a label; for example, two bands give "Dual-Notch". Zero or
			// more than four bands throw InvalidOperationException.
			switch (epiFilter.EmissionFilter.FixedFilter.TransmissionBands.Length)
			{
				case 1:
					return "Notch";
				case 2:
					return "Dual-Notch";
				case 3:
					return "Tri-Notch";
				case 4:
					return "Quad-Notch";
				default:
					throw new InvalidOperationException(string.Format("Emission filter has unexpected number of bands: {0}", epiFilter.EmissionFilter.Bands.Count));
			}
		}
	}
}
