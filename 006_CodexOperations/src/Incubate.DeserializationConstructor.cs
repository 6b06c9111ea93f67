namespace CodexOperations
{
    public partial class Incubate
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private Incubate() { }
    }
}
