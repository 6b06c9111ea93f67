using System.Collections.Generic;
using System;
using System.Linq;
using Cyvirel.ImageMath;
using Mango.Data;
using Mango.Views;

/// <summary>
/// A row generator for specific phenotype data on a per field basis.
/// </summary>
internal sealed class ClassPhenotypeStats : StatisticsFormatterBase
{
    private IEnumerable<ClassObjectRegion> classObjects;

    private Dictionary<CellCompartment.CompartmentType, Dictionary<string, double[]>> compartmentStatistics =
        new Dictionary<CellCompartment.CompartmentType, Dictionary<string, double[]>>();

    private List<RegionWrapper[]> filteredCells;

    /// <summary>
    /// One slot per compartment type, indexed by the enum's integer value; a negative value marks
    /// an area not yet computed.
    /// </summary>
    private double[] compartmentAreas =
        Enumerable.ToArray(Enumerable.Repeat(RegionMetrics.MissingDouble(), 3));

    private Dictionary<string, double[]> cellStatistics =
        new Dictionary<string, double[]>();

    private string phenotype;

    /// <summary>
    /// Phenotype name and, optionally, the unique channel ID if the disambiguation group is the only disambiguator. The wanted phenotype.
    /// </summary>
    private string wantedPhenotype;

    /// <summary>
    /// The index number of the wanted SchemaID in the results ordering when a disambiguation group is the 
    /// only disambiguator and wantedPhenotype is just the Phenotype name. Or, the unset index if not the only disambiguator.
    /// </summary>
    private int disambiguatorIndex;

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="phenotype"></param>
    /// <param name="DisambiguatorIndex"></param>
    /// <param name="phenotypeDisplayName"></param>
    /// <param name="data"></param>
    public ClassPhenotypeStats(string phenotype, int DisambiguatorIndex,string phenotypeDisplayName, SharedRowData data)
        : base(data)
    {
        SetPhenotype(phenotype);
        SetWantedPhenotype(phenotypeDisplayName);
        SetDisambiguatorIndex(DisambiguatorIndex);
    }

    private string GetPhenotype()
    {
        return phenotype;
    }

    private void SetPhenotype(string value)
    {
        phenotype = value;
    }

    private string GetWantedPhenotype()
    {
        return wantedPhenotype;
    }

    private void SetWantedPhenotype(string value)
    {
        wantedPhenotype = value;
    }

    private int GetDisambiguatorIndex()
    {
        return disambiguatorIndex;
    }

    private void SetDisambiguatorIndex(int value)
    {
        disambiguatorIndex = value;
    }

    private IEnumerable<ClassObjectRegion> GetClassObjects()
    {
        // Only compute if not cached or empty.
        if (classObjects == null || Enumerable.Count(classObjects) == 0)
        {
            // The Where is deferred, so later enumerations read the row data's class objects as
            // they are then.
            classObjects = Enumerable.Where(GetRowData().ClassObjects, a => a.ClassName == GetPhenotype());
        }

        return classObjects;
    }

    private List<RegionWrapper[]> FilteredCells
    {
        get
        {
            // Store intermediate values so only calculate once.
            if (filteredCells == null)
            {
                // The filter runs once and is kept for the life of this object; new cells in the
                // row data are not picked up afterwards.
                filteredCells = GetRowData().Cells.Where(a => MatchesDisambiguationGroup(a) && MatchesPhenotype(a)).ToList();
            }

            return filteredCells;
        }
    }

    private bool MatchesPhenotype(RegionWrapper[] cellRegions)
    {
        // Mixed class info matches every cell.
        if (GetPhenotype() == RegionMetrics.MixedClassName())
            return true;

        // Otherwise we can filter on name.
        return GetRegionClassName(cellRegions[0]) == GetPhenotype();
    }

