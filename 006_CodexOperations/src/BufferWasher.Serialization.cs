namespace CodexOperations
{
    public partial class BufferWasher
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private BufferWasher() { }

        /// <summary>Root name of the saved file, key of the version and name in version errors.</summary>
        private const string VersionStr = "BufferWasher";
    }
}
