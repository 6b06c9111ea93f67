using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace FenteRia
{
  /// <summary>
  /// Convert to/from strings
  /// </summary>
  public class SizeDConverter : GeometryBaseConverter
  {
    #region Converter Functions

    /// <summary>
    /// Converts from a string to a sizeD or vice versa
    /// </summary>
    /// <param name="context">Context.</param>
    /// <param name="culture">Culture.</param>
    /// <param name="value">Value.</param>
    /// <returns></returns>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
      // Strings are parsed into a SizeD, while a SizeD is turned back into a string through the
      // resource format.
      var strValue = value as string;
      if (strValue != null)
      {
        return this.ParseFromString(strValue, culture);
      }

      if (value is SizeD)
      {
        var sizeD = (SizeD)value;
        return string.Format(StringResources.GetString(-2074092681), sizeD.Width, sizeD.Height);
      }

      // Any other input type gives null instead of throwing.
      return null;
    }

    /// <summary>
    /// Attempts to parse the serialized value into a SizeD
    /// </summary>
    /// <param name="stringValue">Representation of the type as a string</param>
    /// <param name="culture"></param>
    /// <returns>The SizeD of the requested type or null.</returns>
    protected override object ParseFromString(string stringValue, CultureInfo culture)
    {
      // Null or empty text yields null, not SizeD.Empty.
      if (string.IsNullOrEmpty(stringValue))
      {
        return null;
      }

      stringValue = stringValue.Replace(StringResources.GetString(-2074092414), string.Empty);
      stringValue = stringValue.Replace(StringResources.GetString(-2074092401), string.Empty);
      stringValue = stringValue.Replace(StringResources.GetString(-2074091775), string.Empty);
      stringValue = stringValue.Replace(StringResources.GetString(-2074097486), string.Empty);
      // Empty entries are dropped, so "1,,2" still gives two parts. Exactly two must remain,
      // otherwise the result is null.
      var tokenizer = stringValue.Split(new char[]
      {
              ','
      }, StringSplitOptions.RemoveEmptyEntries);
      if (tokenizer.Length == 2)
      {
        return new SizeD(
          DoubleParse(tokenizer[0], culture),
          DoubleParse(tokenizer[1], culture));
      }

      return null;
    }
    #endregion
  }
}
