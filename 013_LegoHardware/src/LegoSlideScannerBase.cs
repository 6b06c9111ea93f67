namespace Lego.Hardware
{
    /// <summary>
    /// What the Lego scanners share: the message of a failed connect and configure.
    /// </summary>
    public static class LegoSlideScannerBase
    {
        public static readonly string s_SlideScannerRuntimeString = "Could not connect and configure slide scanner";
    }
}
