namespace CodexOperations
{
    public partial class NewsAndDetailsTask
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private NewsAndDetailsTask() { }
    }
}
