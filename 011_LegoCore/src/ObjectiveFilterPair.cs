/*
 * Pairs an objective with an optional excited filter pair and derives display strings from them: a
 * filter id and filter name that fall back to empty when no filter is attached, and a scan
 * resolution label looked up from the objective's name.
 */
using Mango.Data;

namespace Lego.Core
{
	public class ObjectiveFilterPair
	{
		private Objective objective;
		private ExcitedFilterPair filterPair;

		/// <summary>
		/// Objective-only pairing; every filter-derived property then returns an empty string.
		/// </summary>
		public ObjectiveFilterPair(Objective obj)
		{
			objective = obj;
			filterPair = null;
		}

		public ObjectiveFilterPair(Objective obj, ExcitedFilterPair efp)
		{
			objective = obj;
			filterPair = efp;
		}

		public Objective Objective => objective;

		public ExcitedFilterPair FilterPair => filterPair;

		public string ObjectiveName => objective.Name;

		public string FilterId => filterPair is null ? string.Empty : filterPair.ExcitedFilterIDString;

		public string FilterDisplayName
		{
			get
			{
				if (filterPair is null)
					return string.Empty;
				else if (FilterId == FiltersHelper.CODEX_DAPI_FILTER_ID)
					return "DAPI";
				return filterPair.ExcitedBand;
			}
		}

		public string ScanResolutionName
		{
			get
			{
				switch (ObjectiveName)
				{
					case "10x": return "Low";
					case "20x": return "Medium";
					case "40x": return "High";
					case "0.5x": return "Slide Overview";
					case "2Xv{Photobleach Objective}": return "Slide Overview";
					// Unrecognized objective names pass through unchanged as their own label.
					default: return ObjectiveName;
				}
			}
		}

	}
}
