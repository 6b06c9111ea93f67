/*
 * Fills a summary row for a group of regions that subclasses pick through Regions. It gives the
 * region count, the summed area, the area normalized over the group and aggregate statistics per
 * component. Per-cell columns such as position, shape axes and edge distances return empty
 * strings. The normalized area and each component's statistics are computed once and then cached
 * in this instance, so later changes to Regions do not reach them.
 */
using Cyvirel.ImageMath;
using Mango.Data;
using Mango.Views;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Summary row values for a group of regions.
/// </summary>
internal abstract class RegionStatsLabelBase : StatisticNameProvider
{
    private string className;

    protected abstract IEnumerable<RegionWrapper> Regions { get; }

    /// <summary>
    /// Holds aggregate statistics keyed by component name, filled on first request by
    /// GetStatistics.
    /// </summary>
    private Dictionary<string, double[]> statsCache = new Dictionary<string, double[]>();
    /// <summary>
    /// A negative value marks the normalized area as not yet computed, so GetAreaInPercent computes it
    /// once and then caches it.
    /// </summary>
    private double normalizedArea = RegionMetrics.MissingDouble();

    public RegionStatsLabelBase(string className, SharedRowData rowData) : base(rowData)
    {
        SetClassName(className);
    }

    protected string GetClassName()
    {
        return className;
    }

    private void SetClassName(string name)
    {
        className = name;
    }

    /// <summary>
    /// A summary row: the class column shows the class name, the cell count the region count, the
    /// area the total area and the area in percent the normalized area.
    /// </summary>
    public override string GetRegionIdName()
    {
        return StringResources.GetString(311631473);
    }

    public override string GetRegionTypeName()
    {
        return string.Empty;
    }

    public override string GetContainingClassName()
    {
        return GetClassName();
    }

    public override string GetCellCount()
    {
        // A null Regions leaves the column blank.
        if (Regions == null)
        {
            return string.Empty;
        }
        return FormatIntOrEmpty(Regions.Count());
    }

    public override string GetPositionX()
    {
        return string.Empty;
    }

    public override string GetPositionY()
    {
        return string.Empty;
    }

    public override string GetProcessRegionId()
    {
        return string.Empty;
    }

    public override string GetDistanceToProcessRegionEdge()
    {
        return string.Empty;
    }

    public override string GetCategoryRegionId()
    {
        return string.Empty;
    }

    public override string GetDistanceToCategoryRegionEdge()
    {
        return string.Empty;
    }

    public override string GetAreaString()
    {
        if (Regions == null)
        {
            return string.Empty;
        }
        ICalculateCoordinates calculator = GetRowData().CoordinateCalculator;
        // Region areas are summed first and then converted once by the coordinate calculator.
        return FormatNonNegative(calculator.Area(Regions.Sum(w => w.Region.Area)));
    }

    public override string GetAreaInPercent()
    {
        // An empty group gives a blank instead of a percentage and skips the normalization.
        if (Regions == null || Regions.Count() == 0)
        {
            return string.Empty;
        }
        if (normalizedArea < 0d)
        {
            // This is computed over every region in the group with the shared row data and kept
            // for later calls.
            normalizedArea = RegionMetrics.GetNormalizedAreaForRegions(Regions.Select(w => w.Region).ToArray(), GetRowData(), null);
        }
        return FormatPercent(normalizedArea);
    }

    public override string GetCompactness()
    {
        return string.Empty;
    }

    public override string GetMajorAxis()
    {
        return string.Empty;
    }

    public override string GetMinorAxis()
    {
        return string.Empty;
    }

    public override string GetAxisRatio()
    {
        return string.Empty;
    }

    public override string FormatStatistic(STAT stat, int componentId)
    {
        string result = string.Empty;
        if (Regions != null && Regions.Count() > 0)
        {
            // The component id maps to a name through the row data, and that name keys the
            // statistics cache.
            string component = GetRowData().IdToComponent[componentId];
            double[] stats = GetStatistics(component);
            // A NaN statistic shows as blank. Area is converted through the coordinate calculator,
            // and other statistics are formatted with a format string from resources.
            if (stats != null && !double.IsNaN(stats[(int)stat]))
            {
                if (stat == STAT.Area)
                {
                    result = FormatNonNegative(GetRowData().CoordinateCalculator.Area(stats[(int)stat]));
                }
                else
                {
                    result = stats[(int)stat].ToString(StringResources.GetString(311636171));
                }
            }
        }
        return result;
    }

    private double[] GetStatistics(string component)
    {
        // A null cached entry is not treated as final; it is computed again on the next request.
        if (!statsCache.Keys.Contains(component) || statsCache[component] == null)
        {
            statsCache[component] = RegionMetrics.GetAggregateStatistics(Regions.Select(w => w.Region).ToArray(), component, GetRowData());
        }
        return statsCache[component];
    }
}
