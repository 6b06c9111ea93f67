namespace Prinera.Fluidics
{
    /// <summary>
    /// FTDI product descriptions of the instrument's three USB-serial adapters; the COM port of
    /// each device is found by matching its description (case-insensitive substring).
    /// </summary>
    public static class FtdiDeviceDescription
    {
        public const string PHENOCYCLER_PERIPHERALS = "Fluidics Peripherals";
        public const string PHENOCYCLER_PUMP = "Fluidics Pump";
        public const string PHENOCYCLER_ROBOT = "Fluidics Robot";
    }
}
