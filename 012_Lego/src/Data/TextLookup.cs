namespace Lego.Data
{
  /// <summary>
  /// Lookup of this part's hidden strings by number (config key names, the product folder name,
  /// messages). The text itself is not in the source: each number gives a stable placeholder made
  /// from the number, distinct for distinct numbers.
  /// </summary>
  internal static class TextLookup
  {
    public static string GetKeyString(int id)
    {
      return "s" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string bi(int id)
    {
      return GetKeyString(id);
    }
  }
}
