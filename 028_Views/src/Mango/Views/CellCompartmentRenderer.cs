/*
 * Draws the valid compartments of the subclass's target type onto a graphics surface, either in
 * one flat color or in per-compartment colors taken from score values. DrawTo filters the
 * compartments, may fill mScoreColors through histogram thresholds or double positivity, and then
 * either blits a cached RGBA array or draws and caches a new one. The GetRegionColor and
 * GetDrawInterior overrides read mScoreColors while it is non-null, and DrawTo resets it to null
 * at the end, so score coloring lasts only for one call.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mango.Data;
using Mango.Serialization;

namespace Mango.Views
{
  /// <summary>
  /// Renders the cell compartments of one type as an overlay, optionally colored by score.
  /// </summary>
  public abstract class CellCompartmentRenderer : RegionRenderer<Mango.Data.CellCompartment>, IOverlayRenderer<FieldVan>, IAlphaVisible, IMangoSerializable
  {
    /// <summary>
    /// Maps compartment IdNumber to fill color, and is non-null only inside a DrawTo call that
    /// computed score colors; that non-null state switches the color and interior overrides into
    /// score mode.
    /// </summary>
    private Dictionary<int, Color> mScoreColors = null;
    
    public abstract Color TargetColor { get; }
    public abstract CellCompartment.CompartmentType TargetCompartment { get; }

    public void DrawTo(Graphics g, Rectangle dest, Rectangle src, FieldVan van, ImageViewTypeSettings settings)
    {
      if (!Visible) return;
      var a = van as SnapshotVan; if (a == null) return;

      CellCompartmentCollection v = a.GetCellCompartments(); if (v == null) return;
      var b = from r in v where (r.Type == TargetCompartment) && r.IsValid select r;
      // Returning here skips all score work and cache access when no valid compartment of the
      // target type exists.
      if (b.Count() == 0) return; // No rendering needed.

      var scoreSettings = settings.ScoreViewSettings;
      if (ShouldCalculateScoreColors(van, settings))
      {
        // The recalculation helpers below write into this fresh map by IdNumber.
        mScoreColors = new Dictionary<int, Color>();
        if (scoreSettings.ScoreType != ScoreViewSettings.Histograms.DoublePositivity)
          RecalculateScoreColors(a, v, scoreSettings);
        else
          RecalculateDoublePositivity(a, v, scoreSettings);
      }
      PreprocessCompartments(b);

      // A cached array that is valid RGBA for dest is blitted as is; otherwise the filtered
      // compartments are drawn and the result is stored for this van.
      byte[] array = CachedRendering(van);
      if (RenderHelper.BitmapArrayIsValidRgba(array, dest))
      {
        BlitRegionToSurface(g, dest, src, array);
      }
      else
      {
        array = DrawTo(g, dest, src, b);
        SaveArrayToCache(van, array);
      }

      mScoreColors = null; // So we can check for the existence of score colors.
    }

    protected virtual void PreprocessCompartments(IEnumerable<CellCompartment> compartments)
    {
    }

    private void RecalculateScoreColors(SnapshotVan van, CellCompartmentCollection cellCompartmentCollection, ScoreViewSettings scoreSettings)
    {
      var thresholds = ScoreCalculationStrategy.GetThresholdsFromSettings(scoreSettings);
      // FiftyBin keeps every fifth threshold starting at index 4 (indices 4, 9, ..., 44), which
      // leaves 9 thresholds and needs at least 45 in the source.
      if (scoreSettings.ScoreType == ScoreViewSettings.Histograms.FiftyBin)
      {
        var temp = new float[9];
        for (int i = 0; i < 9; i++)
          temp[i] = thresholds[5 * i + 4];
        thresholds = temp;
      }
      // Values are looked up by component name, then compartment type; the first element of each
      // id's entry is the score.
      var dictionary = van.GetCellComponentValues()[scoreSettings.ComponentName][scoreSettings.CompartmentType.Value];
      var colors = scoreSettings.GetColors();
      var dataArr = ScoreCalculationStrategy.GetCellsInClass(van, cellCompartmentCollection, scoreSettings.ScoreWithinSelectedClass, scoreSettings.ClassName).Where(IsCorrectCompartment);
      foreach (CellCompartment compartment in dataArr)
      {
        if (dictionary.ContainsKey(compartment.IdNumber) && dictionary[compartment.IdNumber] != null)
        {
          var a = dictionary[compartment.IdNumber][0];
          mScoreColors[compartment.IdNumber] = ColorIfRelevantHistogram(compartment, a, thresholds, colors);
        }
        else
        {
          // A compartment with no value is drawn fully transparent.
          mScoreColors[compartment.IdNumber] = Color.FromArgb(0, 0, 0, 0);
        }
      }
    }    

    /// <summary>
    /// Returns the color of the first threshold the value falls below. For example, with thresholds
    /// {1,2} and colors {A,B,C}, a=1.5 gives B and a=5 gives C; with only {A,B}, a=5 falls through
    /// to the default color.
    /// </summary>
    private Color ColorIfRelevantHistogram(CellCompartment compartment, float a, float[] thresholds, Color[] colors)
    {
      int i = 0;
      for (; (i < thresholds.Length) && (i < colors.Length); i++)
      {
        if (a < thresholds[i]) return colors[i];
      }
      if (i < colors.Length) return colors[i];
      return GetDefaultRegionColor(compartment);
    }

    private void RecalculateDoublePositivity(SnapshotVan van, CellCompartmentCollection cellCompartmentCollection, ScoreViewSettings scoreSettings)
    {
      // The first entry is the score threshold and the second is the positivity threshold.
      var scoreThreshold = scoreSettings.GetThresholdsOrBinSizesForType(scoreSettings.ScoreType)[0];
      var positivityThreshold = scoreSettings.GetThresholdsOrBinSizesForType(scoreSettings.ScoreType)[1];

      var dictionary1 = van.GetCellComponentValues()[scoreSettings.ComponentName][scoreSettings.CompartmentType.Value];
      var dictionary2 = van.GetCellComponentValues()[scoreSettings.ComponentName2][scoreSettings.CompartmentType2];

      // The array is copied so the display remapping below leaves the array from GetColors
      // unchanged.
      var colors = (Color[])scoreSettings.GetColors().Clone();
      // Compartment1 colors by score alone, so indices 0 and 1 share color 0 and indices 2 and 3
      // share color 2; Compartment2 colors by positivity alone, so indices 0 and 2 share color 2
      // and indices 1 and 3 share color 3.
      if (scoreSettings.SharedSettings.DoublePositivityDisplay == SharedViewSettings.EDoublePositivityDisplay.Compartment1)
      {
        colors[1] = colors[0];
        colors[3] = colors[2];
      }
      else if (scoreSettings.SharedSettings.DoublePositivityDisplay == SharedViewSettings.EDoublePositivityDisplay.Compartment2)
      {
        colors[0] = colors[2];
        colors[1] = colors[3];
      }

      var dataArr = ScoreCalculationStrategy.GetCellsInClass(van, cellCompartmentCollection, scoreSettings.ScoreWithinSelectedClass, scoreSettings.ClassName).Where((a) => a.IsValid && (a.Type == TargetCompartment));
      foreach (CellCompartment compartment in dataArr)
      {
        if ((dictionary1.ContainsKey(compartment.IdNumber) && dictionary1[compartment.IdNumber] != null) &&
            (dictionary2.ContainsKey(compartment.IdNumber) && dictionary2[compartment.IdNumber] != null))
        {
          var score = dictionary1[compartment.IdNumber][0];
          var positivity = dictionary2[compartment.IdNumber][0];
          // A score at or above its threshold picks 0 or 1, and a lower score picks 2 or 3; a
          // positivity at or above its threshold adds 1. For example, score 0.8 against 0.5 and
          // positivity 0.2 against 0.3 give index 0.
          int colorIndex;
          if (score < scoreThreshold)
          {
            if (positivity < positivityThreshold) colorIndex = 2;
            else colorIndex = 3;
          }
          else
          {
            if (positivity < positivityThreshold) colorIndex = 0;
            else colorIndex = 1;
          }
          mScoreColors[compartment.IdNumber] = colors[colorIndex];

        }
        else
        {
          mScoreColors[compartment.IdNumber] = Color.FromArgb(0, 0, 0, 0);
        }
      }
    }

    /// <summary>
    /// Score coloring is used only if thresholds are shown, scoring was performed on a snapshot,
    /// the histogram type has default colors and a non-empty threshold list, and the compartment
    /// type and component names are set.
    /// </summary>
    private bool ShouldCalculateScoreColors(FieldVan van, ImageViewTypeSettings settings)
    {
      if (!settings.ShowScoreThresholds) return false;
      var scoreSettings = (settings.ScoreViewSettings); if (scoreSettings == null) return false;
      var snapshot = van as SnapshotVan; if (snapshot == null) return false;
      var scoreInfo = snapshot.GetScoreInfo(); if ((scoreInfo == null) || (!scoreInfo.ScoringPerformed)) return false;

      var histogram = scoreSettings.ScoreType;
      if (!ScoreColors.HasDefaultColorListFor(histogram)) return false;
      if (scoreSettings.GetThresholdsOrBinSizesForType(histogram).Length == 0) return false;

      bool returnValue = scoreSettings.CompartmentType.HasValue && !string.IsNullOrEmpty(scoreSettings.ComponentName);
      if (scoreSettings.ScoreType == ScoreViewSettings.Histograms.DoublePositivity)
        returnValue &= !string.IsNullOrEmpty(scoreSettings.ComponentName2);

      return returnValue;
    }

    protected override bool GetDrawInterior(CellCompartment r)
    {
      // While score colors exist, the interior of every compartment is filled.
      if (mScoreColors != null) return true;
      else return base.GetDrawInterior(r);
    }

    protected override Color GetRegionColor(CellCompartment r)
    {
      if (mScoreColors != null)
      {
        // Compartments absent from the map, such as those outside the scored class, become
        // transparent.
        if (!mScoreColors.ContainsKey(r.IdNumber)) return Color.FromArgb(0,0,0,0);
        return mScoreColors[r.IdNumber];
      }
      else
      {
        return GetDefaultRegionColor(r);
      }
    }

    protected virtual Color GetDefaultRegionColor(CellCompartment r)
    {
      // A selected region gets 1.5 times the alpha, capped at 255; for example, 100 becomes 150
      // and 200 becomes 255.
      byte alpha = Alpha;
      if (r.Region.Selected)
        alpha = (byte)System.Math.Min(255, alpha + (alpha / 2));
      return Color.FromArgb(alpha, TargetColor);
    }

    // Filter for iterating a collection, keeping only valid compartments of the target type.
    private bool IsCorrectCompartment(CellCompartment t)
    {
      if (t.IsValid && (t.Type == TargetCompartment))
        return true;
      return false;
    }
  }
}
