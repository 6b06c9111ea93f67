namespace Scanner.Hardware
{
    /// <summary>
    /// Names of the objective-store entries the filter truck is parked at for calibration and
    /// wide-field imaging, and of the default objective. The configured names are not in the repo:
    /// each name stands for itself.
    /// </summary>
    public static class LctfWhitelist
    {
        public const string DefaultObjectiveName = "DefaultObjectiveName";
        public const string CalLctfXTruckPositionNm = "CalLctfXTruckPositionNm";
        public const string WideFieldOfViewXTruckPositionNm = "WideFieldOfViewXTruckPositionNm";
    }
}
