/*
 * An abstract formatter, built on RegionFormatterBase with shared row data, returns one display
 * string per region column. The columns run from identity and class through cell count, area and
 * density, position, and distances to process and category region edges, to shape measures such as
 * compactness and axes.
 */
using Cyvirel.ImageMath;


/// <summary>
/// A subclass supplies the display text for each column of a region row.
/// </summary>
internal abstract class StatisticNameProvider : RegionFormatterBase
{
	protected StatisticNameProvider(Mango.Views.SharedRowData rowData) : base(rowData) { }

	public abstract string GetRegionIdName();
	public abstract string GetContainingClassName();
	public abstract string GetRegionTypeName();
	public abstract string GetCellCount();
	public abstract string GetTissueArea();
	public abstract string GetDensity();
	public abstract string GetPositionX();
	public abstract string GetPositionY();
	public abstract string GetProcessRegionId();
	public abstract string GetDistanceToProcessRegionEdge();
	public abstract string GetCategoryRegionId();
	public abstract string GetDistanceToCategoryRegionEdge();
	public abstract string GetAreaString();
	public abstract string GetAreaInPercent();
	public abstract string GetCompactness();
	public abstract string GetMajorAxis();
	public abstract string GetMinorAxis();
	public abstract string GetAxisRatio();
	/// <summary>
	/// Unlike the fixed-column getters, this one takes a STAT and an index to choose what it
	/// formats.
	/// </summary>
	public abstract string FormatStatistic(STAT statistic, int index);
}
