namespace Mango.Properties
{
    /// <summary>
    /// Texts of the views. The coloc labels are the names of the coloc row properties.
    /// </summary>
    internal static class Resources
    {
        public const string VersionHigherErrorFormat = "Version {0} is newer than this program can read";
        public const string ColocHeaderText = "Coloc";
        public const string ColocPentagonLabelFormat = "ComponentAmount{0}";
        public const string RowNameHeaderText = "StatType";
        public const string ClassMapRendererVersionErrorMsg = "Unknown serialization version of the class map renderer";
    }
}
