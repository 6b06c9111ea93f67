namespace CodexOperations
{
    public partial class DMSOWasher
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private DMSOWasher() { }
    }
}
