namespace PelbeTor
{
    /// <summary>
    /// Text looked up by number; stands in for the lookup the code calls with a placeholder made
    /// from the number.
    /// </summary>
    internal static class d
    {
        internal static string cq(int id)
        {
            return "s" + id;
        }
    }
}
