namespace FenteRia
{
    public static partial class StringUtil
    {
        /// <summary>Text shown for a value that is not known.</summary>
        public const string UNKNOWN = "Unknown";

        /// <summary>Text shown for a true value.</summary>
        public const string YES_TEXT = "Yes";

        /// <summary>Text shown for a false value.</summary>
        public const string NO_TEXT = "No";
    }
}
