using System;
using System.Collections.Generic;
using System.Linq;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Views;
using CompartmentType = Mango.Data.CellCompartment.CompartmentType;
using ShapeInfo = Mango.Views.ShapeInfo;


///<summary>Calculations relating to Regions, used by the rows of the results tables.</summary>
internal static class RegionMetrics {
  /// <summary>
  /// Sentinel returned as a centroid coordinate when there is no region; callers compare against
  /// -1, so changing it changes what marks a missing position.
  /// </summary>
  public static int MinusOneInt() {
    return -1;
  }

  public static int ZeroInt() {
    return 0;
  }

  public static int UnsetIndex() {
    return -1;
  }

  ///<summary>Value given when a measurement cannot be made.</summary>
  public static double MissingDouble() {
    return -1d;
  }

  public static string NotAvailableText() {
    // Shown in place of a statistic when no measurements exist for the region or component.
    return StringResources.GetString(311625222);
  }

  public static string UnknownClassName() {
    return StringResources.GetString(311625459);
  }

  public static string MixedClassName() {
    return StringResources.GetString(311625441);
  }

  /// <summary>
  /// Uses the same resource as MixedClassName, so both return identical text; changing one resource
  /// id changes only that label.
  /// </summary>
  public static string NoneLabel() {
    return StringResources.GetString(311625441);
  }

  ///<summary>Name of the class of the object a Region is in. If no class is found, UnknownClassName will be given.</summary>
  public static string GetClassName(Region region, SharedRowData rowData) {
    // Defaults to UnknownClassName for a null region, a missing classify result, or a region
    // outside every class object.
    string className = UnknownClassName();
    if (region != null) {
      ClassifyResult classifyResult = rowData.SnapshotVan.GetClassifyResult();
      if (classifyResult != null) {
        byte classIndex = ClassObjectHelpers.ObjectClass(classifyResult, region);
        // A class index of byte.MaxValue marks a region with no class, so it is never passed to
        // GetClassInfoFor.
        className = classIndex == byte.MaxValue ? UnknownClassName() : classifyResult.GetClassInfoFor(classIndex).Name;
      }
    }
    return className;
  }

  public static double GetCentroidX(Region region, SharedRowData rowData) {
    if (region != null) {
      return GetPosition(region, rowData).X;
    }
    // A null region gives -1 rather than throwing, which keeps rows with no region displayable.
    return MinusOneInt();
  }

  public static double GetCentroidY(Region region, SharedRowData rowData) {
    if (region != null) {
      return GetPosition(region, rowData).Y;
    }
    return MinusOneInt();
  }

  ///<summary>ProcessRegion number a Region is in. If no ProcessRegion is found, ZeroInt will be given.</summary>
  public static int GetProcessRegionIndex(Region region, SharedRowData rowData) {
    ProcessRegionCollection processRegions = rowData.SnapshotVan.ProcessRegionsAsROI;
    // Ids are shown one-based so that 0 can mean "not inside any process region"; e.g. IdNumber 2
    // is shown as 3.
    return GetOneBasedId(RegionHelpers.RegionContaining<ProcessRegion>(processRegions, region));
  }

  ///<summary>Distance from the Region to the edge of the ProcessRegion it is in.</summary>
  public static double GetDistanceToProcessEdge(Region region, SharedRowData rowData) {
    if (region == null) {
      return MissingDouble();
    }
    // Distance is taken from the bounding-box center clamped to the image, not from the pixel
    // centroid.
    return rowData.DistanceToEdgeOfProcessRegion(GetCenter(region, rowData));
  }

  ///<summary>Class object number a Region is in. If no class object is found, ZeroInt will be given.</summary>
  public static int GetClassObjectRegionIndex(Region region, SharedRowData rowData) {
    ClassObjectRegionCollection classObjects = rowData.ClassObjects;
    return GetOneBasedId(RegionHelpers.RegionContaining<ClassObjectRegion>(classObjects, region));
  }

  private static int GetOneBasedId(RegionWrapper wrapper) {
    if (wrapper == null) {
      return ZeroInt();
    }
    return wrapper.IdNumber + 1;
  }

  ///<summary>Distance from the Region to the edge of the Class Region it is in.</summary>
  public static double GetDistanceToClassEdge(Region region, SharedRowData rowData) {
    if (region == null) {
      return MissingDouble();
    }
    return rowData.DistanceToEdgeOfClassRegion(GetCenter(region, rowData));
  }

