using System;
using System.Collections.Generic;
using System.Linq;

using Cyvirel.ImageMath;

using Mango.Data;
using Mango.Views;

/// <summary>
/// One table row for a cell whose compartments arrive as an array indexed by
/// CellCompartment.CompartmentType. Computed values are cached in fields, and negative or null
/// means not computed yet.
/// </summary>
internal sealed class RegionStatsRow : StatisticsFormatterBase
{
	private string m_cellIdentificationStr;
	private Region m_convertedRegion;

	private double[] m_convertedRegionArea;
	private RegionWrapper[] m_orderedRegionGroup;

	private int m_xLocation = RegionMetrics.ZeroInt();
	private double m_yLocation = RegionMetrics.MissingDouble();

	private int m_xLocationInMicrons = RegionMetrics.ZeroInt();
	private double m_yLocationInMicrons = RegionMetrics.MissingDouble();

	/// <summary>
	/// Three slots, one per compartment type. The enum values are used directly as indexes, so they
	/// must stay within 0..2.
	/// </summary>
	private double[] m_cellComponentAreaInPixels =
		Enumerable.Repeat(RegionMetrics.MissingDouble(), 3).ToArray();
	private double[] m_cellComponentAreaInMicrons =
		Enumerable.Repeat(RegionMetrics.MissingDouble(), 3).ToArray();

	/// <summary>
	/// Per-compartment axis-length arrays. Null means not yet computed, or the compartment is
	/// absent.
	/// </summary>
	private List<double[]> m_compartmentAreas = new List<double[]>(
		 Enumerable.Repeat<double[]>(null, 3));
	private Dictionary<CellCompartment.CompartmentType, Dictionary<string, double[]>>
		m_cellComponentDataInPixels
			= new Dictionary<CellCompartment.CompartmentType, Dictionary<string, double[]>>();

	private double m_convertedRegionAreaInPixels = RegionMetrics.MissingDouble();
	private double m_convertedRegionAreaInMicrons = RegionMetrics.MissingDouble();

	private Dictionary<string, double[]> m_convertedRegionData
		= new Dictionary<string, double[]>();

	public RegionStatsRow(RegionWrapper[] regionGroup, SharedRowData sharedRowData) : base(sharedRowData)
	{
		OrderedRegionGroup_set(regionGroup);
	}

	private RegionWrapper[] OrderedRegionGroup
	{
		get { return m_orderedRegionGroup; }
	}

	private void OrderedRegionGroup_set(RegionWrapper[] value)
	{
		m_orderedRegionGroup = value;
	}

	private RegionWrapper FirstLevelRegion
	{
		get
		{
			// Index 0 is treated as the first-level region. It is null when the group itself is
			// null.
			return OrderedRegionGroup?[0];
		}
	}

	private Region ConvertedRegionGlobal
	{
		get
		{
			// Compartments may not exist for this region.
			if (m_convertedRegion == null)
			{
				// Compartments are merged in enum order. The first present one is cloned so
				// AddRegion never changes a compartment's own region. If none is present the
				// result stays null and is rebuilt on every access.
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
		if (string.IsNullOrEmpty(m_cellIdentificationStr))
			m_cellIdentificationStr = GetRegionName(FirstLevelRegion);

		return m_cellIdentificationStr;
	}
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
		return FormatDoubleOrEmpty(GetRegionValue(FirstLevelRegion));
	}

	public override string GetPositionY()
	{
		return FormatDoubleOrEmpty(GetRegionAverage(FirstLevelRegion));
	}

	public override string GetProcessRegionId()
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		// A result equal to ZeroInt cannot be cached, so it is recomputed on every call.
		if (m_xLocation == RegionMetrics.ZeroInt())
			m_xLocation = GetRegionCount(FirstLevelRegion);

		return FormatIntOrNa(m_xLocation);
	}

	public override string GetDistanceToProcessRegionEdge()
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		// The cache sentinel is any negative value. A computed negative result is therefore
		// recomputed each time.
		if (m_yLocation < 0)
			m_yLocation = GetRegionRatio(FirstLevelRegion);

