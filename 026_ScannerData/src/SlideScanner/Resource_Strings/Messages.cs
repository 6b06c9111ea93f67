namespace SlideScanner.Resource_Strings
{
    /// <summary>
    /// Log formats of the RGB strip rows.
    /// </summary>
    internal static class Messages
    {
        /// <summary>Arguments: color, row, the padded X positions.</summary>
        internal const string Row___2___brightness___0 = "{0} row {1} brightness: {2}";
        /// <summary>Arguments: color, row, the padded lamp signals.</summary>
        internal const string Row___2___mean___0 = "{0} row {1} mean: {2}";
        /// <summary>Number format of one padded value.</summary>
        internal const string PadValue__7___3218 = "0";
    }
}
