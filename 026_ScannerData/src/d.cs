// Placeholder for the hidden-string lookup the MsiRegion file-name formats call: the original
// strings are not in the repository, so each number yields a stable, distinct placeholder.
internal static class d
{
    internal static string eq(int id)
    {
        return "s" + id;
    }
}
