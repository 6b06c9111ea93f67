namespace CodexOperations
{
    public partial class TransferCAB2ToWastePort
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferCAB2ToWastePort() { }
    }
}
