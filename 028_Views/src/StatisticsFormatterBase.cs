using Cyvirel.ImageMath;
using CompartmentType = Mango.Data.CellCompartment.CompartmentType;


///<summary>Column titles and formatting of statistics for the region rows.</summary>
internal abstract class StatisticsFormatterBase: RegionFormatterBase {
    protected StatisticsFormatterBase(Mango.Views.SharedRowData rowData) : base(rowData) { }

  public abstract string GetRegionIdName();
  public abstract string GetAreaColumnTitle();
  public abstract string GetMeanColumnTitle();
  public abstract string GetStdDevColumnTitle();
  public abstract string GetMinColumnTitle();
  public abstract string GetMaxColumnTitle();
  public abstract string GetSumColumnTitle();
  public abstract string GetCountColumnTitle();
  public abstract string GetDensityColumnTitle();
  public abstract string GetPercentColumnTitle();
  public abstract string GetDistanceToCategoryRegionEdge();
  public abstract string GetCompartmentHeader(CompartmentType compartment);
  public abstract string GetCompartmentMeanHeader(CompartmentType compartment);
  public abstract string GetCompartmentCompactness(CompartmentType compartment);
  public abstract string GetCompartmentMinHeader(CompartmentType compartment);
  public abstract string GetCompartmentMaxHeader(CompartmentType compartment);
  public abstract string GetCompartmentCountHeader(CompartmentType compartment);
  public abstract string GetBinHeader(int bin);
  public abstract string GetBinValueHeader(int bin);
  public abstract string GetCompartmentStatHeader(CompartmentType compartment, STAT stat, int index);
  public abstract string GetTotalHeader();
  public abstract string GetCountHeader();
  public abstract string GetPercentHeader();
  public abstract string GetAverageHeader();
  public abstract string GetSpreadHeader();
  public abstract string GetCoverageHeader();
  public abstract string GetStatHeader(STAT stat, int index);

  ///<summary>Formats one statistic of a set of measurements; the pixel count is shown as an area.</summary>
  protected string FormatStatistic(double[] measurements, STAT stat) {
    if (measurements == null) {
      return RegionMetrics.NotAvailableText();
    }
    // The STAT value indexes the measurements array directly, so its numbering must match the
    // array layout.
    double value = measurements[(int)stat];
    if (stat != STAT.Count) {
      return FormatNaNable(value);
    }
    // The pixel count is converted to calibrated area, and it is formatted as a non-negative value
    // instead of passing through the NaN-aware formatter.
    return FormatNonNegative(GetRowData().CoordinateCalculator.Area(value));
  }
}
