/// <summary>
/// Hidden-string lookup: returns a stable placeholder made from the number, not the text.
/// </summary>
internal static class StringLookup
{
    public static string GetString(int id)
    {
        return "s" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }

    public static string ci(int id)
    {
        return GetString(id);
    }
}

/// <summary>
/// Hidden strings read as fields: each returns a stable placeholder made from its name, not the text.
/// </summary>
internal static class s
{
    public static readonly string cw = "s.cw";
    public static readonly string cx = "s.cx";
}