  ///<summary>Area of the Region in the units of the coordinate calculator.</summary>
  public static double GetCalibratedArea(Region region, SharedRowData rowData) {
    if (region == null) {
      return MissingDouble();
    }
    return rowData.CoordinateCalculator.Area(region.Area);
  }

  ///<summary>The normalized Area of the Region, using the class the Region is in.</summary>
  public static double GetNormalizedArea(Region region, SharedRowData rowData) {
    if (region == null) {
      return MissingDouble();
    }
    string className = GetClassName(region, rowData);
    return GetNormalizedAreaForClass(region, rowData, className);
  }

  ///<summary>The normalized Area of the Region, using the normalization of the given class.</summary>
  public static double GetNormalizedAreaForClass(Region region, SharedRowData rowData, string className) {
    if (region == null) {
      return MissingDouble();
    }
    // A class with no normalization entry yields MissingDouble rather than a KeyNotFoundException.
    if (!rowData.AreaNormalizationByClass.Keys.Contains(className)) {
      return MissingDouble();
    }
    float normalization = rowData.AreaNormalizationByClass[className];
    // Example: a calibrated area of 200 with normalization 0.5 gives 100.
    return GetCalibratedArea(region, rowData) * normalization;
  }

  ///<summary>The normalized total Area of the Regions. If no class is given, the class of the Regions is used, or MixedClassName if they differ.</summary>
  public static double GetNormalizedAreaForRegions(Region[] regions, SharedRowData rowData, string className) {
    // An empty group reports zero area rather than MissingDouble, and First() below is never
    // reached on an empty sequence.
    if (regions.Length == 0) {
      return 0d;
    }
    if (string.IsNullOrEmpty(className)) {
      IEnumerable<string> classNames = regions.Select(r => GetClassName(r, rowData)).Distinct();
      // With several distinct classes the lookup uses MixedClassName, so the normalization table
      // needs an entry under that name for mixed groups.
      className = classNames.Count() > 1 ? MixedClassName() : classNames.First();
    }
    if (!rowData.AreaNormalizationByClass.Keys.Contains(className)) {
      return MissingDouble();
    }
    float normalization = rowData.AreaNormalizationByClass[className];
    // Pixel areas are summed before calibration, so the total is calibrated once.
    return rowData.CoordinateCalculator.Area(regions.Sum(r => r.Area)) * normalization;
  }

  ///<summary>Compactness of the Region, or 0 if it has no mask.</summary>
  public static double GetCompactness(Region region) {
    if (region == null || region.BitMask == null) {
      return 0f;
    }
    return ShapeInfo.Compactness(region.BitMask);
  }

  ///<summary>Minor and major axis of the region.</summary>
  public static double[] GetAxisLengths(Region region, SharedRowData rowData) {
    var axes = new double[2];
    if (region != null && region.BitMask != null) {
      // Without a mask both axes stay 0 and still pass through the distance conversion.
      ShapeInfo.MinorMajorAxes(ref axes, region.BitMask);
    }
    ICalculateCoordinates calc = rowData.CoordinateCalculator;
    return new double[] {calc.Distance(axes[0]), calc.Distance(axes[1])};
  }

  ///<summary>Gets the measurements for the entire Region.</summary>
  ///<param name="component">Name of the component for which we are getting measurements.</param>
  ///<remarks>Returns null if this does not exist.</remarks>
  public static double[] GetComponentStatistics(Region region, string component, SharedRowData rowData) {
    // Component names are matched in lower case, so the table keys must be stored lower-cased.
    if (region == null || region.BitMask == null || ArrayUtil.Height(region.BitMask) == 0 || ArrayUtil.Width(region.BitMask) == 0
      || !rowData.ComponentTable.ContainsKey(component.ToLowerInvariant())) {
      return null;
    }

    double[] measurements = null;
    float[,] imageData = rowData.ComponentTable[component.ToLowerInvariant()];
    // Measurement layout as used here: [0] mean, [1] std dev, [2] max, [3] min, [4] sum, [5] pixel
    // count. The bounding-rect location places the mask within the component image.
    Inspect.StatisticsForRegion(ref measurements, imageData, region.BitMask, region.BoundingRect.Location);
    return measurements;
  }

