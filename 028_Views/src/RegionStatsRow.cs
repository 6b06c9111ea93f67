/*
 * Produces the text for one statistics table row that describes a group of regions held in an
 * array indexed by compartment type. Identity, class, position, process and category region
 * lookups and phenotype results come from element 0. Per-compartment columns read the matching
 * element, and whole-cell columns use a union of all present compartments built on first use. Each
 * computed number is cached in a field seeded with a sentinel and filled on the first getter call,
 * so repeated column requests reuse earlier results.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Cyvirel.ImageMath;

using Mango.Data;
using Mango.Views;

internal sealed class RegionStatsRow : StatisticsFormatterBase
{
	/// <summary>
	/// Cached class name; a null or empty value triggers a fresh lookup on each call.
	/// </summary>
	private string m_className;
	private Region m_convertedRegion;

	private double[] m_convertedRegionAxisLengths;
	/// <summary>
	/// Regions indexed by (int)CompartmentType; slots can be null where a compartment is absent,
	/// and a null array makes most getters return empty text.
	/// </summary>
	private RegionWrapper[] m_orderedRegionGroup;

	/// <summary>
	/// Holds RegionMetrics.ZeroInt() until computed, so a result equal to that value is looked up
	/// again on every call.
	/// </summary>
	private int m_processRegionIndex = RegionMetrics.ZeroInt();
	/// <summary>
	/// The getter recomputes this distance whenever the cached value is negative; the class
	/// distance below follows the same rule.
	/// </summary>
	private double m_distanceToProcessEdge = RegionMetrics.MissingDouble();

	private int m_classRegionIndex = RegionMetrics.ZeroInt();
	private double m_distanceToClassEdge = RegionMetrics.MissingDouble();

	/// <summary>
	/// One slot per compartment type indexed by (int)type, so each type passed in must convert to
	/// 0, 1 or 2; as with the normalized-area array, a slot is recomputed while its value is
	/// negative.
	/// </summary>
	private double[] m_compartmentCompactness =
		Enumerable.Repeat(RegionMetrics.MissingDouble(), 3).ToArray();
	private double[] m_compartmentNormalizedArea =
		Enumerable.Repeat(RegionMetrics.MissingDouble(), 3).ToArray();

	/// <summary>
	/// Axis-length arrays per compartment type; a slot stays null when that compartment has no
	/// region, so the lookup is retried on each call and the caller shows not-available text.
	/// </summary>
	private List<double[]> m_compartmentAxisLengths = new List<double[]>(
		 Enumerable.Repeat<double[]>(null, 3));
	/// <summary>
	/// Component statistics keyed first by compartment type, then by the component name from
	/// IdToComponent; inner dictionaries and null entries are created on demand.
	/// </summary>
	private Dictionary<CellCompartment.CompartmentType, Dictionary<string, double[]>>
		m_cellComponentDataInPixels
			= new Dictionary<CellCompartment.CompartmentType, Dictionary<string, double[]>>();

	private double m_convertedRegionCompactness = RegionMetrics.MissingDouble();
	private double m_convertedRegionNormalizedArea = RegionMetrics.MissingDouble();

	private Dictionary<string, double[]> m_convertedRegionData
		= new Dictionary<string, double[]>();

	/// <summary>
	/// Keeps the caller's array reference; its order must follow the compartment type values
	/// because every lookup indexes it by (int)type.
	/// </summary>
	public RegionStatsRow(RegionWrapper[] regionGroup, SharedRowData sharedRowData) : base(sharedRowData)
	{
		SetOrderedRegionGroup(regionGroup);
	}

	private RegionWrapper[] OrderedRegionGroup
	{
		get { return m_orderedRegionGroup; }
	}

	private void SetOrderedRegionGroup(RegionWrapper[] value)
	{
		m_orderedRegionGroup = value;
	}

	/// <summary>
	/// Element 0 of the group, or null when the array itself is null; an empty array throws.
	/// </summary>
	private RegionWrapper FirstLevelRegion
	{
		get
		{
			return OrderedRegionGroup?[0];
		}
	}

	/// <summary>
	/// The first non-null slot is cloned, so AddRegion never alters a compartment's own region, and
	/// later slots are added to that clone. For a group [null, A, B] the result is a copy of A with
	/// B added. When every slot is null nothing is cached, so the loop runs again on the next
	/// access.
	/// </summary>
	private Region ConvertedRegionGlobal
	{
		get
		{
			// Compartments may not exist for this region.
			if (m_convertedRegion == null)
			{
				foreach (CellCompartment.CompartmentType type in Enum.GetValues(typeof(CellCompartment.CompartmentType)))
				{
					if (OrderedRegionGroup == null)
						continue;

					if (OrderedRegionGroup[(int)type] != null)
					{
						// this starts as the first compartment that is present.
						if (m_convertedRegion == null)
							m_convertedRegion = (Region)OrderedRegionGroup[(int)type].Region.Clone();
						else
							m_convertedRegion.AddRegion(OrderedRegionGroup[(int)type].Region);
					}
				}
			}

			return m_convertedRegion;
		}
	}

	#region non-settings table content

	#region base region content
	public override string GetRegionIdName()
	{
		return FormatIdNumber(FirstLevelRegion);
	}

	public override string GetContainingClassName()
	{
		if (string.IsNullOrEmpty(m_className))
			m_className = GetRegionClassName(FirstLevelRegion);

		return m_className;
	}
	/// <summary>
	/// These three columns are left empty for a region row.
	/// </summary>
	public override string GetTissueArea()
	{
		return string.Empty;
	}
	public override string GetDensity()
	{
		return string.Empty;
	}
	public override string GetTotalCells()
	{
		return string.Empty;
	}

	public override string GetPositionX()
	{
		return FormatDoubleOrEmpty(GetCentroidX(FirstLevelRegion));
	}

	public override string GetPositionY()
	{
		return FormatDoubleOrEmpty(GetCentroidY(FirstLevelRegion));
	}

	/// <summary>
	/// Empty for a null group; otherwise the index is looked up from element 0 once and then
	/// reused.
	/// </summary>
	public override string GetProcessRegionId()
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		if (m_processRegionIndex == RegionMetrics.ZeroInt())
			m_processRegionIndex = GetProcessRegionIndex(FirstLevelRegion);

		return FormatIntOrNa(m_processRegionIndex);
	}

	public override string GetDistanceToProcessRegionEdge()
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		if (m_distanceToProcessEdge < 0)
			m_distanceToProcessEdge = GetDistanceToProcessEdge(FirstLevelRegion);

		return FormatDoubleOrNa(m_distanceToProcessEdge);
	}

	public override string GetCategoryRegionId()
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		if (m_classRegionIndex == RegionMetrics.ZeroInt())
			m_classRegionIndex = GetClassObjectRegionIndex(FirstLevelRegion);

		return FormatIntOrNa(m_classRegionIndex);
	}

	public override string GetDistanceToCategoryRegionEdge()
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		if (m_distanceToClassEdge < 0)
			m_distanceToClassEdge = GetDistanceToClassEdge(FirstLevelRegion);

		return FormatDoubleOrNa(m_distanceToClassEdge);
	}
	#endregion base region content


	#region base region one compartment content

	#region areas
	/// <summary>
	/// Not cached: the calibrated area of the selected slot is fetched again on every call.
	/// </summary>
	public override string GetCompartmentAreaString(CellCompartment.CompartmentType type)
	{
		string areaStr = string.Empty;
		if (OrderedRegionGroup != null)
			areaStr = FormatNonNegative(GetCalibratedArea(OrderedRegionGroup[(int)type]));

		return areaStr;
	}

	/// <summary>
	/// Area of the merged region as a whole; empty when no compartment exists.
	/// </summary>
	public override string GetCellArea()
	{
		string areaStr = string.Empty;
		if (ConvertedRegionGlobal != null)
			areaStr = FormatNonNegative(RegionMetrics.GetCalibratedArea(ConvertedRegionGlobal, GetRowData()));

		return areaStr;
	}

	public override string GetCompartmentAreaInPercent(CellCompartment.CompartmentType type)
	{
		string areaStr = string.Empty;
		if (OrderedRegionGroup != null)
		{
			if (m_compartmentNormalizedArea[(int)type] < 0)
				m_compartmentNormalizedArea[(int)type] = GetCompartmentNormalizedArea(OrderedRegionGroup[(int)type]);

			areaStr = FormatPercent(m_compartmentNormalizedArea[(int)type]);
		}
		return areaStr;
	}

	/// <summary>
	/// Normalizes the merged area against the class name of element 0, the same basis that
	/// GetCompartmentNormalizedArea uses for single compartments.
	/// </summary>
	public override string GetCellAreaInPercent()
	{
		string areaStr = string.Empty;
		if (ConvertedRegionGlobal != null)
		{
			if (m_convertedRegionNormalizedArea < 0)
			{
				string firstLevelDesc = RegionMetrics.GetClassName(FirstLevelRegion.Region, GetRowData());
				m_convertedRegionNormalizedArea = RegionMetrics.GetNormalizedAreaForClass(ConvertedRegionGlobal, GetRowData(), firstLevelDesc);
			}
			areaStr = FormatPercent(m_convertedRegionNormalizedArea);
		}
		return areaStr;
	}
	#endregion areas


	public override string GetCompartmentCompactness(CellCompartment.CompartmentType type)
	{
		string compactnessStr = string.Empty;
		if (OrderedRegionGroup != null)
		{
			if (m_compartmentCompactness[(int)type] < 0)
				m_compartmentCompactness[(int)type] = GetRegionCompactness(OrderedRegionGroup[(int)type]);

			compactnessStr = FormatRatio(m_compartmentCompactness[(int)type]);
		}
		return compactnessStr;
	}

	public override string GetCellCompactness()
	{
		string cellCompactnessStr = string.Empty;
		if (ConvertedRegionGlobal != null)
		{
			if (m_convertedRegionCompactness < 0)
			{
				m_convertedRegionCompactness = RegionMetrics.GetCompactness(ConvertedRegionGlobal);
			}
			cellCompactnessStr = FormatRatio(m_convertedRegionCompactness);
		}
		return cellCompactnessStr;
	}


	/// <summary>
	/// Returns not-available text rather than empty text when the group exists but this compartment
	/// has no region or no axis lengths.
	/// </summary>
	public override string GetCompartmentMajorAxis(CellCompartment.CompartmentType type)
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		double[] compartmentData = GetCellComponentDataInPixels(type);
		if (compartmentData == null)
			return RegionMetrics.NotAvailableText();

		// Index 1 of the axis-length array is used here; the minor axis columns use index 0.
		return FormatRatio(compartmentData[1]);
	}

	public override string GetCellMajorAxis()
	{
		if (ConvertedRegionGlobal == null)
			return string.Empty;

		double[] convertedRegionData = GetConvertedRegionData();
		if (convertedRegionData == null)
			return RegionMetrics.NotAvailableText();

		return FormatRatio(convertedRegionData[1]);
	}

	public override string GetCompartmentMinorAxis(CellCompartment.CompartmentType type)
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		double[] compartmentData = GetCellComponentDataInPixels(type);
		if (compartmentData == null)
			return RegionMetrics.NotAvailableText();

		return FormatRatio(compartmentData[0]);
	}

	public override string GetCellMinorAxis()
	{
		if (ConvertedRegionGlobal == null)
			return String.Empty;

		double[] convertedRegionData = GetConvertedRegionData();
		if (convertedRegionData == null)
			return RegionMetrics.NotAvailableText();

		return FormatRatio(convertedRegionData[0]);
	}

	/// <summary>
	/// Major over minor length: lengths of 12 and 4 give 3; a zero minor length gives infinity or
	/// NaN under double division before formatting.
	/// </summary>
	public override string GetCompartmentAxisRatio(CellCompartment.CompartmentType type)
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		double[] compartmentData = GetCellComponentDataInPixels(type);
		if (compartmentData == null)
			return RegionMetrics.NotAvailableText();

		return FormatRatio(compartmentData[1] 
			/ compartmentData[0]);
	}

	public override string GetCellAxisRatio()
	{
		if (ConvertedRegionGlobal == null)
			return String.Empty;

		double[] convertedRegionData = GetConvertedRegionData();
		if (convertedRegionData == null)
			return RegionMetrics.NotAvailableText();

		return FormatRatio(convertedRegionData[1] 
			/ convertedRegionData[0]);
	}


	#region intensities
	/// <summary>
	/// Null statistics from a missing group or compartment are passed to FormatStatistic unchanged.
	/// </summary>
	public override string GetCompartmentComponentStat(CellCompartment.CompartmentType compartmentType,
		STAT statType, int idNumber)
	{
		double[] stats = GetCellComponentDataInPixels(compartmentType, idNumber);
		return FormatStatistic(stats, statType);
	}

	// HELPER
	private double[] GetCellComponentDataInPixels(CellCompartment.CompartmentType compartmentType, int idNumber)
	{
		// A null cache entry is filled only when the compartment slot is present, so an absent
		// compartment keeps returning null and is rechecked on each call.
		if (OrderedRegionGroup == null)
			return null;

		// if key isn't found
		if (!m_cellComponentDataInPixels.Keys.Contains(compartmentType))
			m_cellComponentDataInPixels[compartmentType] = new Dictionary<string, double[]>();

		// idNumber must be valid for IdToComponent; results are cached by component name, so two
		// ids that map to the same name share one entry.
		string component = GetRowData().IdToComponent[idNumber];

		if (!m_cellComponentDataInPixels[compartmentType].Keys.Contains(component))
			m_cellComponentDataInPixels[compartmentType][component] = null;

		if (m_cellComponentDataInPixels[compartmentType][component] == null && OrderedRegionGroup[(int)compartmentType] != null)
		{
			m_cellComponentDataInPixels[compartmentType][component] = 
				RegionMetrics.GetComponentStatistics(OrderedRegionGroup[(int)compartmentType].Region,
				component, GetRowData());
		}

		return m_cellComponentDataInPixels[compartmentType][component];
	}
	public override string GetCellComponentStat(STAT statType, int idNumber)
	{
		double[] stats = GetConvertedRegionData(idNumber);
		return FormatStatistic(stats, statType);
	}

	// HELPERS
	private double[] GetConvertedRegionData(int idNumber)
	{
		if (ConvertedRegionGlobal == null)
			return null;

		string component = GetRowData().IdToComponent[idNumber];

		if (!m_convertedRegionData.Keys.Contains(component))
			m_convertedRegionData[component] = null;

		// Recomputed whenever the cached value is null, including when GetComponentStatistics
		// itself returned null.
		if (m_convertedRegionData[component] == null)
		{
			m_convertedRegionData[component] = RegionMetrics.GetComponentStatistics(ConvertedRegionGlobal,
				component, GetRowData());
		}
		return m_convertedRegionData[component];
	}
	#endregion intensities

	/// <summary>
	/// Overload taking only a type: it returns axis lengths from m_compartmentAxisLengths, not
	/// component statistics, and needs both the wrapper and its Region to be non-null before
	/// computing.
	/// </summary>
	private double[] GetCellComponentDataInPixels(CellCompartment.CompartmentType type)
	{
		if (m_compartmentAxisLengths[(int)type] == null && OrderedRegionGroup != null)
		{
			if (OrderedRegionGroup[(int)type] != null && OrderedRegionGroup[(int)type].Region != null)
				m_compartmentAxisLengths[(int)type] = RegionMetrics.GetAxisLengths(OrderedRegionGroup[(int)type].Region, GetRowData());
		}

		return m_compartmentAxisLengths[(int)type];
	}

	private double[] GetConvertedRegionData()
	{
		if (m_convertedRegionAxisLengths == null && ConvertedRegionGlobal != null)
			m_convertedRegionAxisLengths = RegionMetrics.GetAxisLengths(ConvertedRegionGlobal, GetRowData());

		return m_convertedRegionAxisLengths;
	}

	/// <summary>
	/// Missing inputs give RegionMetrics.MissingDouble(), which the caller stores in its cache
	/// slot.
	/// </summary>
	private double GetCompartmentNormalizedArea(RegionWrapper compartment)
	{
		if (FirstLevelRegion == null || compartment == null)
			return RegionMetrics.MissingDouble();

		string firstLevelDesc = RegionMetrics.GetClassName(FirstLevelRegion.Region, GetRowData());
		return RegionMetrics.GetNormalizedAreaForClass(compartment.Region, GetRowData(), firstLevelDesc);
	}

	#endregion base region one compartment content

	/// <summary>
	/// Empty when the index is out of range, the schema has no result collection, or no result is
	/// found for this row's region.
	/// </summary>
	public override string GetPhenotypeName(int resultIndex)
	{
		PhenotypeResult gunResult = RowRegionGatherResultSet(resultIndex);
		if (gunResult == null)
			return string.Empty;

		return gunResult.Phenotype.Name;
	}

	public override string GetPhenotypeConfidence(int resultIndex)
	{
		PhenotypeResult gunResult = RowRegionGatherResultSet(resultIndex);
		if (gunResult == null)
			return string.Empty;

		return FormatPercent(gunResult.Confidence);
	}

	/// <summary>
	/// Maps resultIndex to a phenotype schema id by its position in PhenotypeSchemaIds, then looks
	/// up the result matching element 0's IdNumber; an index outside 0 to Count-1 gives null.
	/// </summary>
	private PhenotypeResult RowRegionGatherResultSet(int resultIndex)
	{
		if (resultIndex >= GetRowData().PhenotypeSchemaIds.Count || resultIndex < 0)
			return null;

		PhenotypeResultCollection thisPhenotypeResultCollection
			= GetRowData().PhenotypeResultsTable.GetResults(
					GetRowData().PhenotypeSchemaIds[resultIndex]);

		if (thisPhenotypeResultCollection == null || FirstLevelRegion == null)
			return null;

		return thisPhenotypeResultCollection.GetMatchingResults(
			FirstLevelRegion.IdNumber);
	}
	#endregion non-settings table content
}
