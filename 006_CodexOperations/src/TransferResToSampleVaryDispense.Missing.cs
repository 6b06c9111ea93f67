namespace CodexOperations
{
    public partial class TransferResToSampleVaryDispense
    {
        /// <summary>Tag of this step in the log.</summary>
        private static readonly string miz_name = nameof(TransferResToSampleVaryDispense);
    }
}
