namespace Lego.Hardware
{
    /// <summary>
    /// User State is a measure of what should be communicated to the operator about the systems overall position.
    /// </summary>
    public enum LegoUserState
    {
        /// <summary>
        /// Starts at 1, so the default value 0 of this enum is not a defined state.
        /// </summary>
        Initialize = 1,
        Ready,
        Processing,
        NeedsAttention

    }
}
