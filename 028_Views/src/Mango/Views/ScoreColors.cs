/*
 * Supplies default semi-transparent bin colors for each histogram score type, built once in the
 * static constructor and keyed by type. The two-bin, four-bin, double-positivity, ten-bin and
 * fifty-bin types are the only keys, and GetDefaultColorListFor indexes the dictionary directly,
 * so callers check HasDefaultColorListFor first. Each call to GetDefaultColorListFor returns a new
 * array, which leaves the stored defaults unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace Mango.Views
{
  public static class ScoreColors
  {
    private static Dictionary<ScoreViewSettings.Histograms, Color[]> _defaultColorDictionary;

    static ScoreColors()
    {
      _defaultColorDictionary = new Dictionary<ScoreViewSettings.Histograms, Color[]>();
      _defaultColorDictionary.Add(ScoreViewSettings.Histograms.TwoBin,
        new Color[] {
          Color.FromArgb(128, Color.Blue), 
          Color.FromArgb(192, Color.Maroon)}
      );
      _defaultColorDictionary.Add(ScoreViewSettings.Histograms.FourBin,
        new Color[] { 
          Color.FromArgb(128, Color.Blue), 
          Color.FromArgb(192, Color.Yellow),
          Color.FromArgb(192, 255, 128, 0), /*orange*/ 
          Color.FromArgb(192, Color.Maroon)}
      );
      _defaultColorDictionary.Add(ScoreViewSettings.Histograms.DoublePositivity,
        new Color[] { 
          Color.FromArgb(192, Color.Red),
          Color.FromArgb(192, Color.Yellow),
          Color.FromArgb(192, Color.Blue),
          Color.FromArgb(192, Color.Lime)}
      );
      _defaultColorDictionary.Add(ScoreViewSettings.Histograms.TenBin,
        new Color[] {
          Color.FromArgb(128, 0, 0, 251),
          Color.FromArgb(192, 249, 245, 87),
          Color.FromArgb(192, 249, 212, 64),
          Color.FromArgb(192, 250, 178, 43),
          Color.FromArgb(192, 251, 144, 21),
          Color.FromArgb(192, 251, 111, 2),
          Color.FromArgb(192, 224, 82, 2),
          Color.FromArgb(192, 197, 55, 1),
          Color.FromArgb(192, 170, 27, 1),
          Color.FromArgb(192, 143, 0, 1)}
      );
      // The fifty-bin entry reuses the ten-bin array instance, so it holds ten colors, not fifty.
      _defaultColorDictionary[ScoreViewSettings.Histograms.FiftyBin] =
        _defaultColorDictionary[ScoreViewSettings.Histograms.TenBin];
    }

    public static bool HasDefaultColorListFor(ScoreViewSettings.Histograms scoreType)
    {
      return _defaultColorDictionary.ContainsKey(scoreType);
    }

    public static Color[] GetDefaultColorListFor(ScoreViewSettings.Histograms scoreType)
    {
      // Copies every stored color into a new array, so callers can edit the result without
      // changing the shared defaults.
      return _defaultColorDictionary[scoreType]
                .Select(c => Color.FromArgb(c.A, c)).ToArray();
    }

  }
}
