/*
 * Holds the persisted settings of the score table: the histogram type to score with, the class
 * name, two component names with compartments and full-scale values, thresholds or bin sizes per
 * type, and colors per type. Most setters raise a view-settings-changed notification only when the
 * value actually changes; listeners such as ScoreContents and ScoreTableWidget recalculate or
 * redraw in response. Thresholds and colors are kept in dictionaries keyed by histogram type, so
 * switching ScoreType keeps the values stored for the other types. Serialize writes a version
 * number ahead of all fields, and Deserialize falls through from the newest version to older ones,
 * reading only the fields each version had.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mango.Data;
using static Mango.Data.CellCompartment;
using Mango.Serialization;
namespace Mango.Views
{
  [MangoSerialization(SerializeAs = "ScoreViewSettings")]
  public class ScoreViewSettings : TableViewTypeSettings, IMangoSerializable
  {
    /// <summary>
    /// Written first by Serialize. Raising it needs a new case in Deserialize that reads the added
    /// field and falls through to case 5.
    /// </summary>
    private const int m_latestVersion = 5;
    public enum Histograms
    {
      TwoBin,
      FourBin,
      TenBin,
      FiftyBin,
      DoublePositivity
    };
    private Histograms m_scoreType;
    /// <summary>
    /// Defaults to true, which is also the value kept when data older than version 5 is read.
    /// ScoreContents uses this flag to choose the class pixel count rather than the process pixel
    /// count as the numerator of the tissue area percentage.
    /// </summary>
    private bool m_scoreWithinSelectedClass = true;
    private string m_className = string.Empty;
    private string m_componentName = string.Empty;
    /// <summary>
    /// Nullable, but starts as the enum's default value rather than null.
    /// </summary>
    private CompartmentType? m_cellCompartment = default(CompartmentType);
    private float m_fullScale;
    private string m_componentName2 = string.Empty;
    private CompartmentType m_cellCompartment2;
    private float m_fullScale2;
    /// <summary>
    /// Keyed by score type; the ScoreType setter adds an entry for each type it selects.
    /// </summary>
    private Dictionary<Histograms, float[]> m_scoreThresholdSets = new Dictionary<Histograms, float[]>();
    private Dictionary<Histograms, Color[]> m_colors = new Dictionary<Histograms, Color[]>();
    public ScoreViewSettings()
    {
    }
    public bool ScoreWithinSelectedClass
    {
      get { return m_scoreWithinSelectedClass; }
      set
      {
        if (value != ScoreWithinSelectedClass)
        {
          m_scoreWithinSelectedClass = value;
          SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
        }
      }
    }
    public string ClassName
    {
      get { return m_className; }
      set
      {
        // Equality is decided by NameHelpers.NamesMatch rather than plain string equality, so a
        // value NamesMatch treats as the same raises no event.
        if (NameHelpers.NamesMatch(value, m_className)) return;
        m_className = value;
        SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
      }
    }
    public string ComponentName
    {
      get { return m_componentName; }
      set
      {
        if (NameHelpers.NamesMatch(value, m_componentName)) return;
        m_componentName = value;
        SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
      }
    }
    public string ComponentName2
    {
      get { return m_componentName2; }
      set
      {
        if (NameHelpers.NamesMatch(value, m_componentName2)) return;
        m_componentName2 = value;
        SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
      }
    }
    public CompartmentType? CompartmentType
    {
      get { return m_cellCompartment; }
      set
      {
        // Comparison of nullable values: null against null counts as equal and raises nothing,
        // while null against a set value counts as a change.
        if (value == m_cellCompartment) return;
        m_cellCompartment = value;
        SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
      }
    }
    public CompartmentType CompartmentType2
    {
      get { return m_cellCompartment2; }
      set
      {
        if (value == m_cellCompartment2) return;
        m_cellCompartment2 = value;
        SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
      }
    }
    public float FullScale
    {
      get { return m_fullScale; }
      set
      {
        if (value == m_fullScale) return;
        m_fullScale = value;
        SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
      }
    }
    public float FullScale2
    {
      get { return m_fullScale2; }
      set
      {
        if (value == m_fullScale2) return;
        m_fullScale2 = value;
        SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
      }
    }

    /// <summary>
    /// Reads and writes the array for the current ScoreType only; the other types keep their own
    /// arrays.
    /// </summary>
    public float[] ThresholdsOrBinSizes
    {
      get { return GetThresholdsOrBinSizesForType(m_scoreType); }
      set { SetThresholdsOrBinSizesForType(m_scoreType, value); }
    }
    /// <summary>
    /// Returns 5 only for FiftyBin and 1 for every other type.
    /// </summary>
    public int ScoreGrouping
    {
      get
      {
        if (ScoreType == Histograms.FiftyBin)
        {
          return 5;
        }
        else
        {
          return 1;
        }
      }
    }
    public Histograms ScoreType
    {
      get { return m_scoreType; }
      set
      {
        if (m_scoreType == value)
        {
          return;
        }
        m_scoreType = value;
        // Adds an empty array for a type selected for the first time, so ThresholdsOrBinSizes
        // finds an entry. Existing arrays are left as they are.
        if (!m_scoreThresholdSets.ContainsKey(m_scoreType))
        {
          m_scoreThresholdSets[m_scoreType] = new float[0];
        }
        SendViewSettingsChanged(this, ViewChangeInfo.evci_TableSettingsChangedOmnibus);
      }
    }
    public Dictionary<Histograms, Color[]> Colors
    {
      get { return m_colors; }
    }
    /// <summary>
    /// True only for a SnapshotVan; null or any other van type gives false.
    /// </summary>
    public override bool CompatibleWith(FieldVan data)
    {
      return (data as SnapshotVan) != null;
    }
    public static ScoreViewSettings GetScoreSettings(ViewSettings viewSettings)
    {
      return GetScoreSettings(ViewSettings.GetTableViewSettings(viewSettings));
    }
    /// <summary>
    /// Returns null when the table settings are null, have no score entry, or hold a score entry of
    /// a different class.
    /// </summary>
    public static ScoreViewSettings GetScoreSettings(TableViewSettings tableSettings)
    {
      var type = StatisticsTableType.stt_score;
      if (tableSettings == null || !tableSettings.ContainsType(type))
      {
        return null;
      }
      return tableSettings.GetForType(type) as ScoreViewSettings;
    }
    public ScoreViewSettings DeepCopy()
    {
      return (ScoreViewSettings)Serializer.DeepCopyOf(this);
    }
    /// <summary>
    /// Assigns fields directly, so no change event fires. Threshold arrays are cloned, so later
    /// edits to either object's arrays do not show up in the other.
    /// </summary>
    public void CopyFrom(ScoreViewSettings rhs)
    {
      if (this == rhs)
      {
        return;
      }
      base.CopyFrom(rhs);
      m_cellCompartment = rhs.m_cellCompartment;
      m_className = rhs.m_className;
      m_scoreWithinSelectedClass = rhs.m_scoreWithinSelectedClass;
      m_componentName = rhs.m_componentName;
      m_fullScale = rhs.m_fullScale;
      m_cellCompartment2 = rhs.m_cellCompartment2;
      m_componentName2 = rhs.m_componentName2;
      m_fullScale2 = rhs.m_fullScale2;
      m_scoreType = rhs.m_scoreType;
      m_scoreThresholdSets = new Dictionary<Histograms, float[]>();
      foreach (var key in rhs.m_scoreThresholdSets.Keys)
      {
        m_scoreThresholdSets[key] = rhs.m_scoreThresholdSets[key].Clone() as float[];
      }
    }
    public bool SameAs(ScoreViewSettings rhs)
    {
      if (this == rhs)
      {
        return true;
      }
      if (rhs == null)
      {
        return false;
      }
      // Class and component names are compared here with string.Equals, not with
      // NameHelpers.NamesMatch as in the setters.
      return base.SameAs(rhs) &&
             m_cellCompartment == rhs.m_cellCompartment &&
             m_className.Equals(rhs.m_className) &&
             m_scoreWithinSelectedClass == rhs.m_scoreWithinSelectedClass &&
             m_componentName.Equals(rhs.m_componentName) &&
             m_fullScale == rhs.m_fullScale &&
             m_cellCompartment2 == rhs.m_cellCompartment2 &&
             m_componentName2.Equals(rhs.m_componentName2) &&
             m_fullScale2 == rhs.m_fullScale2 &&
             m_scoreType == rhs.m_scoreType &&
             SameThresholdSets(m_scoreThresholdSets, rhs.m_scoreThresholdSets);
    }
    /// <summary>
    /// True when both dictionaries hold the same number of types and every type in a appears in b
    /// with an element-by-element equal array. With equal counts, this also covers every key of b.
    /// </summary>
    private static bool SameThresholdSets(Dictionary<Histograms, float[]> a, Dictionary<Histograms, float[]> b)
    {
      return a.Count == b.Count &&
             a.All(kv => b.ContainsKey(kv.Key) && kv.Value.SequenceEqual(b[kv.Key]));
    }
    public float[] GetThresholdsOrBinSizesForType(Histograms scoreType)
    {
      return m_scoreThresholdSets.ContainsKey(scoreType) ? m_scoreThresholdSets[scoreType] : new float[0];
    }
    public void SetThresholdsOrBinSizesForType(Histograms scoreType, float[] values)
    {
      // Values outside the enum, such as (Histograms)9, are ignored and raise no event.
      if (Enum.IsDefined(typeof(Histograms), scoreType))
      {
        // An event fires only for a new type or a changed sequence, so setting [0.1, 0.5] twice
        // raises it once. The array is stored as passed, not cloned.
        if (!m_scoreThresholdSets.ContainsKey(scoreType) ||
            !m_scoreThresholdSets[scoreType].SequenceEqual(values))
        {
          m_scoreThresholdSets[scoreType] = values;
          SendViewSettingsChanged(this, ViewChangeInfo.evci_ScoreThresholdChanged);
        }
      }
    }
    public override void SelectAllFields()
    {
      ShowTmaInformation = true;
      ShowSlideInformation = true;
      ShowAnnotationID = true;
    }
    /// <summary>
    /// Uses the stored colors for the current type. A missing or null entry falls back to the
    /// ScoreColors default list, and null is returned when no default exists.
    /// </summary>
    public Color[] GetColors()
    {
      Color[] colors = null;
      if (Colors.ContainsKey(ScoreType))
      {
        colors = Colors[ScoreType];
      }
      if (colors == null)
      {
        if (ScoreColors.HasDefaultColorListFor(ScoreType) == false)
        {
          return null;
        }
        colors = ScoreColors.GetDefaultColorListFor(ScoreType);
      }
      return colors;
    }
    /// <summary>
    /// Unlike the other setters, this one raises its event every time, even when the colors are
    /// identical.
    /// </summary>
    public void SetColors(Color[] colors)
    {
      Colors[ScoreType] = colors;
      SendViewSettingsChanged(this, ViewChangeInfo.evci_ImageColorChanged);
    }
    /// <summary>
    /// Each key here must match the one Deserialize reads: m_cellCompartment2 is written under
    /// "m_cellCompartment", and m_cellCompartment under "m_cellCompartment_int".
    /// </summary>
    public override void Serialize(Serializer ser)
    {
      // The version is written before the base fields, and Deserialize reads it at the same
      // position.
      ser.Serialize(m_latestVersion, "MangoViewsMangoVersion");
      base.Serialize(ser);
      ser.Serialize(m_scoreWithinSelectedClass, "m_scoreWithinSelectedClass_");
      ser.Serialize(m_colors, "m_colors");
      ser.Serialize(m_cellCompartment2, "m_cellCompartment");
      ser.Serialize(m_componentName2, "m_componentName2");
      ser.Serialize(m_fullScale2, "m_fullScale2");
      ser.Serialize(m_scoreType, "m_scoreType");
      ser.Serialize(m_cellCompartment, "m_cellCompartment_int");
      ser.Serialize(m_className, "m_className");
      ser.Serialize(m_componentName, "m_componentName");
      ser.Serialize(m_fullScale, "m_fullScale");
      ser.Serialize(m_scoreThresholdSets, "m_scoreThresholdSets");
    }
    public override void Deserialize(Serializer ser)
    {
	    var version = ser.Deserialize<int>("MangoViewsMangoVersion");
      base.Deserialize(ser);
      // Each case reads the fields its version added, then falls through to the older cases. For
      // example, version 3 data skips the flag and the colors, keeping their field defaults (true
      // and an empty dictionary). It then reads the second compartment, name and scale, followed
      // by the version 2 fields.
      switch (version)
      {
        case 5:
          m_scoreWithinSelectedClass = ser.Deserialize<bool>("m_scoreWithinSelectedClass_");
          goto case 4;
        case 4:
          m_colors = ser.Deserialize<Dictionary<Histograms, Color[]>>("m_colors");
          goto case 3;
        case 3:
          m_cellCompartment2 = ser.Deserialize<CompartmentType>("m_cellCompartment");
          m_componentName2 = ser.Deserialize<string>("m_componentName2");
          m_fullScale2 = ser.Deserialize<float>("m_fullScale2");
          goto case 2;
        case 1:
        case 2:
          m_scoreType = ser.Deserialize<Histograms>("m_scoreType");
          // Version 1 stored a non-nullable compartment, which is read as such and widened into
          // the nullable field. Later versions read the nullable form directly.
          if (version == 1)
          {
            var cellCompartment = ser.Deserialize<CompartmentType>("m_cellCompartment_int");
            m_cellCompartment = cellCompartment;
          }
          else
          {
            m_cellCompartment = ser.Deserialize<CompartmentType?>("m_cellCompartment_int");
          }
          m_className = ser.Deserialize<string>("m_className");
          m_componentName = ser.Deserialize<string>("m_componentName");
          m_fullScale = ser.Deserialize<float>("m_fullScale");
          m_scoreThresholdSets = ser.Deserialize<Dictionary<Histograms, float[]>>("m_scoreThresholdSets");
          break;
        default:
          // Any version outside 1 to 5 throws, including numbers above m_latestVersion.
          throw new ArgumentException("Unknown JTableSettings version found while deserializing", string.Format("Version {0} is unknown.", version));
      }
    }
  };
}
