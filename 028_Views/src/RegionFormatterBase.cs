/*
 * Turns per-region measurements from shared row data into display strings for a region table.
 * Derived classes pass a SharedRowData to the constructor, then call the wrapper getters, which
 * forward a RegionWrapper's inner region to RegionMetrics or return a sentinel for a null wrapper.
 * They feed each result to the matching formatter, which maps that sentinel to empty or
 * not-available text. Density is the only value computed here, and its string is cached after the
 * first call, so an instance computes it at most once.
 */
using FenteRia;
using Mango.Data;
using Mango.Views;
using System;
using System.Collections.Generic;
using System.Linq;

abstract class RegionFormatterBase
{
    /// <summary>
    /// Cache for the density string; null means not yet computed, while an empty string is a
    /// computed result and is kept.
    /// </summary>
    string formattedClassCounts = null;
    /// <summary>
    /// Row context passed to every RegionMetrics call that needs it; set once by the constructor.
    /// </summary>
    SharedRowData sharedData;

    protected RegionFormatterBase(SharedRowData sharedData)
    {
        SetSharedData(sharedData);
    }

    protected SharedRowData GetRowData()
    {
        return sharedData;
    }

    private void SetSharedData(SharedRowData sharedData)
    {
        this.sharedData = sharedData;
    }

    protected bool HasAvailableClasses()
    {
        return GetRowData().AvailableClasses.Length != 0;
    }

    protected string FormatIdNumber(RegionWrapper region)
    {
        if (region != null)
        {
            // IdNumber is shifted by one for display, so an IdNumber of 0 is shown as 1.
            return (region.IdNumber + 1).ToString(Consts.IntegerFormatString);
        }
        return string.Empty;
    }

