namespace AlignmentApp.Core
{
    /// <summary>
    /// Texts the wizard instructions name buttons by.
    /// </summary>
    internal static class GuiConstants
    {
        /// <summary>The wizard's forward button.</summary>
        public const string FORWARD_INDICATOR = "Next";
    }
}
