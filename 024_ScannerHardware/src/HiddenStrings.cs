// Lookups for the texts this part refers to by number. The texts themselves are not in the repo:
// each number gives a stable, distinct placeholder.

internal static class c
{
    internal static string cb(int id)
    {
        return "s" + id;
    }
}

internal static class StringTable
{
    internal static string Get(int id)
    {
        return "s" + id;
    }
}