    protected string GetRegionClassName(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetClassName(region.Region, GetRowData());
        }
        return string.Empty;
    }

    protected double SumClassObjects(IEnumerable<ClassObjectRegion> regions)
    {
        // Adds the calibrated area of each region through GetArea; an empty sequence sums to 0,
        // which later makes FormatDensity return an empty string.
        return regions.Sum(GetArea);
    }

    protected double GetAreaNormalization()
    {
        // Both an empty map and a zero first value return 0, which FormatDensity treats as no
        // factor and formats as an empty string; this also avoids dividing by zero.
        if (GetRowData().AreaNormalizationByClass.Count == 0 ||
            GetRowData().AreaNormalizationByClass.First().Value == 0)
        {
            return 0;
        }

        double unityArea = 1.0;
        // Only the first entry as enumerated is used, and its reciprocal is rounded to an integer:
        // a value of 0.25 gives 4, while 0.3 gives 3.33, returned as 3.
        return (int)Math.Round(unityArea / GetRowData().AreaNormalizationByClass.First().Value);
    }

    protected string FormatDensity(IEnumerable<ClassObjectRegion> regions, int regionsTotalCount)
    {
        //We keep track of the formatted class count, since this only has to be done once.
        if (formattedClassCounts == null)
        {
            // The regions are only enumerated on the first call; later calls return the cached
            // string without summing again.
            double regionsTotalArea = SumClassObjects(regions);
            // Here the normalizing factor is the total calibrated area of the regions.
            formattedClassCounts = FormatDensity(regionsTotalCount, (float)regionsTotalArea);
        }
        return formattedClassCounts;
    }

    protected string FormatDensity(int regionsTotalCount)
    {
        if (formattedClassCounts == null)
        {
            // Uses the rounded area normalization instead of a summed area; shares
            // formattedClassCounts with the overload above, so whichever of the two runs first
            // decides the cached string for both.
            float normalizingFactor = (float)GetAreaNormalization();
            formattedClassCounts = FormatDensity(regionsTotalCount, normalizingFactor);
        }
        return formattedClassCounts;
    }

    string FormatDensity(int regionsTotalCount, float normalizingFactor)
    {
        // A zero or negative count or factor yields an empty string.
        if (regionsTotalCount > 0 && normalizingFactor > 0)
        {
            // Example: 42 regions with a factor of 2 give 42 * 1e6 / 2 = 21,000,000.
            double normalizedRegionCount = regionsTotalCount * 1e6f / normalizingFactor;
            // The figure count is one more than the digits of the count: 42 has two digits, so
            // three significant figures are used.
            int significantFigures = regionsTotalCount.ToString().Length + 1;
            return FormatSignificant(normalizedRegionCount, significantFigures);
        }
        return string.Empty;
    }

    protected string FormatIntOrEmpty(int value)
    {
        int offsetValue = value;
        // The MinusOneInt sentinel means no value, so it becomes an empty string instead of a
        // number.
        if (offsetValue != RegionMetrics.MinusOneInt())
        {
            return value.ToString();
        }
        return string.Empty;
    }

    protected string FormatDoubleOrEmpty(double value)
    {
        double fraction = value;
        // Compares against the same integer sentinel that GetCentroidX and GetCentroidY return for
        // a null region, so those centroids show as empty.
        if (fraction != RegionMetrics.MinusOneInt())
        {
            return value.ToString(Consts.AreaFormatString);
        }
        return string.Empty;
    }

    /// <summary>
    /// Zero counts as missing here, matching the ZeroInt that GetProcessRegionIndex and GetClassObjectRegionIndex
    /// return for a null region, so a real index of 0 also shows as not available.
    /// </summary>
    protected string FormatIntOrNa(int count)
    {
        int countValue = count;
        if (countValue != RegionMetrics.ZeroInt())
        {
            return count.ToString(Consts.IntegerFormatString);
        }
        return RegionMetrics.NotAvailableText();
    }

    protected string FormatDoubleOrNa(double magnitude)
    {
        double magnitudValue = magnitude;
        // MissingDouble is what the distance, area and compactness getters return for a null
        // region.
        if (magnitudValue != RegionMetrics.MissingDouble())
        {
            return magnitude.ToString(Consts.AreaFormatString);
        }
        return RegionMetrics.NotAvailableText();
    }

    protected string FormatNonNegative(double value)
    {
        // Negative values show as not-available text while zero is formatted normally;
        // FormatPercent and FormatRatio apply the same rule with one and three decimal-place
        // formats.
        if (value >= 0)
        {
            return value.ToString(Consts.AreaFormatString);
        }
        return RegionMetrics.NotAvailableText();
    }

    protected string FormatSignificant(double value, int significantFigures)
    {
        return StringUtil.FormatSignificant(value, significantFigures);
    }

    protected string FormatPercent(double value)
    {
        if (value >= 0)
        {
            return value.ToString(Consts.OneDecimalPlaceAreaFormatString);
        }
        return RegionMetrics.NotAvailableText();
    }

    protected string FormatRatio(double value)
    {
        if (value >= 0)
        {
            return value.ToString(Consts.ThreeDecimalPlacesAreaFormatString);
        }
        return RegionMetrics.NotAvailableText();
    }

    protected string FormatNaNable(double value)
    {
        // NaN is tested with double.IsNaN because NaN never compares equal to itself, so a
        // sentinel comparison could not catch it.
        var missingValueSaturation = double.IsNaN(value);
        if (missingValueSaturation)
        {
            return RegionMetrics.NotAvailableText();
        }
        return value.ToString(Consts.DecimalPlaces4ClassCounts);
    }

    protected double GetCentroidX(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetCentroidX(region.Region, GetRowData());
        }
        // The integer sentinel is widened to double; FormatDoubleOrEmpty turns it back into an
        // empty string.
        return RegionMetrics.MinusOneInt();
    }

    protected double GetCentroidY(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetCentroidY(region.Region, GetRowData());
        }
        return RegionMetrics.MinusOneInt();
    }

    protected int GetProcessRegionIndex(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetProcessRegionIndex(region.Region, GetRowData());
        }
        // Zero marks a missing region here, so FormatIntOrNa shows not-available text for it.
        return RegionMetrics.ZeroInt();
    }

    protected double GetDistanceToProcessEdge(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetDistanceToProcessEdge(region.Region, GetRowData());
        }
        return RegionMetrics.MissingDouble();
    }

    protected int GetClassObjectRegionIndex(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetClassObjectRegionIndex(region.Region, GetRowData());
        }
        return RegionMetrics.ZeroInt();
    }

    protected double GetDistanceToClassEdge(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetDistanceToClassEdge(region.Region, GetRowData());
        }
        return RegionMetrics.MissingDouble();
    }

    protected double GetCalibratedArea(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetCalibratedArea(region.Region, GetRowData());
        }
        return RegionMetrics.MissingDouble();
    }

    protected double GetNormalizedArea(RegionWrapper region)
    {
        if (region != null)
        {
            return RegionMetrics.GetNormalizedArea(region.Region, GetRowData());
        }
        return RegionMetrics.MissingDouble();
    }

    protected double GetRegionCompactness(RegionWrapper region)
    {
        if (region != null)
        {
            // Compactness is the only metric here computed from the region alone, without the row
            // data.
            return RegionMetrics.GetCompactness(region.Region);
        }
        return RegionMetrics.MissingDouble();
    }

    /// <summary>
    /// Area of the region in the units of the coordinate calculator.
    /// </summary>
    double GetArea(ClassObjectRegion region)
    {
        return RegionMetrics.GetCalibratedArea(region.Region, GetRowData());
    }
}
