// Placeholder string lookups for names the code reads by number (d.ju(int), k._NNN). The
// lookup classes are not in the repository; each number gives a stable, distinct placeholder,
// not the original text. Keys saved by other builds will therefore not match.

internal static class d
{
    /// <summary>Placeholder text for string number <paramref name="n"/>.</summary>
    internal static string ju(int n) => "s" + n.ToString(System.Globalization.CultureInfo.InvariantCulture);
}

internal static class k
{
    internal const string _1069710503 = "k1069710503";
    internal const string _1070953361 = "k1070953361";
    internal const string _1071026250 = "k1071026250";
    internal const string _1071026519 = "k1071026519";
    internal const string _1071026690 = "k1071026690";
    internal const string _1071028395 = "k1071028395";
    internal const string _1071040465 = "k1071040465";
    internal const string _1096621429 = "k1096621429";
    internal const string _1101693346 = "k1101693346";
    internal const string _1104804438 = "k1104804438";
    internal const string _1105379626 = "k1105379626";
    internal const string _1105471510 = "k1105471510";
    internal const string _1276064733 = "k1276064733";
}