  ///<summary>Gets the combined measurements for a group of Regions.</summary>
  public static double[] GetAggregateStatistics(IEnumerable<Region> regions, string component, SharedRowData rowData) {
    double[] measurements = null;
    double sum = 0d;
    double count = 0d;
    double meanSum = 0d;
    double meanSquareSum = 0d;
    int regionCount = 0;

    foreach (Region region in regions) {
      double[] regionMeasurements = GetComponentStatistics(region, component, rowData);
      if (regionMeasurements == null) {
        continue;
      }
      regionCount++;
      if (measurements == null) {
        // The first region's array is reused as the result and then overwritten, so its min and
        // max seed the running extremes.
        measurements = regionMeasurements;
        sum = measurements[4];
        count = measurements[5];
        meanSum = measurements[0];
        meanSquareSum = meanSum * meanSum;
      }
      else {
        measurements[3] = Math.Min(measurements[3], regionMeasurements[3]);
        measurements[2] = Math.Max(measurements[2], regionMeasurements[2]);
        sum += regionMeasurements[4];
        count += regionMeasurements[5];
        meanSum += regionMeasurements[0];
        meanSquareSum += regionMeasurements[0] * regionMeasurements[0];
      }
    }

    // With nothing measurable, every statistic is NaN except sum and count, which are 0.
    if (measurements == null || count == 0d) {
      measurements = new double[6];
      ArrayUtil.AssignAll(measurements, double.NaN);
      measurements[5] = measurements[4] = 0d;
    }
    else {
      measurements[4] = sum;
      measurements[5] = count;
      // The mean is pixel-weighted: total sum over total pixels, not the mean of the region means.
      measurements[0] = sum / count;
      // The spread is the sample standard deviation of the per-region means, not of pixels.
      // Example: means 2 and 4 give (2*20-36)/(2*1)=2, so sqrt(2)≈1.41. With one region the
      // denominator is 0 and the result is NaN.
      double numerator = regionCount * meanSquareSum - meanSum * meanSum;
      double denominator = (double)regionCount * (regionCount - 1);
      measurements[1] = Math.Pow(numerator / denominator, 0.5);
    }
    return measurements;
  }

  ///<summary>Gets the combined measurements over the compartments of a group of cells.</summary>
  public static double[] GetCompartmentStatistics(List<RegionWrapper[]> cells, string component, SharedRowData rowData) {
    double min = double.PositiveInfinity;
    double max = double.NegativeInfinity;
    double sum = 0d;
    long totalPixels = 0;
    int cellCount = 0;
    double meanSum = 0d;
    double meanSquareSum = 0d;

    foreach (RegionWrapper[] cell in cells) {
      double cellSum = 0d;
      double cellPixels = 0d;
      foreach (CompartmentType compartment in Enum.GetValues(typeof(CompartmentType))) {
        // Each cell array is indexed by the CompartmentType value, so it must be at least as long
        // as the largest enum value plus one.
        RegionWrapper wrapper = cell[(int)compartment];
        if (wrapper == null || wrapper.Region == null) {
          continue;
        }
        double[] measurements = GetComponentStatistics(wrapper.Region, component, rowData);
        if (measurements == null) {
          continue;
        }
        min = Math.Min(min, measurements[3]);
        max = Math.Max(max, measurements[2]);
        cellSum += measurements[4];
        cellPixels += measurements[5];
      }

      // Cells with no measured pixels are left out of both the totals and the spread, so they do
      // not add zero means.
      if (cellPixels != 0d) {
        cellCount++;
        sum += cellSum;
        totalPixels += (long)cellPixels;
        double cellMean = cellSum / cellPixels;
        meanSum += cellMean;
        meanSquareSum += cellMean * cellMean;
      }
    }

    var result = new double[6];
    if (totalPixels == 0) {
      ArrayUtil.AssignAll(result, double.NaN);
      result[4] = result[5] = 0d;
    }
    else {
      result[3] = min;
      result[2] = max;
      result[4] = sum;
      result[5] = totalPixels;
      result[0] = sum / totalPixels;
      double numerator = cellCount * meanSquareSum - meanSum * meanSum;
      double denominator = (double)cellCount * (cellCount - 1);
      // As in GetAggregateStatistics, this is the sample standard deviation of the per-cell means,
      // and it is NaN when only one cell counts.
      result[1] = Math.Pow(numerator / denominator, 0.5);
    }
    return result;
  }

  private static PointD GetPosition(Region region, SharedRowData rowData) {
    return rowData.CoordinateCalculator.Position(GetCenter(region, rowData));
  }

  ///<summary>Position of the Region with respect to the top left corner of the image.</summary>
  private static System.Drawing.Point GetCenter(Region region, SharedRowData rowData) {
    // The center is clamped into the image extent so that positions and edge distances never refer
    // to a point outside the image.
    System.Drawing.Point center = DrawingUtil.Center(region.BoundingRect);
    return DrawingUtil.FitWithin(center, rowData.ImageExtent);
  }
}
