namespace Lego.Core
{
    /// <summary>
    /// The type of cancel source - which operation was cancelled.
    /// </summary>
    public enum CancelSourceType
    {
        /// <summary>
        /// A normal end-of-run codex scan
        /// </summary>
        CodexScan,
        /// <summary>
        /// An optional service mode post experiment cleaning scan
        /// </summary>
        PostExpClean,
        /// <summary>
        /// An optional service mode cleaving scan
        /// </summary>
        Cleaving
    }
}
