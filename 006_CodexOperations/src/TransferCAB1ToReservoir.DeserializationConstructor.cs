namespace CodexOperations
{
    public partial class TransferCAB1ToReservoir
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferCAB1ToReservoir() { }
    }
}
