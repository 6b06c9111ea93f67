using Cyvirel.ImageMath;


/// <summary>
/// A subclass supplies the display text for each region statistic.
/// </summary>
internal abstract class StatisticNameProvider : RegionFormatterBase
{
	protected StatisticNameProvider(Mango.Views.SharedRowData rowData) : base(rowData) { }

	public abstract string MeanLabel();
	public abstract string MedianLabel();
	public abstract string StdDevLabel();
	public abstract string MinLabel();
	public abstract string MaxLabel();
	public abstract string SumLabel();
	public abstract string CountLabel();
	public abstract string AreaLabel();
	public abstract string VarianceLabel();
	public abstract string SkewnessLabel();
	public abstract string KurtosisLabel();
	public abstract string EnergyLabel();
	public abstract string EntropyLabel();
	public abstract string RangeLabel();
	public abstract string PercentileLabel();
	public abstract string CentroidLabel();
	public abstract string PerimeterLabel();
	public abstract string RatioLabel();
	/// <summary>
	/// index selects which instance of the statistic to format.
	/// </summary>
	public abstract string FormatStatistic(STAT statistic, int index);
}
