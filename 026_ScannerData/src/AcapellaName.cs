namespace Scanner.Data
{
    /// <summary>
    /// Variable names the focal plane analysis script reads and writes.
    /// </summary>
    internal static class AcapellaName
    {
        internal const string InSeriesC = "InSeriesC";
        internal const string InSeriesXShift = "InSeriesXShift";
        internal const string InSeriesYShift = "InSeriesYShift";
        internal const string XStepSize = "XStepSize";
        internal const string YStepSize = "YStepSize";
        internal const string NominalMagnification = "NominalMagnification";
        internal const string DebugOutputDir = "DebugOutputDir";
        internal const string OutSurfaceData = "OutSurfaceData";
        internal const string OutAvgSpotSize = "OutAvgSpotSize";
        internal const string OutSigmaSpotSize = "OutSigmaSpotSize";
        internal const string OutAveragePlane = "OutAveragePlane";
        internal const string OutBeadTable = "OutBeadTable";
        internal const string OutXStepPixelsX = "OutXStepPixelsX";
        internal const string OutXStepPixelsY = "OutXStepPixelsY";
        internal const string OutYStepPixelsX = "OutYStepPixelsX";
        internal const string OutYStepPixelsY = "OutYStepPixelsY";
    }
}
