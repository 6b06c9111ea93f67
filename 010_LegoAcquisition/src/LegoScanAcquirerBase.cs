/*
 * Shared base for the slide scan acquirers. It stores the task and scan profile that callers set,
 * runs a brightfield overview as a child task, measures coverslip height to build focus
 * information, and supplies the brightfield column raster acquirer. SetupForProcessing must run
 * before TakeBfOverview or CreateFocusInfo, because both read the task protocol.
 * m_overviewHeightReadings must be non-null by then, since the overview acquirer copies it with
 * ToList.
 */
using System.Collections.Generic;
using Acapella;
using FenteRia;
using Lego.Data;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Acquisition
{
    public abstract partial class LegoScanAcquirerBase : ScanAcquirerBase<ILegoSlideScanner>
    {
        protected List<HsoReading> m_overviewHeightReadings;
        protected string m_identifierText;
        /// <summary>
        /// Extra positive focus depth added to the coverslip measurements in AssignFocusInfo; the
        /// overview acquirer passes 0 instead.
        /// </summary>
        protected readonly double m_coverSlipExtraFocusPositiveMicrons;

        protected abstract double ExpectedCoverslipFocusZ();

        public LegoScanAcquirerBase(ILegoSlideScanner scanner, AcapellaEngine engine,
                                    FLPowerSelection powerSelection,
                                    double coverSlipExtraFocusPositiveDepth, ArrayPool<byte> arrayPool,
                                    string name, string description)
            : base(scanner, engine, powerSelection, FLOverviewBinningStyle.SubsampleBinning, arrayPool, name, description)
        {
            m_coverSlipExtraFocusPositiveMicrons = coverSlipExtraFocusPositiveDepth;
        }

        protected string ScanProfile { get; private set; }

        public void SetupForProcessing(TaskItem task)
        {
            m_task = task;
        }

        public void SetScanProfile(string description)
        {
            ScanProfile = description;
        }

        protected void TakeBfOverview(StageRegionType sampleType, StageRegionType labelType)
        {
            var overviewAcquirerBf = new OverviewAcquirerBF(m_scanner, m_overviewHeightReadings,
                                                            CoverslipThicknessHelper.NominalMicrons(m_task.Protocol.CoverslipThickness), m_task.Protocol.BarcodeFormats,
                                                            sampleType, labelType,
                                                            m_task.Location.Slot);
            // SubTask refers to the child only while it runs and is cleared afterwards, the same
            // pattern as TakeHsoMeasurements. The 100 is the progress allotted to this child.
            SubTask = overviewAcquirerBf;
            overviewAcquirerBf.Process(m_cancelToken, 100);
            SubTask = null;

            var overview = overviewAcquirerBf.SlideOverview;
            // The sample overview is cropped to the stage motion extent of the sample region type.
            BfOverview = overview.SampleBfOverview.Crop(m_scanner.StageMotionExtent(sampleType));
            LabelImage = overview.Label;
            m_identifierText = overview.IdentifierText;
        }

        protected override void AssignFocusInfo(WholeSlideScan scan, MonoImageWithExtent<byte> markup)
        {
            var measurements = TakeHsoMeasurements(scan.CoverslipMask, markup, scan.CoordinateTransform,
                                                   ProgressUnits.SCAN_HSO);
            var focusInfo = CreateFocusInfo();
            focusInfo.SetCoverSlipMeasurements(measurements, m_coverSlipExtraFocusPositiveMicrons);
            // Seating status is validated before the focus info is attached, so scan.FocusInfo is
            // set only after that check has returned.
            AcqUtilities.Validate(focusInfo.SlideSeatingStatus);
            scan.FocusInfo = focusInfo;
        }

        protected FocusInfoWithHso CreateFocusInfo()
        {
            // Built from the protocol's nominal coverslip thickness and the subclass's expected
            // focus Z; the caller adds the measurements afterwards.
            return new FocusInfoWithHso(CoverslipThicknessHelper.NominalMicrons(m_task.Protocol.CoverslipThickness),
                                        ExpectedCoverslipFocusZ());
        }

        protected List<HsoReading> TakeHsoMeasurements(MonoImageWithExtent<byte> coverslipMask, MonoImageWithExtent<byte> markupMask,
            CoordinateTransform registration, int allottedProgress)
        {
            var expected = ExpectedCoverslipFocusZ();
            // The same expected Z goes to the height measurement, so the readings and the focus
            // info start from one estimate.
            var m = new MeasureCoverslipTop(m_scanner, coverslipMask, markupMask, registration, expected, true);
            SubTask = m;
            m.Process(m_cancelToken, allottedProgress);
            SubTask = null;
            return m.Readings;
        }

        protected override IRasterAcquirer MakeRasterAcquirerBF(FocusInfo focusInfo, Protocol protocol, MonoImageWithExtent<byte> sampleMask, RgbImageWithExtent overview, RgbImageWithExtent label)
        {
            return new RasterColAcquirerBF(m_scanner, focusInfo, protocol, sampleMask, overview, label, ArrayPool);
        }
    }
}
