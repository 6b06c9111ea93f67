namespace Scanner
{
    /// <summary>
    /// Texts of the whole-slide scan: the file names of the diagnostic images it saves and the
    /// messages it logs or reports.
    /// </summary>
    internal static class Localization
    {
        internal const string AcquiredLabel = "label.tif";
        internal const string SampleMask = "sampleMask.tif";
        internal const string FocusMap = "focusMap.tif";
        internal const string MarkupMask = "markupMask.tif";
        internal const string CoverslipMask = "coverslipMask.tif";
        internal const string ScanAcquire_SharpieMask = "sharpieMask.tif";
        internal const string ScanAcquire_FLOverview = "flOverview.tif";
        internal const string ScanAcquire_CoverslipInteriorMask = "coverslipInteriorMask.tif";
        internal const string Acquisition_FinishRasterAcquisition = "Finished raster acquisition.";
        internal const string MarkingFound = "Pen marking found on the slide.";
        internal const string ScanAcquire_SegmentingCoverslip = "Segmenting coverslip...";
        /// <summary>{0}: the product name.</summary>
        internal const string TheMarkedS = "The marked region encloses no area that {0} can scan.";
    }
}
