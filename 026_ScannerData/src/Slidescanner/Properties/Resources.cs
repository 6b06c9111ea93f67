namespace Slidescanner.Properties
{
    /// <summary>
    /// Serialization tags and messages of the color image types.
    /// </summary>
    internal static class Resources
    {
        internal const string VERSION_TAG = "Version";
        internal const string FILTERIDS_TAG = "FilterIds";
        internal const string EXPOSURES_TAG = "Exposures";
        internal const string ANALYSISINFO_TAG = "AnalysisInfo";
        internal const string WIDEFIELD_TAG = "Widefield";
        internal const string BADDATA_READINGERROR = "color image info";
        internal const string COLORSERIES_DESER_FAILED = "color image series";
        internal const string CARRIER_STATUS_FORMAT_STRING = "{0} ({1})";
    }
}