    private bool MatchesDisambiguationGroup(RegionWrapper[] cellRegions)
    {
        // The unset index means no disambiguation group applies, so every cell passes this filter.
        if (GetDisambiguatorIndex() == RegionMetrics.UnsetIndex())
        {
            // There are no disambiguation groups.
            return true;
        }

        // Should not have null phenotype results.
        if (GetRowData().PhenotypeResultsTable == null) return false;

        // Should have results.
        if (Enumerable.Count(GetRowData().PhenotypeResultsTable.SchemaIds) <= GetDisambiguatorIndex())
            return false;

        // Should contain the wanted schema.
        if (!GetRowData().PhenotypeResultsTable.ContainsSchema(GetRowData().PhenotypeSchemaIds[GetDisambiguatorIndex()]))
            return false;

        Guid wantedGuid = GetRowData().PhenotypeSchemaIds[GetDisambiguatorIndex()];
        PhenotypeResultCollection results = GetRowData().PhenotypeResultsTable.GetResults(wantedGuid);
        int IdNumber = cellRegions[0].IdNumber;
        // A cell with no result for the wanted schema fails; otherwise it passes only when its
        // phenotype name equals the wanted name exactly.
        return results.GetMatchingResults(IdNumber) != null
               && results.GetMatchingResults(IdNumber).Phenotype.Name == GetWantedPhenotype();
    }

    /// <summary>
    /// Name.
    /// </summary>
    /// <returns></returns>
    public override string GetRegionIdName()
    {
        return StringResources.GetString(311631473);
    }

    /// <summary>
    /// The phenotype.
    /// </summary>
    /// <returns></returns>
    public override string GetContainingClassName()
    {
        return (GetPhenotype());
    }

    /// <summary>
    /// The number of filtered cells.
    /// </summary>
    /// <returns></returns>
    public override string GetTotalCells()
    {
        return (FormatIntOrEmpty(FilteredCells.Count));
    }

    /// <summary>
    /// The area of the class objects, or the area normalization.
    /// </summary>
    /// <returns></returns>
    public override string GetTissueArea()
    {
        // Density uses the class objects' area only for a single named class; the mixed class or
        // no classes fall back to the area normalization.
        if (HasAvailableClasses() && GetPhenotype() != RegionMetrics.MixedClassName())
            return (FormatNonNegative(SumClassObjects(GetClassObjects())));
        else
            return (FormatNonNegative(GetAreaNormalization()));
    }

    /// <summary>
    /// The cell density.
    /// </summary>
    /// <returns></returns>
    public override string GetDensity()
    {
        if (HasAvailableClasses() && GetPhenotype() != RegionMetrics.MixedClassName())
            return (FormatDensity(GetClassObjects(), FilteredCells.Count()));
        else
            return (FormatDensity(FilteredCells.Count()));
    }

    /// <summary>
    /// Position X.
    /// </summary>
    /// <returns></returns>
    public override string GetPositionX()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Position Y.
    /// </summary>
    /// <returns></returns>
    public override string GetPositionY()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Process region ID.
    /// </summary>
    /// <returns></returns>
    public override string GetProcessRegionId()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Distance to the process region edge.
    /// </summary>
    /// <returns></returns>
    public override string GetDistanceToProcessRegionEdge()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Category region ID.
    /// </summary>
    /// <returns></returns>
    public override string GetCategoryRegionId()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Distance to the category region edge.
    /// </summary>
    /// <returns></returns>
    public override string GetDistanceToCategoryRegionEdge()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Density summed over the cells for a compartment.
    /// </summary>
    /// <returns></returns>
    public override string GetCompartmentAreaString(CellCompartment.CompartmentType compartmentType)
    {
        return (FormatNonNegative(SumCompartmentDensity(compartmentType)));
    }

    /// <summary>
    /// Density summed over the cells for all compartments.
    /// </summary>
    /// <returns></returns>
    public override string GetCellArea()
    {
        double total = 0;
        // Sums every value of the compartment enum, so any new compartment type is counted in the
        // total.
        foreach (CellCompartment.CompartmentType compartment in Enum.GetValues(typeof(CellCompartment.CompartmentType)))
        {
            total += SumCompartmentDensity(compartment);
        }

        return FormatNonNegative(total);
    }

    private double SumCompartmentDensity(CellCompartment.CompartmentType compartmentType)
    {
        // Cells without a region for this compartment add zero instead of being skipped.
        return FilteredCells.Sum(a => { return a[(int) compartmentType] != null ? GetCalibratedArea(a[(int) compartmentType]) : 0; });
    }

