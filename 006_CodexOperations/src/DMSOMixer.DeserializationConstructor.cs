namespace CodexOperations
{
    public partial class DMSOMixer
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private DMSOMixer() { }
    }
}
