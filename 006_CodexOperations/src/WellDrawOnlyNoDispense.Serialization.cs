namespace CodexOperations
{
    public partial class WellDrawOnlyNoDispense
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private WellDrawOnlyNoDispense() { }

        /// <summary>Key of the version in the serialized task.</summary>
        private const string STRMANGOVALUE = "Version";
        /// <summary>Root name of the saved file and name in version errors (the class's SerializeAs name).</summary>
        private const string STRDOTNETVALUE = "WellPlateWithdrawer";
    }
}
