namespace Scanner.Hardware
{
    /// <summary>
    /// Names of the objective-store entries the filter truck is parked at for calibration and
    /// wide-field imaging, and of the default objective. Each name stands for itself.
    /// </summary>
    public static class LctfWhitelist
    {
        public const string DefaultObjectiveName = "DefaultObjectiveName";
        public const string CalLctfXTruckPositionNm = "CalLctfXTruckPositionNm";
        public const string WideFieldOfViewXTruckPositionNm = "WideFieldOfViewXTruckPositionNm";
    }
}
