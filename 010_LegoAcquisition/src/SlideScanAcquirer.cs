/*
 * Runs a full slide scan. ProcessImpl turns the task's slot into a stage slot, takes an HSO strip,
 * takes a BF overview of the slide and label regions, then runs the main scan, and records
 * success, warning or failure on the task. Sample-autofocus tasks end as successful without any
 * imaging. The overrides supply the fluorescence raster acquirer and the BF and FL focus-info
 * makers, choosing the Acapella makers by config flag. TakeHsoStrip stores the strip's height
 * readings in m_overviewHeightReadings before the later steps run.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Dralaren.Acquisition;
using Lego.Data;
using Mango.Data;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Acquisition
{
    public partial class SlideScanAcquirer : LegoScanAcquirerBase
    {
        /// <summary>
        /// Takes a BF overview, detects tissue, takes BF colour and FL image scans.
        /// </summary>
        protected override void ProcessImpl()
        {
            // A sample-autofocus task is marked successful and returns before any slot lookup or
            // stage work.
            if (m_task.Task == Scanner.Data.TaskType.SampleAutoFocus)
            {
                m_task.CompletionStatus = TaskItemBase.Completion.Success;
                return;
            }
            // The stage slot is the index of the first slide region plus the task's slot, e.g. a
            // first slide region at 3 and task slot 2 gives 5.
            int slot = StageRegionUtilities.IndexOfFirstRegion(m_scanner, StageRegionType.Slide)
                        + m_task.Location.Slot;
            // Set before any imaging so that every exit below replaces it with a final status.
            m_task.CompletionStatus = TaskItemBase.Completion.InProgress;
            try
            {
                // The strip comes first because it throws when the slide was not loaded safely or
                // no coverslip height was found, which stops the overview and scan from running.
                this.TakeHsoStrip(slot);
                this.TakeBfOverview(StageRegionType.Slide, StageRegionType.SampleLabel);
                // Only fluorescence scans are written straight to the scan folder; others go through
                // the temporary folder.
                this.PerformScan(m_task.Protocol.ImagingMode != EImagingMode.im_Fluorescence);

                // Any collected warning downgrades the result to Warning, with all warnings joined
                // one per line into the error message.
                if (Warnings != null && Warnings.Any())
                {
                    m_task.CompletionStatus = TaskItemBase.Completion.Warning;
                    m_task.ErrorMsg = String.Join("\n", Warnings);
                }
                else
                {
                    m_task.CompletionStatus = TaskItemBase.Completion.Success;
                }
            }
            catch (Exception ex)
            {
                // The status and message are stored on the task before the exception goes on to
                // the caller.
                m_task.CompletionStatus = TaskItemBase.Completion.Failure;
                m_task.ErrorMsg = ex.Message;
                throw ex;
            }
        }

        protected override IRasterAcquirer MakeRasterAcquirerFL(
            FocusInfo focusInfo,
            Protocol protocol,
            MonoImageWithExtent<byte> sampleMask,
            RgbImageWithExtent overview,
            RgbImageWithExtent label)
        {
            var legoScanner = m_scanner;
            var focus = focusInfo;
            var prot = protocol;
            var sample = sampleMask;
            var over = overview;
            var slideLabel = label;

            // 16-bit raw output is used only when the task asks for FL scans in word format;
            // otherwise bytes are written.
            var rawImageType = Scanner.Data.TaskUtilities.SaveFLScanInWordFormat(this.m_task)
                ? TypeCode.UInt16
                : TypeCode.Byte;

            // A target signal count of 4095 is passed only for byte output; word-format scans pass
            // null.
            var withMaxUntilScan = !Scanner.Data.TaskUtilities.SaveFLScanInWordFormat(this.m_task)
                ? (ushort?) 4095
                : null;

            var ret = new RasterColAcquirerFL(
                scanner: legoScanner,
                focus: focus,
                protocol: prot,
                scanMask: sample,
                overviewImage: over,
                labelImage: slideLabel,
                outputDataType: rawImageType,
                targetSignalCounts: withMaxUntilScan,
                omitHashFromQptiff: false,
                arrayPool: ArrayPool);

            // The scan profile is applied only when it is non-empty, so a null or empty profile
            // leaves the acquirer's own setting.
            if (!string.IsNullOrEmpty(this.ScanProfile))
            {
                ret.SetScanProfile(this.ScanProfile);
            }

            return ret;
        }

        /// <summary>
        /// Runs the strip taker synchronously under this task's cancel token, showing it as SubTask
        /// only while it runs, and copies its height readings into a list.
        /// </summary>
        private void TakeHsoStrip(int slot)
        {
            var bfAcq = new HsoStripTaker(m_scanner, slot);
            this.SubTask = bfAcq;
            bfAcq.Process(this.m_cancelToken, 100);
            this.m_overviewHeightReadings = bfAcq.HsoReadings.ToList();
            this.SubTask = null;
            // Both checks run after the readings are stored, so the readings are kept even when
            // the strip fails.
            if (!bfAcq.SlideLoadedSafely)
            {
                throw new MaterialHandlingException("Slide Tray Insert/Remove - slide could not be safely unloaded");
            }

            if (!bfAcq.CoverslipHeight.HasValue)
            {
                throw new SlideTaskFailedException("Could not compute coverslip height by tissue detection.");
            }
        }

        /// <summary>
        /// Slide scans use the slide variant of the expected coverslip focus height.
        /// </summary>
        protected override double ExpectedCoverslipFocusZ()
        {
            return base.ExpectedSlideCoverslipFocusZ();
        }

        protected override FocusInfoMakerBase CreateFocusInfoMakerBF(MonoImageWithExtent<Byte> sampleMask, Protocol protocol, FocusInfo info, string toFolder)
        {
            // The config flag picks the plain or Acapella BF maker; both get a new BF sharpness
            // tabulator and promote islands.
            if (!ConfigHelper.UseAcapellaFocusFinderForBFSlides)
            {
                return new FocusInfoMakerBF(
                    scanner: m_scanner,
                    sampleMask: sampleMask,
                    proto: protocol,
                    sharpnessTabulator: new SharpnessTabulatorBF(m_scanner, protocol),
                    focusInfo: info,
                    toFolder: toFolder,
                    promoteIslands: true);
            }
            else
            {
                return new AcapellaFocusInfoMakerBF(
                    scanner: m_scanner,
                    engine: this.m_engine,
                    sampleMask: sampleMask,
                    proto: protocol,
                    sharpnessTabulator: new SharpnessTabulatorBF(m_scanner, protocol),
                    focusInfo: info,
                    toFolder: toFolder,
                    promoteIslands: true);
            }
        }

        protected override FocusInfoMakerBase CreateFocusInfoMakerFL(MonoImageWithExtent<Byte> sampleMask, Protocol protocol, FocusInfo info, string toFolder)
        {
            // The tabulator measures the band whose excited band ID matches the protocol's scan
            // focus band, and either FL maker below receives it.
            SharpnessTabulatorFL tab =
                new SharpnessTabulatorFL(
                    scanner: m_scanner,
                    protocol: protocol,
                    band: protocol.ScanBands.GetBandByExcitedBandID(protocol.ScanFocusBand));

            if (!ConfigHelper.UseAcapellaFocusFinderForFLSlides)
            {
                return new FocusInfoMakerFL(
                    scanner: m_scanner,
                    sampleMask: sampleMask,
                    proto: protocol,
                    sharpnessTaker: tab,
                    focusInfo: info,
                    toFolder: toFolder,
                    promoteIslands: true);
            }
            else
            {
                return new AcapellaFocusInfoMakerFL(
                    scanner: m_scanner,
                    engine: this.m_engine,
                    sampleMask: sampleMask,
                    proto: protocol,
                    sharpnessTaker: tab,
                    focusInfo: info,
                    toFolder: toFolder,
                    promoteIslands: true);
            }
        }
    }
}
