/// <summary>
/// Hidden-string lookup: the texts are not part of the sources, so each number gives a stable
/// placeholder made from it, not the text.
/// </summary>
internal static class StringLookup
{
    public static string br(int id)
    {
        return "s" + id.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
