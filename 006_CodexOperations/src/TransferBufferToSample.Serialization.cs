namespace CodexOperations
{
    public partial class TransferBufferToSample
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferBufferToSample() { }

        private const string ClassVersionName = "TransferBufferToSample";
        private const string ClassVersionField = "ClassVersion";
        private const string DrawSpeedField = "DrawSpeed";
        private const string DrawWaitField = "DrawWait";
        private const string DispenseSpeedField = "DispenseSpeed";
        private const string SampleChamberField = "SampleChamber";
        private const string DrawingVolMsg = "Drawing ";
        private const string ExpelingVolMsg = " from the buffer bottle and expelling it to ";
    }
}
