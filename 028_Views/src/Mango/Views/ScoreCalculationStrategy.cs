/*
 * Builds the per-cell data behind histogram scores: it filters a snapshot's cell compartments to
 * valid nucleus cells, optionally keeps only cells classified into the selected class, and reads
 * one component value per kept cell for the chosen compartment type. RecalculateData is the entry
 * point. It checks the settings, then rebuilds the cell mask when the cell inputs change. It then
 * rebuilds the per-cell value array when the mask, component or compartment changes. Derived
 * classes turn the cached arrays into scores through GetScoreValues and GetGroupedScores, while
 * thresholds come straight from the settings and do not use the cached cell data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mango;
using Mango.Data;
using Cyvirel.ClassifierData;

namespace Mango.Views
{
  /// <summary>
  /// Base for histogram scoring strategies. Cell data is cached and only rebuilt when the class
  /// name, the score-within-class choice, the compartment collection instance or the
  /// component/compartment selection changes.
  /// </summary>
  public abstract class ScoreCalculationStrategy
  {
    /// <summary>
    /// Lazily filled process pixel count; zero means not yet fetched, so a count of zero is fetched
    /// again on every read.
    /// </summary>
    protected int m_processPixels;
    /// <summary>
    /// Count of valid nucleus cells in the cached collection; zero also makes CellDataIsInvalid
    /// report stale data.
    /// </summary>
    protected int m_numCells;
    /// <summary>
    /// Indexed by cell IdNumber: true where the cell is a valid nucleus and, when scoring within a
    /// class, belongs to that class.
    /// </summary>
    protected bool[] m_useCellInScore;
    /// <summary>
    /// Per-cell component values indexed by IdNumber, -1 where a cell is excluded or has no value;
    /// null after a reset.
    /// </summary>
    protected float[] m_regions1;

    private ScoreViewSettings _settings;
    protected ScoreViewSettings Settings { get { return _settings; } }
    private void SetSettings(ScoreViewSettings settings) { _settings = settings; }

    private SharedRowData _sharedData;
    protected SharedRowData SharedData { get { return _sharedData; } }
    private void SetSharedData(SharedRowData data) { _sharedData = data; }
    /// <summary>
    /// Null whenever there is no shared row data, which RecalculateData treats as nothing to score.
    /// </summary>
    protected SnapshotVan SnapshotVan { get { return SharedData == null ? null : SharedData.SnapshotVan; } }

    private string _cachedClassName;
    private bool _cachedScoreWithinClass;
    private string _cachedCellComponent;
    private CellCompartment.CompartmentType _cachedCellCompartment;
    private CellCompartmentCollection _cachedCellCompartmentCollection;
    protected string CachedCellComponent
    {
      get { return _cachedCellComponent; }
      set { _cachedCellComponent = value; }
    }
    protected CellCompartment.CompartmentType CachedCellCompartment
    {
      get { return _cachedCellCompartment; }
      set { _cachedCellCompartment = value; }
    }
    protected CellCompartmentCollection CachedCellCompartmentCollection
    {
      get { return _cachedCellCompartmentCollection; }
      set { _cachedCellCompartmentCollection = value; }
    }

    /// <summary>
    /// The base reports true until both cached arrays have been built at least once.
    /// </summary>
    protected virtual bool NeedsRecalculation
    {
      get
      {
        return m_useCellInScore == null || null == m_regions1;
      }
    }

    public int ProcessPixelCount
    {
      get
      {
        if (m_processPixels == 0)
        {
          m_processPixels = Utilities.GetProcessPixelCount(SnapshotVan);
        }
        return m_processPixels;
      }
    }

    public int ClassPixelCount
    {
      get
      {
        // Not cached, unlike ProcessPixelCount, and it needs non-null Settings.
        return Utilities.GetClassPixelCount(SnapshotVan, Settings.ClassName);
      }
    }

    public int NumberOfCells
    {
      get
      {
        // Reading the count refreshes the caches first, so it is zero whenever the settings are
        // invalid or no snapshot is available.
        RecalculateData();
        return m_numCells;
      }
    }

    public float[] Scores
    {
      get { return GetScoreValues(); }
    }

    public float[] Thresholds
    {
      get
      {
        return GetThresholdsFromSettings(Settings);
      }
    }

    public float[] GroupedScores(int groupSize)
    {
      return GetGroupedScores(Scores, groupSize);
    }

    protected abstract float[] GetScoreValues();
    protected abstract float[] GetGroupedScores(float[] scoreValues, int groupSize);

    protected ScoreCalculationStrategy(ScoreViewSettings settings, SharedRowData data)
    {
      SetSettings(settings);
      SetSharedData(data);
    }
    
    /// <summary>
    /// All of these are required before any cell data is built; a NaN FullScale also fails the !(x
    /// &gt; 0) test.
    /// </summary>
    protected virtual bool SettingsValid()
    {
      if (Settings == null || 
          !ClassSettingsValid() ||
          string.IsNullOrEmpty(Settings.ComponentName) ||
          !Settings.CompartmentType.HasValue ||
          !(Settings.FullScale > 0))
      {
        return false;
      }
      return true;
    }

    protected bool ClassSettingsValid()
    {
      bool badClassName = false;
      // Class checks apply only when scoring within a class; otherwise any class name passes.
      if (Settings.ScoreWithinSelectedClass)
      {
        if (string.IsNullOrEmpty(Settings.ClassName))
        {
          return false;
        }
        else if (SnapshotVan == null ||
                 null == SnapshotVan.GetClassifyResult())
        {
          return false;
        }
        else
        {
          try
          {
            // The index itself is discarded; the lookup only tests whether the name raises
            // ArgumentOutOfRangeException.
            ClassifyResult cr = SnapshotVan.GetClassifyResult();
            int x  = cr.GetClassIndex(Settings.ClassName);
          }
          catch (ArgumentOutOfRangeException)
          {
            badClassName = true;
          }
        }
      }
      if (badClassName)
      {
        return false;
      }
      return true;
    }

    public void RecalculateData()
    {
      // Invalid settings or a missing snapshot clear every cache instead of leaving stale arrays
      // behind.
      if (!SettingsValid() ||
          SnapshotVan == null)
      {
        ResetToEmptyState();
        return;
      }

      // Captured before rebuilding, so the region step still learns that the mask changed after
      // the cache fields are updated.
      bool cellDataWasInvalid = CellDataIsInvalid();
      if (cellDataWasInvalid)
      {
        RecalculateCellData();
      }

      if (CachedRegionsAreInvalid(cellDataWasInvalid))
      {
        UpdateRegionData();
      }
    }

    private bool CellDataIsInvalid()
    {
      // The collection is compared by reference, so a new collection instance forces a rebuild
      // even if its contents are equal.
      return (m_numCells == 0) ||
              _cachedClassName != Settings.ClassName ||
              _cachedScoreWithinClass != Settings.ScoreWithinSelectedClass ||
              SnapshotVan.GetCellCompartments() != CachedCellCompartmentCollection;
    }

    private void RecalculateCellData()
    {
      if (SnapshotVan != null)
      {
        CellCompartmentCollection cellCompartments = SnapshotVan.GetCellCompartments();
        m_numCells = CountValidCells(cellCompartments);
        m_useCellInScore = MarkCellsForDisaplay(
                              SnapshotVan,
                              cellCompartments,
                              Settings.ScoreWithinSelectedClass,
                              Settings.ClassName);
        // Recording the inputs used lets the next call skip the rebuild when none of them change.
        _cachedClassName = Settings.ClassName;
        _cachedScoreWithinClass = Settings.ScoreWithinSelectedClass;
        CachedCellCompartmentCollection = cellCompartments;
      }
    }

    protected virtual bool CachedRegionsAreInvalid(bool cellDataWasInvalid)
    {
      // For example, switching only the compartment type keeps the cell mask and reruns
      // UpdateRegionData alone.
      return (cellDataWasInvalid ||
              CachedCellComponent != Settings.ComponentName ||
              CachedCellCompartment != Settings.CompartmentType.Value);
    }

    protected virtual void UpdateRegionData()
    {
      // Depends on m_useCellInScore having been built for this same collection, so RecalculateData
      // must run the cell step first.
      CellCompartmentCollection cellCompartments = SnapshotVan.GetCellCompartments();
      m_regions1 = GetCellValues(
                              m_useCellInScore,
                              cellCompartments,
                              Settings.ComponentName,
                              Settings.CompartmentType.Value);
      CachedCellComponent = Settings.ComponentName;
      CachedCellCompartment = Settings.CompartmentType.Value;
    }

    /// <summary>
    /// With m_numCells at zero and empty-string markers, the next valid call always rebuilds both
    /// caches.
    /// </summary>
    private void ResetToEmptyState()
    {
      m_numCells = 0;
      m_useCellInScore = new bool[0];
      m_regions1 = null;
      _cachedClassName = string.Empty;
      CachedCellComponent = string.Empty;
    }

    private int CountValidCells(CellCompartmentCollection collectionToCount)
    {
      if (collectionToCount == null)
      {
        return 0;
      }
      return (from cell in collectionToCount 
              where ShouldIncludeCell(cell)
              select cell).Count();
    }

    /// <summary>
    /// Returns a new collection of the valid compartments whose IdNumber the class mask marks, so
    /// other compartments sharing a marked nucleus's id are included too.
    /// </summary>
    public static CellCompartmentCollection GetCellsInClass(
      SnapshotVan snapshotVan,
      CellCompartmentCollection allCompartments,
      bool scoreWithinClass,
      string className)
    {
      CellCompartmentCollection inClassCompartments = new CellCompartmentCollection();
      bool[] includedCells;

      includedCells = MarkCellsForDisaplay(
                              snapshotVan,
                              allCompartments,
                              scoreWithinClass,
                              className);

      foreach (CellCompartment compartment in 
        allCompartments.Where(cc => cc.IsValid))
      {
        if (includedCells[compartment.IdNumber])
        {
          inClassCompartments.AddRegion(compartment);
        }
      }
      return inClassCompartments;
    }

    private static bool[] MarkCellsForDisaplay(SnapshotVan snapshotVan,
                                              CellCompartmentCollection allCompartments,
                                              bool scoreWithinClass,
                                              string className)
    {
      if (allCompartments == null || allCompartments.Count == 0)
      {
        return new bool[0];
      }
      // Sized to the largest valid IdNumber plus one so ids index directly; valid ids 0, 3 and 7
      // give length 8 with unmarked slots false, and no valid compartment gives length 0.
      bool[] cellsToDisplay = new bool[allCompartments.Max(cc => cc.IsValid ? cc.IdNumber : -1) + 1];
      var includedCells = from cell in allCompartments
                          where ShouldIncludeCell(cell)
                          select cell;
      Dictionary<int, byte> cellClasses;
      if (scoreWithinClass)
      {
        // Each cell's stored class byte is compared with this index, and cells missing from the
        // class map stay false.
        int inClassIndex = snapshotVan.GetClassifyResult().GetClassIndex(className);
        cellClasses = snapshotVan.GetCellClasses();
        foreach (CellCompartment cell in includedCells)
        {
          cellsToDisplay[cell.IdNumber] = cellClasses.ContainsKey(cell.IdNumber) &&
              cellClasses[cell.IdNumber] == inClassIndex;
        }
      }
      else
      {
        foreach (CellCompartment cell in includedCells)
        {
          cellsToDisplay[cell.IdNumber] = true;
        }
      }
      return cellsToDisplay;
    }

    private static bool ShouldIncludeCell(CellCompartment cell)
    {
      return cell.Type == CellCompartment.CompartmentType.Nucleus &&
        cell.IsValid;
    }

    protected float[] GetCellValues(
                          bool[] includedCells,
                          IEnumerable<CellCompartment> allCompartments,
                          string componentName,
                          CellCompartment.CompartmentType compartment)
    {
      // Same length as the mask so values line up by IdNumber; -1 stays wherever no value is
      // found.
      float[] regions = new float[includedCells.Length];
      FenteRia.ArrayUtil.AssignAll(regions, -1f);
      var allValues = SnapshotVan.GetCellComponentValues();
      if (null != allValues && !String.IsNullOrEmpty(componentName) &&
        allValues.ContainsKey(componentName) &&
        allValues[componentName].ContainsKey(compartment))
      {
        var compType = allValues[componentName][compartment];
        foreach (CellCompartment cell in allCompartments.Where(a => a.IsValid && includedCells[a.IdNumber]))
        {
          // Only compartments of the requested type supply a value, and only the first element of
          // each stored value array is used.
          if (cell.Type == compartment && compType.ContainsKey(cell.IdNumber))
          {
            regions[cell.IdNumber] = compType[cell.IdNumber][0];
          }
        }
      }
      return regions;
    }

    public static float[] GetThresholdsFromSettings(ScoreViewSettings scoreSettings)
    {
      // Missing thresholds give an empty array for any score type.
      if (scoreSettings.ThresholdsOrBinSizes == null ||
          scoreSettings.ThresholdsOrBinSizes.Length == 0)
      {
        return new float[0];
      }
      switch (scoreSettings.ScoreType)
      {
        case ScoreViewSettings.Histograms.TwoBin:
        case ScoreViewSettings.Histograms.FourBin:
        case ScoreViewSettings.Histograms.DoublePositivity:
          // Clone returns a copy, so callers can change the result without altering the settings.
          return scoreSettings.ThresholdsOrBinSizes.Clone() as float[];
        case ScoreViewSettings.Histograms.TenBin:
          // Ten bins need nine boundaries; the single stored bin size is multiplied out, so 10
          // gives 10, 20, up to 90.
          return MultiplyToMakeThresholdArray(scoreSettings.ThresholdsOrBinSizes[0], 9);
        case ScoreViewSettings.Histograms.FiftyBin:
          return MultiplyToMakeThresholdArray(scoreSettings.ThresholdsOrBinSizes[0], 49);
        default:
          throw new ArgumentOutOfRangeException("Unrecognized Histogram Type", "scoreSettings.ScoreType");
      }
    }

    private static float[] MultiplyToMakeThresholdArray(float multiplyMe, int length)
    {
      float[] thresholds = new float[length];
      for (int i = 0; i < length; ++i)
      {
        // Entry i is the (i+1)th multiple; multiplyMe 2 with length 3 gives 2, 4, 6.
        thresholds[i] = multiplyMe * (i + 1);
      }
      return thresholds;
    }
  }
}
