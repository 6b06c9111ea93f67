/// <summary>
/// Texts of the statistics tables.
/// </summary>
internal static class Resources
{
    internal static class Misc
    {
        public const string SIZE_FORMAT_STRING = "{0} x {1}";
        public const string VERSION = "Version";
    }
}
