namespace Mango.Data
{
    // Serializer keys.
    public partial class Band
    {
        private const string VersionTag = "Version";
        private const string BandNameTag = "BandName";
        private const string FactoryDefinedTag = "FactoryDefined";
        private const string HomeWavelengthTag = "HomeWavelength";
        private const string WavelengthGroupTag = "WavelengthGroup";
        private const string AutoExposeTypeTag = "AutoExposeType";
    }
}
