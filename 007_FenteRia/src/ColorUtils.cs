using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Reflection;

using d=AstBuilder.Crypto.d; // MAINTAINED AUTOMATICALLY BY CRYPTOR, CAN BE DELETED
#nullable enable
namespace FenteRia {
  public static class ColorUtils {

    /// <summary>
    /// Matches by ARGB value, so a colour with no named equal returns an empty string; when several
    /// names share a value, the first property found is used.
    /// </summary>
    public static String GetColorName(this Color fromArgbColor) {

      // Get all the static properties, which would be the Named Colors
      var props = typeof(Color).GetProperties(BindingFlags.Static | BindingFlags.Public);
      
      // Select just the ones with the same argb value, as colors.
      var result = 
        props.Where( prop => ((Color) prop.GetValue(null, null)).ToArgb() == fromArgbColor.ToArgb() )
          .Select( prop => ((Color) prop.GetValue(null, null)) );

      // Return the name of the first one, or blank if none.
      return result.Any() ? result.First().Name : String.Empty;
    }

    public static Color CustomOrange {
      get {
        return Color.FromArgb(255, 255, 128, 0);
      }
    }
  }
}