    /// <summary>
    /// Normalized area for a compartment.
    /// </summary>
    /// <param name="compartmentType"></param>
    /// <returns></returns>
    public override string GetCompartmentAreaInPercent(CellCompartment.CompartmentType compartmentType)
    {
        // With no filtered cells the percentage is zero and the area cache is left untouched.
        if (FilteredCells.Count == 0)
        {
            return FormatPercent(0);
        }

        // Else total up.
        return FormatPercent(GetCompartmentArea(compartmentType));
    }

    /// <summary>
    /// Normalized area over all compartments.
    /// </summary>
    /// <returns></returns>
    public override string GetCellAreaInPercent()
    {
        // Only these three compartments are summed here, unlike GetCellArea, which loops over
        // the whole enum.
        double alltheValues = GetCompartmentArea(CellCompartment.CompartmentType.Nucleus) +
                              GetCompartmentArea(CellCompartment.CompartmentType.Membrane)
                              + GetCompartmentArea(CellCompartment.CompartmentType.Cytoplasm);
        return FormatPercent(alltheValues);
    }

    /// <summary>
    /// Returns the normalized area for a compartment type (i.e. membrane). 
    /// </summary>
    /// <param name="compartmentType"></param>
    /// <returns></returns>
    private double GetCompartmentArea(CellCompartment.CompartmentType compartmentType)
    {
        // 1) Calculate area cache.
        if (compartmentAreas[(int)compartmentType] < 0)
        {
            IEnumerable<Region> compartments = GetCompartmentRegions(compartmentType);

            // An empty compartment returns zero without caching, so it is re-queried next time.
            if (compartments.Count() == 0)
            {
                // There are no requested compartments.
                return 0;
            }
            // The class name always comes from the nucleus regions, whatever compartment is asked
            // for; more than one distinct class gives the mixed class.
            IEnumerable<string> classNames = Enumerable.Select(GetCompartmentRegions(CellCompartment.CompartmentType.Nucleus), 
                a => RegionMetrics.GetClassName(a, GetRowData())).Distinct();
            string className = classNames.Count() > 1 
                ? RegionMetrics.MixedClassName()
                : classNames.First();

            compartmentAreas[(int) compartmentType] = RegionMetrics
                .GetNormalizedAreaForRegions(compartments.ToArray(), GetRowData(), className);
        }

        return compartmentAreas[(int) compartmentType];
    }

    /// <summary>
    /// Compartment compactness.
    /// </summary>
    /// <param name="compartmentType"></param>
    /// <returns></returns>
    public override string GetCompartmentCompactness(CellCompartment.CompartmentType compartmentType)
    {
        return (string.Empty);
    }

    /// <summary>
    /// Compartment major axis.
    /// </summary>
    /// <param name="compartmentType"></param>
    /// <returns></returns>
    public override string GetCompartmentMajorAxis(CellCompartment.CompartmentType compartmentType)
    {
        return (string.Empty);
    }

    /// <summary>
    /// Compartment minor axis.
    /// </summary>
    /// <param name="compartmentType"></param>
    /// <returns></returns>
    public override string GetCompartmentMinorAxis(CellCompartment.CompartmentType compartmentType)
    {
        return (string.Empty);
    }

    /// <summary>
    /// Compartment axis ratio.
    /// </summary>
    /// <param name="compartmentType"></param>
    /// <returns></returns>
    public override string GetCompartmentAxisRatio(CellCompartment.CompartmentType compartmentType)
    {
        return (string.Empty);
    }

    /// <summary>
    /// Cell compactness.
    /// </summary>
    /// <returns></returns>
    public override string GetCellCompactness()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Cell major axis.
    /// </summary>
    /// <returns></returns>
    public override string GetCellMajorAxis()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Cell minor axis.
    /// </summary>
    /// <returns></returns>
    public override string GetCellMinorAxis()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Cell axis ratio.
    /// </summary>
    /// <returns></returns>
    public override string GetCellAxisRatio()
    {
        return (string.Empty);
    }

