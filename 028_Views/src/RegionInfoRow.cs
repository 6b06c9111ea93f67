/*
 * Supplies the text for one statistics row that describes a single region. Each getter formats a
 * value read from the wrapped region through base-class helpers or RegionMetrics. Costly values
 * are fetched on first request and kept in fields. Each field has its own marker for not yet
 * computed: RegionMetrics.ZeroInt() for the two indices, a value below zero for the distances,
 * area and compactness, and null for the axis lengths and component arrays. Several getters return
 * an empty string when no region is set, and cell count, tissue area and density are always empty.
 */
using System.Collections.Generic;

using System.Linq;

using Cyvirel.ImageMath;

using Mango.Data;

using Mango.Views;

internal class RegionInfoRow : StatisticNameProvider
{
	/// <summary>
	/// Cached by GetContainingClassName; a null or empty result is looked up again on the next
	/// call.
	/// </summary>
	private string className;

	private int processRegionIndex;

	private int classRegionIndex;

	private double distanceToProcessEdge = RegionMetrics.MissingDouble();

	private double distanceToClassEdge = RegionMetrics.MissingDouble();

	private double area = RegionMetrics.MissingDouble();

	private double compactness = RegionMetrics.MissingDouble();

	/// <summary>
	/// Filled by GetCachedAxisLengths; index 0 is read as the minor axis and index 1 as the major
	/// axis.
	/// </summary>
	private double[] axisLengths;

	/// <summary>
	/// Per-component statistics keyed by the component name from IdToComponent; each array is
	/// indexed by the STAT value cast to int.
	/// </summary>
	private Dictionary<string, double[]> componentStatistics = new Dictionary<string, double[]>();

	private RegionWrapper region;

	public RegionInfoRow(RegionWrapper region, SharedRowData rowData)
		: base(rowData)
	{
		SetRegion(region);
	}

	protected RegionWrapper GetRegion()
	{
		return region;
	}

	/// <summary>
	/// Only replaces the region; values already cached in this row's fields are kept.
	/// </summary>
	protected void SetRegion(RegionWrapper region)
	{
		this.region = region;
	}

	public override string GetRegionIdName()
	{
		return FormatIdNumber(GetRegion());
	}

	public override string GetContainingClassName()
	{
		if (string.IsNullOrEmpty(className))
		{
			className = GetRegionClassName(GetRegion());
		}
		return className;
	}

	public override string GetRegionTypeName()
	{
		RegionWrapper regionWrapper = GetRegion();
		// Only regions implementing INamedRegionType carry a type name; a null region fails the
		// test and gives an empty string.
		if (regionWrapper is INamedRegionType)
		{
			return ((INamedRegionType)regionWrapper).TypeName;
		}
		return string.Empty;
	}

	public override string GetCellCount()
	{
		return string.Empty;
	}

	public override string GetTissueArea()
	{
		return string.Empty;
	}

	public override string GetDensity()
	{
		return string.Empty;
	}

	public override string GetPositionX()
	{
		return FormatDoubleOrEmpty(GetCentroidX(GetRegion()));
	}

	public override string GetPositionY()
	{
		return FormatDoubleOrEmpty(GetCentroidY(GetRegion()));
	}

	public override string GetProcessRegionId()
	{
		if (GetRegion() == null)
		{
			return string.Empty;
		}
		// A cached value equal to RegionMetrics.ZeroInt() is treated as not yet computed, so a
		// region whose real index equals it is recomputed on every call.
		if (processRegionIndex == RegionMetrics.ZeroInt())
		{
			processRegionIndex = GetProcessRegionIndex(GetRegion());
		}
		return FormatIntOrNa(processRegionIndex);
	}

	public override string GetDistanceToProcessRegionEdge()
	{
		if (GetRegion() == null)
		{
			return string.Empty;
		}
		// Negative means not yet computed, so the distance must stay non-negative once fetched or it is
		// fetched again on each call.
		if (distanceToProcessEdge < 0.0)
		{
			distanceToProcessEdge = GetDistanceToProcessEdge(GetRegion());
		}
		return FormatDoubleOrNa(distanceToProcessEdge);
	}

	public override string GetCategoryRegionId()
	{
		if (GetRegion() == null)
		{
			return string.Empty;
		}
		if (classRegionIndex == RegionMetrics.ZeroInt())
		{
			classRegionIndex = GetClassObjectRegionIndex(GetRegion());
		}
		return FormatIntOrNa(classRegionIndex);
	}

	public override string GetDistanceToCategoryRegionEdge()
	{
		if (GetRegion() == null)
		{
			return string.Empty;
		}
		if (distanceToClassEdge < 0.0)
		{
			distanceToClassEdge = GetDistanceToClassEdge(GetRegion());
		}
		return FormatDoubleOrNa(distanceToClassEdge);
	}

	public override string GetAreaString()
	{
		// Unlike most metrics, the calibrated area is not cached and is fetched on every call.
		return FormatNonNegative(GetCalibratedArea(GetRegion()));
	}

	public override string GetAreaInPercent()
	{
		if (area < 0.0)
		{
			area = GetNormalizedArea(GetRegion());
		}
		return FormatPercent(area);
	}

	public override string GetCompactness()
	{
		if (GetRegion() != null && compactness < 0.0)
		{
			compactness = RegionMetrics.GetCompactness(GetRegion().Region);
		}
		return FormatRatio(compactness);
	}

	public override string GetMajorAxis()
	{
		if (GetCachedAxisLengths() == null)
		{
			return string.Empty;
		}
		return FormatRatio(GetCachedAxisLengths()[1]);
	}

	public override string GetMinorAxis()
	{
		if (GetCachedAxisLengths() == null)
		{
			return string.Empty;
		}
		return FormatRatio(GetCachedAxisLengths()[0]);
	}

	public override string GetAxisRatio()
	{
		string empty = string.Empty;
		if (GetCachedAxisLengths() != null)
		{
			// Major length over minor length, so lengths [2, 6] give 3.
			empty = FormatRatio(GetCachedAxisLengths()[1] / GetCachedAxisLengths()[0]);
		}
		return empty;
	}

	/// <summary>
	/// Axis lengths are fetched once per row and reused by the major axis, minor axis and axis ratio
	/// labels; a null result is fetched again next time.
	/// </summary>
	private double[] GetCachedAxisLengths()
	{
		if (axisLengths == null && GetRegion() != null)
		{
			axisLengths = RegionMetrics.GetAxisLengths(GetRegion().Region, GetRowData());
		}
		return axisLengths;
	}

	public override string FormatStatistic(STAT statistic, int componentId)
	{
		string text = string.Empty;
		if (GetRegion() != null)
		{
			// The numeric component id is turned into the name key used by the statistics cache.
			string key = GetRowData().IdToComponent[componentId];
			double[] array = GetCachedComponentStatistics(key);
			if (array != null)
			{
				// Area is converted through the coordinate calculator before formatting; every
				// other statistic is formatted as stored, which allows NaN.
				text = (statistic == STAT.Area) ? FormatNonNegative(GetRowData().CoordinateCalculator.Area(array[(int)statistic])) : FormatNaNable(array[(int)statistic]);
			}
		}
		return text;
	}

	private double[] GetCachedComponentStatistics(string key)
	{
		// A key that is missing or holds null is fetched again; the caller has already checked
		// that the region is set.
		if (!componentStatistics.Keys.Contains(key) || componentStatistics[key] == null)
		{
			componentStatistics[key] = RegionMetrics.GetComponentStatistics(GetRegion().Region, key, GetRowData());
		}
		return componentStatistics[key];
	}
}
