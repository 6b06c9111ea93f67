/// <summary>
/// Looks texts up by number. The texts are not part of the sources, so each number gives a
/// stable placeholder made from it.
/// </summary>
internal static class StringResources
{
    public static string GetString(int id)
    {
        return "s" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

/// <summary>
/// Looks texts up by number. The texts are not part of the sources, so each number gives a
/// stable placeholder made from it.
/// </summary>
internal static class StringLookup
{
    public static string GetString(int id)
    {
        return "s" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
