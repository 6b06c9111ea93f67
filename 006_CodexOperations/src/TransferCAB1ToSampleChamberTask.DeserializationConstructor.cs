namespace CodexOperations
{
    public partial class TransferCAB1ToSample
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferCAB1ToSample() { }
    }
}
