/*
 * Supplies class-level statistics labels whose region set is the process regions from the shared
 * row data, with tissue area and density left empty.
 */
using System.Collections.Generic;

using System.Linq;

using Mango.Data;

using Mango.Views;

internal sealed class RegionWrapperSource : RegionStatsLabelBase
{
	public RegionWrapperSource(string className, SharedRowData rowData) : base(className, rowData) { }

	private IEnumerable<RegionWrapper> processRegions;

	protected override IEnumerable<RegionWrapper> Regions
	{
		get
		{
			// A null or empty cached sequence is fetched again on each access, and Count
			// enumerates the whole sequence.
			if (processRegions == null || Enumerable.Count(processRegions) == 0)
			{
				processRegions = GetRowData().ProcessRegions;
			}
			return processRegions;
		}
	}

	public override string GetTissueArea()
	{
		return string.Empty;
	}

	public override string GetDensity()
	{
		return string.Empty;
	}
}