    /// <summary>
    /// Intensity statistic for a compartment and channel.
    /// </summary>
    /// <param name="compartmentType"></param>
    /// <param name="stat"></param>
    /// <param name="componentId"></param>
    /// <returns></returns>
    public override string GetCompartmentComponentStat(CellCompartment.CompartmentType compartmentType, STAT stat,
        int componentId)
    {
        double[] pixelFunctions = null;

        string component = GetRowData().IdToComponent[componentId];

        pixelFunctions = GetCachedCompartmentStatistics(component, compartmentType);

        return (FormatStatistic(pixelFunctions, stat));
    }

    /// <summary>
    /// Intensity helper, returns the overall values for this channel.
    /// </summary>
    /// <param name="component"></param>
    /// <param name="compartmentType"></param>
    /// <returns></returns>
    private double[] GetCachedCompartmentStatistics(string component, CellCompartment.CompartmentType compartmentType)
    {
        // The per-compartment dictionary is created lazily so each compartment and channel pair is
        // computed once.
        if (!Enumerable.Contains(compartmentStatistics.Keys, compartmentType))
        {
            compartmentStatistics[compartmentType] = new Dictionary<string, double[]>();
        }

        // A null cached entry is treated as missing and recomputed.
        if (!Enumerable.Contains(compartmentStatistics[compartmentType].Keys, component) ||
            compartmentStatistics[compartmentType][component] == null)
        {
            IEnumerable<Region> regions = GetCompartmentRegions(compartmentType);
            compartmentStatistics[compartmentType][component] =
                RegionMetrics
                    .GetAggregateStatistics(regions, component, GetRowData());
        }

        return compartmentStatistics[compartmentType][component];
    }

    /// <summary>
    /// Intensity statistic for a channel.
    /// </summary>
    /// <param name="stat"></param>
    /// <param name="componentId"></param>
    /// <returns></returns>
    public override string GetCellComponentStat(STAT stat, int componentId)
    {
        double[] pixelFunctions = null;

        string component = GetRowData().IdToComponent[componentId];

        pixelFunctions = GetCachedCellStatistics(component);

        return (FormatStatistic(pixelFunctions, stat));
    }

    /// <summary>
    /// Helper.
    /// </summary>
    /// <param name="component"></param>
    /// <returns></returns>
    private double[] GetCachedCellStatistics(string component)
    {
        // Cell statistics are cached per channel name over the filtered cells, not per
        // compartment.
        if (!cellStatistics.Keys.Contains(component) ||
            cellStatistics[component] == null)
        {
            cellStatistics[component] = RegionMetrics
                .GetCompartmentStatistics(FilteredCells, component, GetRowData());
        }

        return cellStatistics[component];
    }

    /// <summary>
    /// Cell results with desired compartment values.
    /// </summary>
    /// <param name="compartmentType"></param>
    /// <returns></returns>
    private IEnumerable<Region> GetCompartmentRegions(CellCompartment.CompartmentType compartmentType)
    {
        // Cells lacking the requested compartment are dropped, so counts here may be fewer than
        // the filtered cell count.
        IEnumerable<RegionWrapper[]> cells = FilteredCells; // This filters cells on cell type, AND disambiguation group (if such groups exist).

        // Now filter on ones that have good values.
        IEnumerable<Region> preReduced = cells.Select(a => { return a[(int) compartmentType] != null ? a[(int)compartmentType].Region : null;});

        return preReduced.Where(m => m != null);

    }

    /// <summary>
    /// Phenotype name.
    /// </summary>
    /// <param name="resultIndex"></param>
    /// <returns></returns>
    public override string GetPhenotypeName(int resultIndex)
    {
        // Fix for when checkboxes change.
        if (resultIndex != GetDisambiguatorIndex())
        {
            return RegionMetrics.NoneLabel();
        }

        return GetWantedPhenotype();
    }

    /// <summary>
    /// Phenotype confidence.
    /// </summary>
    /// <param name="resultIndex"></param>
    /// <returns></returns>
    public override string GetPhenotypeConfidence(int resultIndex)
    {
        return (string.Empty);
    }
}
