using System.Linq;
using System.Drawing;
using System.Reflection;

namespace FenteRia
{
  public static class ColorUtils
  {
    public static Color CustomOrange
    {
      get
      {
        return Color.FromArgb(255, 255, 128, 0);
      }
    }

    /// <summary>
    /// Get the name of a color from a color object created using FromArgb.
    /// </summary>
    /// <param name="fromArgbColor"></param>
    /// <returns></returns>
    public static string GetColorName(this Color fromArgbColor)
    {
      var targetArgb = fromArgbColor.ToArgb();

      // Scans the static Color properties; when several named colours share the ARGB value, the
      // first match found wins.
      var result =
        from p in typeof(Color).GetProperties(BindingFlags.Static | BindingFlags.Public)
        where ((Color)p.GetValue(null, null)).ToArgb() == targetArgb
        select (Color)p.GetValue(null, null);

      if (result.Any())
      {
        return result.First().Name;
      }

      // Returns an empty string when no named colour matches.
      return string.Empty;
    }
  }
}
