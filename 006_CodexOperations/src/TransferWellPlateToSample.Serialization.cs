namespace CodexOperations
{
    public partial class TransferWellPlateToSample
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferWellPlateToSample() { }

        private const int CURRENT_VERSION = 1;
        private const string VERSIONKEY = "Version";
        private const string DSPDKEY = "DrawSpeed";
        private const string DWKEY = "DrawWait";
        private const string DONSPDKEY = "DispenseSpeed";
        private const string STSKEY = "SampleChamber";
        private const string SWKEY = "SourceWell";

        /// <summary>Tag of this step in the log.</summary>
        private static readonly string miz_name = nameof(TransferWellPlateToSample);
    }
}
