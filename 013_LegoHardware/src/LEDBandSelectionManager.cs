/*
 * Fills the base class's band-to-LED table for two filter sets, mapping each excited filter ID to
 * one LED code.
 */
using Lego.Data;
using Mango.Data;

namespace Lego.Hardware
{
	public class LEDBandSelectionManager : Scanner.Hardware.LEDBandSelectionManager
	{
		#region CONSTRUCTION
		public LEDBandSelectionManager()
		{
			// The indexing assumes the first set yields at least three excited IDs and the second
			// at least two.
			var ifd0 = FilterPairUtils.ExcitedFilterIDs(FilterInfo.DAPI_ATTO550_AF750_FILTER);
			m_bandLEDTable[ifd0[0]] = new[] { "Y" };
			m_bandLEDTable[ifd0[1]] = new[] { "Y" };
			m_bandLEDTable[ifd0[2]] = new[] { "R" };

			var ifd1 = FilterPairUtils.ExcitedFilterIDs(FilterInfo.FITC_CY5_FILTER);
			m_bandLEDTable[ifd1[0]] = new[] { "B" };
			m_bandLEDTable[ifd1[1]] = new[] { "R" };
		}
		#endregion
	}
}
