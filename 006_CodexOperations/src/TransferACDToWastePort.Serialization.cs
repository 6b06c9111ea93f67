namespace CodexOperations
{
    public partial class TransferACDToWastePort
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferACDToWastePort() { }

        private const string ClassVersionName = "TransferACDToWastePort";
        private const string ClassVersionField = "ClassVersion";
        private const string DrawSpeedField = "DrawSpeed";
        private const string DrawWaitField = "DrawWait";
        private const string DispenseSpeedField = "DispenseSpeed";
        private const string DrawingVolMsg = "Transferring ACD buffer to the waste port: ";
    }
}
