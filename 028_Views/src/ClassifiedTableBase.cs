/*
 * Builds tables whose summary rows are one per class. It reads the class selection from the table
 * settings and reports that the table needs regeneration when the number of selected classes
 * differs from SelectedClassCount. It also builds a map of coverage per class from the snapshot's
 * classification result. HasClassesToReport checks the van, the settings and the class list that
 * the other helpers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Data;
using Mango.Views;
using Cyvirel.ImageMath;
using Cyvirel.ClassifierData;

abstract class ClassifiedTableBase<TContents> : TableBase<TContents> where TContents : BaseTableContents
{
	protected ClassifiedTableBase(SnapshotVan van) : base(van) { }

	/// <summary>
	/// Number of class rows the table was built with. It is both the summary row count and the
	/// value that NeedsRegeneration compares against.
	/// </summary>
	protected int SelectedClassCount;

	public override int NumSummaryRows
	{
		get { return SelectedClassCount; }
	}

	private ObjectTableViewSettings GetTableViewSettings()
	{
		// Returns null when the settings are of another type.
		return GetTableSettings() as ObjectTableViewSettings;
	}

	protected string[] GetSelectedClasses()
	{
		if (GetTableViewSettings().UseSelectedClasses)
			return GetTableViewSettings().SelectedClasses;

		// When class selection is off, a single entry, the unknown class name, stands for the
		// whole image, so the result has exactly one entry here.
		return new string[] { RegionMetrics.UnknownClassName() };
	}

	public override bool NeedsRegeneration()
	{
		if (GetTableViewSettings().UseSelectedClasses)
			return GetSelectedClasses().Count() != SelectedClassCount;

		return false;
	}

	protected bool HasClassesToReport()
	{
		return (GetSnapshotVan() != null && GetTableSettings() != null && GetSelectedClasses().Count() > 0);
	}

	/// <summary>
	/// Maps each class name to the reciprocal of calculator.Area for its pixel count; an Area of
	/// 400 gives 0.0025, and a class with no pixels maps to 0. With selection on but no van or no
	/// classify result, the map is empty.
	/// </summary>
	protected Dictionary<string, float> ComputeClassCoverage()
	{
		Dictionary<string, float> coverage = new Dictionary<string, float>();
		ICalculateCoordinates calculator = GetSharedRows().CoordinateCalculator;
		if (GetTableViewSettings().UseSelectedClasses)
		{
			if (GetSnapshotVan() != null && GetSnapshotVan().GetClassifyResult() != null)
			{
				// The mixed class entry uses the whole processed pixel count.
				coverage[RegionMetrics.MixedClassName()] = 1.0f / (float)calculator.Area(Utilities.GetProcessPixelCount(GetSnapshotVan()));

				ClassInfoList classInfos = GetSnapshotVan().GetClassifyResult().ClassInfoList;
				byte[,] classMap = GetSnapshotVan().GetClassifyResult().m_classMap;
				for (byte i = 0; i < classInfos.Count; i++)
				{
					byte[,] classPixels = null;
					// The pixel count for class i is the number of entries above zero in the array
					// filled from classMap for value i.
					Select.PixelValue(ref classPixels, classMap, i, true, (byte)0);
					int pixelCount = Inspect.PixelsAboveThresh(classPixels, (byte)0);
					string className = classInfos[i].Name;
					coverage[className] = (pixelCount == 0) ? 0.0f : 1.0f / (float)calculator.Area(pixelCount);
				}
			}
		}
		else
		{
			string className = GetSelectedClasses()[0];
			coverage[className] = 1.0f / (float)calculator.Area(Utilities.GetProcessPixelCount(GetSnapshotVan()));
		}

		return coverage;
	}
}
