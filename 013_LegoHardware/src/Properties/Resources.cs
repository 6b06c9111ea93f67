namespace Lego.Hardware.Properties
{
    /// <summary>
    /// The error texts the acquisition sequences throw.
    /// </summary>
    internal static class Resources
    {
        internal static string ERROR_UNSUPPORTED_OBJECTIVE => "The objective is not supported for this acquisition.";
        internal static string ERROR_ACQ_SITES => "acquisitionSites";
        internal static string ERROR_UNSUPPORTED_BF_COLOR_WHEEL_INDEX => "The brightfield colour wheel index is not supported.";
    }
}
