namespace Scanner.Data
{
    /// <summary>
    /// Type of TaskItem... these are the types of tasks used by the user interface
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// None is the default value for a TaskType field that is never set.
        /// </summary>
        None,
        IgnoreSlide,
        ScanOnly,
        /// <summary>
        /// Hold and Acquire differ in what happens after MSI regions are chosen.
        /// </summary>
        ScanChooseMsiRegionsAndHold,
        ScanChooseMsiRegionsAndAcquire,
        AcquireMsiRegionsOnly,
        SampleAutoFocus,
        eNoAcquisition,
        NeedsSlide,
        Scan,
        ScanMacro,
        Snapshot,
        CarrierImaging,
        Undefined = None
    }
}
