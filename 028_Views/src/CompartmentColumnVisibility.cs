/*
 * Narrows the column visibility that the region base class decides. When the base finds a
 * visibility for a component or shape statistic column, the column stays visible only if its
 * compartment name also passes the selected-compartment check. When the base finds none, its
 * result passes through unchanged.
 */
using System.Linq;
using Cyvirel.ImageMath;
using Mango.Data;
using Mango.Views;

internal sealed class CompartmentColumnVisibility : RegionColumnVisibility
{
	private CellTableViewSettings m_settings;

	public CompartmentColumnVisibility(CellTableViewSettings settings) : base(settings)
	{
		SetSettings(settings);
	}

	private CellTableViewSettings Settings
	{
		get { return m_settings; }
	}

	private void SetSettings(CellTableViewSettings value)
	{
		m_settings = value;
	}

	protected override bool FoundVisibilityForComponentStat(TableContentIdentification tableData, out bool columnVisibility)
	{
		bool foundVisibility = base.FoundVisibilityForComponentStat(tableData, out columnVisibility);
		if (foundVisibility)
			columnVisibility = columnVisibility && GetNonbaseContentVisibilityStatus(tableData.GetCompartmentName());
		return foundVisibility;
	}

	protected override bool FoundVisibilityForShapeStat(TableContentIdentification tableData, out bool columnVisibility)
	{
		bool foundVisibility = base.FoundVisibilityForShapeStat(tableData, out columnVisibility);
		if (foundVisibility)
			columnVisibility = columnVisibility && GetNonbaseContentVisibilityStatus(tableData.GetCompartmentName());
		return foundVisibility;
	}

	/// <summary>
	/// A name equal to the location column constant is shown only when two or more compartments are
	/// selected. Any other name is shown only if SelectedCompartments contains it, so an empty
	/// selection hides them all.
	/// </summary>
	private bool GetNonbaseContentVisibilityStatus(string contentType)
	{
		if (DataConstants.ColumnNames_Location.Equals(contentType))
		{
			return Settings.SelectedCompartments.Count() > 1;
		}

		return Settings.SelectedCompartments.Contains(contentType);
	}
}
