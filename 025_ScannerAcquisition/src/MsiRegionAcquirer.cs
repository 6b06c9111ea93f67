using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;
using Scanner.Data;

namespace Scanner.Acquisition
{
    /// <summary>
    /// An acquirer class for acquiring MSI regions, in support of multi-hyperspectral acquisition.
    /// </summary>
    /// <typeparam name="ScannerType">The type of scanner we're using.</typeparam>
    public abstract class MsiRegionAcquirer<ScannerType> : InstrumentTaskWithProgress, IMsiRegionAcquirer where ScannerType : IVectorizedSlideScanner
    {
        #region Members

        /// <summary>
        /// The scanner we're acquiring from.
        /// </summary>
        protected ScannerType m_scanner;

        /// <summary>
        /// The task item from the top of the acquisition queue.
        /// </summary>
        protected TaskItem m_task;

        /// <summary>
        /// The scan we're acquiring.
        /// </summary>
        protected WholeSlideScan m_scan;

        /// <summary>
        /// The list of warnings that may have arisen while processing.
        /// </summary>
        protected List<string> m_warnings;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="scanner">The scanner we're acquiring from.</param>
        /// <param name="name">The name of our task.</param>
        /// <param name="description">The description of our task.</param>
        public MsiRegionAcquirer(ScannerType scanner, string name, string description)
            : base(InstrumentTaskType.Processing, name, description)
        {
            // The scanner is fixed for the acquirer's lifetime; task and scan arrive later through
            // SetupForProcessing.
            m_scanner = scanner;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The list of warnings that may have arisen while processing.
        /// </summary>
        public List<string> Warnings
        {
            // Stays null until something assigns m_warnings; nothing in this class fills the list.
            get { return m_warnings; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prepare for processing.
        /// </summary>
        /// <param name="task">The task item from the top of the acquisition queue.</param>
        /// <param name="scan">The scan we're acquiring.</param>
        public void SetupForProcessing(TaskItem task, WholeSlideScan scan)
        {
            // Both fields are replaced on every call, so one acquirer can be reused across scans
            // by calling this again before each run.
            m_task = task;
            m_scan = scan;
        }

        /// <summary>
        /// Check to see if there were failures with MSI regions.
        /// </summary>
        /// <param name="failedRegionsBeforeReporting">
        /// The number of regions that failed and will result in user notification.
        /// </param>
        /// <param name="hardFailedRegions">
        /// The number of regions that failed and would produce too much user noise to notify individually.
        /// This captures the cases where the scanner is having problems.
        /// </param>
        internal static void ProcessFailures(int failedRegionsBeforeReporting, int hardFailedRegions)
        {
            // Zero failures returns without throwing, whatever hardFailedRegions holds; every
            // nonzero count ends in an exception.
            if (failedRegionsBeforeReporting == 0)
            {
                // Everything is fine.
                return;
            }

            // There were problems; report them.
            string msg = (failedRegionsBeforeReporting == 1)
                ? "In one instance, Scanner could not find focus for the first slice of an MSI region. " +
                    "Either focusing was lost, or the mask cut off part of the tissue. " +
                    "Affected slice(s) could not be scanned hyperspectrally."
                : "In several instances, Scanner could not find focus for the first slice of an MSI region. " +
                    "Either focusing was lost, or the mask may have cut off part of the tissue. " +
                    "Affected slice(s) could not be scanned hyperspectrally.";
            // With no hard failures, the message speaks of whole MSI regions and segments.
            // Otherwise it keeps the first-slice wording set above. Each form uses the singular
            // text only when the count is exactly one.
            if (hardFailedRegions == 0)
            {
                msg = (failedRegionsBeforeReporting == 1)
                    ? "In one instance, Scanner could not find focus for an MSI region. " +
                        "Either focusing was lost, or the mask cut off part of the tissue. " +
                        "Affected hyperspectral segment(s) could not be scanned."
                    : "In several instances, Scanner could not find focus for an MSI region. " +
                        "Either focusing was lost, or the mask cut off part of the tissue. " +
                        "Affected hyperspectral segment(s) could not be scanned.";
            }

            // Report final result.
            throw new MsiRegionAcquisitionException(msg);
        }

        /// <summary>
        /// Create a helper.
        /// </summary>
        /// <param name="region">The region to create a helper for.</param>
        protected abstract MsiAcquisitionImplBase<ScannerType> CreateHelper(MsiRegion region);
        #endregion
    }
}
