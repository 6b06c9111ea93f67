namespace CodexOperations
{
    public partial class TransferACDToSample
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferACDToSample() { }

        private const string ClassVersionName = "TransferACDToSample";
        private const string ClassVersionField = "ClassVersion";
        private const string DrawSpeedField = "DrawSpeed";
        private const string DrawWaitField = "DrawWait";
        private const string DispenseSpeedField = "DispenseSpeed";
        private const string SampleChamberField = "SampleChamber";
        private const string DrawingVolMsg = "Transferring ACD buffer to the sample chamber: ";
    }
}
