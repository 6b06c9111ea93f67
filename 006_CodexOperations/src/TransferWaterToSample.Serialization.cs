namespace CodexOperations
{
    public partial class TransferWaterToSample
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferWaterToSample() { }

        private const int CURRENT_VERSION = 1;
        private const string VERSIONKEY = "Version";
        private const string DSPDKEY = "DrawSpeed";
        private const string DWKEY = "DrawWait";
        private const string DONSPDKEY = "DispenseSpeed";
        private const string NTDKEY = "NumIterations";
        private const string STSKEY = "SampleChamber";

        /// <summary>Tag of this step in the log.</summary>
        private static readonly string miz_name = nameof(TransferWaterToSample);
    }
}
