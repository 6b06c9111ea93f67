namespace CodexOperations
{
    public partial class TransferCAB2ToSample
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferCAB2ToSample() { }
    }
}