		return FormatDoubleOrNa(m_yLocation);
	}

	public override string GetCategoryRegionId()
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		if (m_xLocationInMicrons == RegionMetrics.ZeroInt())
			m_xLocationInMicrons = GetRegionRank(FirstLevelRegion);

		return FormatIntOrNa(m_xLocationInMicrons);
	}

	public override string GetDistanceToCategoryRegionEdge()
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		if (m_yLocationInMicrons < 0)
			m_yLocationInMicrons = GetRegionShare(FirstLevelRegion);

		return FormatDoubleOrNa(m_yLocationInMicrons);
	}
	#endregion base region content


	#region base region one compartment content

	#region areas
	public override string GetCompartmentAreaString(CellCompartment.CompartmentType type)
	{
		string areaStr = string.Empty;
		if (OrderedRegionGroup != null)
			areaStr = FormatNonNegative(GetRegionDensity(OrderedRegionGroup[(int)type]));

		return areaStr;
	}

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
			// Missing compartments give MissingDouble. When that is negative, the lookup is
			// repeated on each call.
			if (m_cellComponentAreaInMicrons[(int)type] < 0)
				m_cellComponentAreaInMicrons[(int)type] = GetCompartmentAreaMicrons(OrderedRegionGroup[(int)type]);

			areaStr = FormatPercent(m_cellComponentAreaInMicrons[(int)type]);
		}
		return areaStr;
	}

	public override string GetCellAreaInPercent()
	{
		string areaStr = string.Empty;
		if (ConvertedRegionGlobal != null)
		{
			if (m_convertedRegionAreaInMicrons < 0)
			{
				// The class name always comes from the first-level region, even though the area is
				// measured on the merged region. This dereferences FirstLevelRegion, so index 0
				// must be non-null whenever any compartment exists.
				string firstLevelDesc = RegionMetrics.GetClassName(FirstLevelRegion.Region, GetRowData());
				m_convertedRegionAreaInMicrons = RegionMetrics.GetNormalizedAreaForClass(ConvertedRegionGlobal, GetRowData(), firstLevelDesc);
			}
			areaStr = FormatPercent(m_convertedRegionAreaInMicrons);
		}
		return areaStr;
	}
	#endregion areas


	public override string GetCompartmentCompactness(CellCompartment.CompartmentType type)
	{
		string stringDifference = string.Empty;
		if (OrderedRegionGroup != null)
		{
			if (m_cellComponentAreaInPixels[(int)type] < 0)
				m_cellComponentAreaInPixels[(int)type] = GetRegionExtent(OrderedRegionGroup[(int)type]);

			stringDifference = FormatRatio(m_cellComponentAreaInPixels[(int)type]);
		}
		return stringDifference;
	}

	public override string GetCellCompactness()
	{
		string differenceString = string.Empty;
		if (ConvertedRegionGlobal != null)
		{
			if (m_convertedRegionAreaInPixels < 0)
			{
				m_convertedRegionAreaInPixels = RegionMetrics.GetCompactness(ConvertedRegionGlobal);
			}
			differenceString = FormatRatio(m_convertedRegionAreaInPixels);
		}
		return differenceString;
	}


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

	public override string GetCompartmentAxisRatio(CellCompartment.CompartmentType type)
	{
		if (OrderedRegionGroup == null)
			return String.Empty;

		double[] compartmentData = GetCellComponentDataInPixels(type);
		if (compartmentData == null)
			return RegionMetrics.NotAvailableText();

		// Ratio of element 1 to element 0. For example, lengths {20, 10} give 0.5. A zero at index
		// 0 yields Infinity or NaN instead of throwing.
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
	public override string GetCompartmentComponentStat(CellCompartment.CompartmentType compartmentType,
		STAT statType, int idNumber)
	{
		double[] stats = GetCellComponentDataInPixels(compartmentType, idNumber);
		return FormatStatistic(stats, statType);
	}

	// HELPER
	private double[] GetCellComponentDataInPixels(CellCompartment.CompartmentType compartmentType, int idNumber)
	{
		if (OrderedRegionGroup == null)
			return null;

		// if key isn't found
		if (!m_cellComponentDataInPixels.Keys.Contains(compartmentType))
			m_cellComponentDataInPixels[compartmentType] = new Dictionary<string, double[]>();

		// idNumber must be a key of IdToComponent, or the indexer throws before any caching
		// happens.
		string component = GetRowData().IdToComponent[idNumber];

		if (!m_cellComponentDataInPixels[compartmentType].Keys.Contains(component))
			m_cellComponentDataInPixels[compartmentType][component] = null;

		// An absent compartment stores and returns null, and the lookup is retried on every call.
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

		if (m_convertedRegionData[component] == null)
		{
			m_convertedRegionData[component] = RegionMetrics.GetComponentStatistics(ConvertedRegionGlobal,
				component, GetRowData());
		}
		return m_convertedRegionData[component];
	}
	#endregion intensities

	private double[] GetCellComponentDataInPixels(CellCompartment.CompartmentType type)
	{
		// Both a null region wrapper and a null Region leave the slot null. The caller then shows
		// NotAvailableText.
		if (m_compartmentAreas[(int)type] == null && OrderedRegionGroup != null)
		{
			if (OrderedRegionGroup[(int)type] != null && OrderedRegionGroup[(int)type].Region != null)
				m_compartmentAreas[(int)type] = RegionMetrics.GetAxisLengths(OrderedRegionGroup[(int)type].Region, GetRowData());
		}

		return m_compartmentAreas[(int)type];
	}

	private double[] GetConvertedRegionData()
	{
		if (m_convertedRegionArea == null && ConvertedRegionGlobal != null)
			m_convertedRegionArea = RegionMetrics.GetAxisLengths(ConvertedRegionGlobal, GetRowData());

		return m_convertedRegionArea;
	}

	private double GetCompartmentAreaMicrons(RegionWrapper compartment)
	{
		if (FirstLevelRegion == null || compartment == null)
			return RegionMetrics.MissingDouble();

		string firstLevelDesc = RegionMetrics.GetClassName(FirstLevelRegion.Region, GetRowData());
		return RegionMetrics.GetNormalizedAreaForClass(compartment.Region, GetRowData(), firstLevelDesc);
	}

	#endregion base region one compartment content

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

	private PhenotypeResult RowRegionGatherResultSet(int resultIndex)
	{
		// An index outside the schema list yields null, which becomes an empty cell rather than an
		// exception.
		if (resultIndex >= GetRowData().PhenotypeSchemaIds.Count || resultIndex < 0)
			return null;

		PhenotypeResultCollection thisPhenotypeResultCollection
			= GetRowData().PhenotypeResultsTable.GetResults(
					GetRowData().PhenotypeSchemaIds[resultIndex]);

		if (thisPhenotypeResultCollection == null || FirstLevelRegion == null)
			return null;

		// Results are matched by the first-level region's IdNumber, so all compartments share one
		// phenotype result.
		return thisPhenotypeResultCollection.GetMatchingResults(
			FirstLevelRegion.IdNumber);
	}
	#endregion non-settings table content
}
