namespace Scanner.Data
{
    /// <summary>
    /// Names shared with the Acapella focus script (script file, variables, XML elements) and the
    /// focus finder's messages.
    /// </summary>
    internal static class FocusInfoMakerResources
    {
        // Script file in the Acapella script folder.
        internal const string AcapellaGeneratedFocusScript = "ComputeFocus.ascr";

        // Variables set and read in the script's container.
        internal const string MaxGridLengthMicrons = "MaxGridLengthMicrons";
        internal const string MaxPredictorErrorMicrons = "MaxPredictorErrorMicrons";
        internal const string UseCurvature = "UseCurvature";
        internal const string CheckOutlierIndex = "CheckOutlierIndex";
        internal const string OutlierDistanceMicrons = "OutlierDistanceMicrons";
        internal const string FocusingRectangle = "FocusingRectangle";
        internal const string SamplingMap = "SamplingMap";
        internal const string RegionMask = "RegionMask";
        internal const string AcapellaContinuingComputingFocus = "ContinuingComputingFocus";
        internal const string AcapellaNextPoint = "NextPoint";
        internal const string NextPointInfo = "NextPointInfo";

        // XML of points and rectangles exchanged with the script.
        internal const string AcapellaPointElement = "Point";
        internal const string AcapellaCoordinateX = "X";
        internal const string AcapellaCoordinateY = "Y";
        internal const string AcapellaCoordinateZ = "Z";
        internal const string AcapellaRectElement = "Rect";
        internal const string AcapellaLeft = "Left";
        internal const string AcapellaRight = "Right";
        internal const string AcapellaTop = "Top";
        internal const string AcapellaBottom = "Bottom";
        internal const string AcapellaDoubleFormat = "R";

        // Messages.
        internal const string MessageRunningAcapella = "Running Acapella focus finding...";
        internal const string MessageAbortingAfterMaxFocusPoints = "Aborting focus finding after {0} focus measurements.";
        internal const string MessageNoValidFocusPositionsFound = "No valid focus positions found.";
        internal const string ExceptionNoValidFocusPositionsFound = "Focus finding found no valid focus positions.";
        internal const string MessageFocusPointGoodReading = "Focus point {0}: good reading.";
        internal const string MessageFocusPointNoReading = "Focus point {0}: no reading.";
        internal const string MessageScanFocusFindingComplete = "Scan focus finding complete.";
        internal const string MessageScanFocusFindingFailedGeneric = "Scan focus finding failed: {0}";
        internal const string MessageUnexpectedFocusFindingFailure = "Unexpected focus finding failure.";
        internal const string MessageOutOfMeasurementRegions = "Ran out of focus measurement regions.";
        internal const string MessageFocusPointsFoundBeforeRegionsRanOut = "{0} focus points found before the measurement regions ran out.";
        internal const string ExceptionXmlNodeMismatch = "Unexpected XML element {0}.";
    }
}
