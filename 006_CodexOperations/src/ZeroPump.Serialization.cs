namespace CodexOperations
{
    public partial class ZeroPumpToReservoirTask
    {
        /// <summary>Key of the version in the serialized task.</summary>
        private const string STRMANGOVALUE = "Version";
    }

    public partial class ZeroPumpToWasteTask
    {
        /// <summary>Key of the version in the serialized task.</summary>
        private const string STRMANGOVALUE = "Version";
    }
}
