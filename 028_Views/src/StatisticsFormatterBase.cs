/*
 * Declares the text accessors for every column of a region row: ID, position, edge distances,
 * compartment and whole-cell shape, phenotype and component statistics. Subclasses supply the
 * values. The shared FormatStatistic turns a measurement array, such as RegionMetrics produces,
 * into display text.
 */
using Cyvirel.ImageMath;
using CompartmentType = Mango.Data.CellCompartment.CompartmentType;


///<summary>Column values and formatting of statistics for the region rows.</summary>
internal abstract class StatisticsFormatterBase: RegionFormatterBase {
    protected StatisticsFormatterBase(Mango.Views.SharedRowData rowData) : base(rowData) { }

  /// <summary>
  /// Compartment accessors take the compartment, and component accessors also take a STAT and an
  /// index.
  /// </summary>
  public abstract string GetRegionIdName();
  public abstract string GetContainingClassName();
  public abstract string GetTotalCells();
  public abstract string GetTissueArea();
  public abstract string GetDensity();
  public abstract string GetPositionX();
  public abstract string GetPositionY();
  public abstract string GetProcessRegionId();
  public abstract string GetDistanceToProcessRegionEdge();
  public abstract string GetCategoryRegionId();
  public abstract string GetDistanceToCategoryRegionEdge();
  public abstract string GetCompartmentAreaString(CompartmentType compartment);
  public abstract string GetCompartmentAreaInPercent(CompartmentType compartment);
  public abstract string GetCompartmentCompactness(CompartmentType compartment);
  public abstract string GetCompartmentMajorAxis(CompartmentType compartment);
  public abstract string GetCompartmentMinorAxis(CompartmentType compartment);
  public abstract string GetCompartmentAxisRatio(CompartmentType compartment);
  public abstract string GetPhenotypeName(int bin);
  public abstract string GetPhenotypeConfidence(int bin);
  public abstract string GetCompartmentComponentStat(CompartmentType compartment, STAT stat, int index);
  public abstract string GetCellArea();
  public abstract string GetCellAreaInPercent();
  public abstract string GetCellCompactness();
  public abstract string GetCellMajorAxis();
  public abstract string GetCellMinorAxis();
  public abstract string GetCellAxisRatio();
  public abstract string GetCellComponentStat(STAT stat, int index);

  ///<summary>Formats one statistic of a set of measurements; the pixel count is shown as an area.</summary>
  protected string FormatStatistic(double[] measurements, STAT stat) {
    // Null, as GetComponentStatistics returns for a missing region, an empty mask or an unknown
    // component, shows the not-available text.
    if (measurements == null) {
      return RegionMetrics.NotAvailableText();
    }
    // The cast requires each STAT value to equal its statistic's position in the array.
    // RegionMetrics fills position 0 with the mean, 1 with the spread, 2 with the maximum, 3 with
    // the minimum, 4 with the sum and 5 with the pixel count.
    double value = measurements[(int)stat];
    if (stat != STAT.Count) {
      // Aggregates with no measured pixels hold NaN, so values go through FormatNaNable.
      return FormatNaNable(value);
    }
    // The count is a pixel count, so the coordinate calculator's Area converts it to calibrated
    // area before formatting.
    return FormatNonNegative(GetRowData().CoordinateCalculator.Area(value));
  }
}
