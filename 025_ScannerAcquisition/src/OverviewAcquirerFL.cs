using FenteRia;
using Mango.Data;
using Scanner.Data;

namespace Scanner.Acquisition
{
    /// <summary>
    /// Acquires the FL overview image.
    /// </summary>
    /// <typeparam name="ScannerType">The scanner type in use.</typeparam>
    public class OverviewAcquirerFL<ScannerType> : InstrumentTaskWithProgress where ScannerType : IVectorizedSlideScanner
    {
        #region Members

        /// <summary>
        /// Focus information to be used for the acquisition.
        /// </summary>
        private FocusInfo m_focusInfo;

        /// <summary>
        /// The FL scanner device.
        /// </summary>
        private ScannerType m_scanner;

        /// <summary>
        /// The coverslip mask to use for determining the scan region.
        /// </summary>
        private readonly MonoImageWithExtent<byte> m_coverslipMask;

        /// <summary>
        /// The protocol that this overview will be acquired in support of.
        /// </summary>
        private readonly Protocol m_proto;

        /// <summary>
        /// The style of binning to use for the acquisition.
        /// </summary>
        private readonly FLOverviewBinningStyle m_binningStyle;

        /// <summary>
        /// The overview image collected.
        /// </summary>
        private MonoImageWithExtent<ushort> m_image;

        #endregion

        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="scanner">The FL scanner device.</param>
        /// <param name="focusInfo">The focus information to use in the acquisition.</param>
        /// <param name="coverslipMask">The coverslip mask to use for evaluating the region to scan.</param>
        /// <param name="proto">The slide protocol we will eventually do imaging for.</param>
        /// <param name="binningStyle">The style of binning to apply to the overview acquisition.</param>
        public OverviewAcquirerFL(ScannerType scanner, FocusInfo focusInfo,
                                  MonoImageWithExtent<byte> coverslipMask, Protocol proto, FLOverviewBinningStyle binningStyle)
            : base(InstrumentTaskType.Processing, "Overview Acquisition", "Acquires the synthetic white image and records focus")
        {
            FocusInfo = focusInfo;
            Scanner = scanner;
            m_binningStyle = binningStyle;
            m_coverslipMask = coverslipMask;
            m_proto = proto;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get the focus information for the acquisition.
        /// </summary>
        protected FocusInfo FocusInfo
        {
            get { return m_focusInfo; }
            private set { m_focusInfo = value; }
        }

        /// <summary>
        /// Get tne scanner for this task.
        /// </summary>
        protected ScannerType Scanner
        {
            get { return m_scanner; }
            private set { m_scanner = value; }
        }

        /// <summary>
        /// Get the overview image after acquisition.
        /// </summary>
        public MonoImageWithExtent<ushort> Overview
        {
            // Null before ProcessImpl has run.
            get { return m_image; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs the acquisition.
        /// </summary>
        protected override void ProcessImpl()
        {
            // Compute exposure time.
            FireStatusDetailsEvent("Acquiring overview");
            Log.TraceDebug(TaskUtilities.TaskBreakLine);
            Log.TraceInformation("Acquiring FL overview image");
            // Exposure comes from the protocol and the overview objective name, not from the
            // protocol's scan objective.
            float exposureMillis = ExposureRules.GetFLOverviewExposure(m_proto, DataUtilitiesBase.FLOverviewObjectiveName);
            // The band is deep-copied before the exposure is applied, so the protocol's own band
            // keeps its original exposure.
            SpectralSegmentBasis segmentStd = m_proto.ScanBands.GetBandByExcitedBandID(m_proto.OverviewBand).DeepCopy().ApplyExposureTime(exposureMillis);
            Log.TraceInformation("  in {0} ms.", exposureMillis);

            // Find overview extent and scan bounds.
            OverviewRowProcessorFL<ScannerType> rowProcessor = new OverviewRowProcessorFL<ScannerType>(Scanner,
                m_coverslipMask, segmentStd, FocusInfo, m_binningStyle);
            // Registered as the subtask so its progress and cancellation run under this task's
            // allotted progress.
            SubTask = rowProcessor;
            rowProcessor.Process(m_cancelToken, AllottedProgress);

            // Clean up by packaging the results.
            Log.TraceInformation(m_cancelToken.IsCancellationRequested ? "CANCELED; will throw away result." : "Finished");
            // A new image object is built and assigned last, so Overview stays null until a run
            // completes.
            MonoImageWithExtent<ushort> resultImage = new MonoImageWithExtent<ushort>();
            resultImage.Image = rowProcessor.Mosaic;
            resultImage.Extent = rowProcessor.MosaicExtent;
            m_image = resultImage;
        }

        #endregion
    }
}
