namespace Mango.Data
{
    // Serializer keys.
    public partial class BandProperties
    {
        private const string VersionTag = "Version";
        private const string BandNamesTag = "BandNames";
        private const string BiomarkerNamesTag = "BiomarkerNames";
        private const string ColorTableTag = "ColorTable";
        private const string ImagingCyclesTag = "ImagingCycles";
        private const string IsAfSubtractedTag = "IsAfSubtracted";
        private const string ScaleFactorsTag = "ScaleFactors";
    }
}
