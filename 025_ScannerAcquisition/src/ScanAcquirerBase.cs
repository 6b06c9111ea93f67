/*
 * Runs one whole-slide scan for a task. SetupForProcessing stores the task, brightfield overview
 * and label image, and PerformScan then works in a fixed order: find markup and coverslip on the
 * overview, build a sample mask (taking a fluorescence overview on the way), clip the mask to the
 * stage motion limits, build a focus map, and hand everything to a raster acquirer made by the
 * subclass. The long steps each run as SubTask with a share of the whole-slide progress units, and
 * SubTask is cleared after each step returns. Results are published through Scan and Warnings. The
 * sharpness tabulators at the end give autofocus sharpness readings from fluorescence or MSI
 * z-series.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Diagnostics;

using Mango.Data;
using FenteRia;
using Cyvirel.ImageMath;
using Mango.Tiff;

using DataItems = Scanner.Data;
using Dralaren.Acquisition;

namespace Scanner.Acquisition
{
    /// <summary>
    /// Subclasses supply the focus-info makers, focus assignment and raster acquirers for both
    /// imaging modes, while this base fixes the call order. SetupForProcessing must run before
    /// PerformScan, because nearly every step reads m_task.
    /// </summary>
    public abstract class ScanAcquirerBase<ScannerType> : InstrumentTaskWithProgress, IScanAcquirer
          where ScannerType : IVectorizedSlideScanner
    {
        protected readonly ScannerType m_scanner;
        protected readonly Acapella.AcapellaEngine m_engine;
        /// <summary>
        /// Used only when a fluorescence overview is taken.
        /// </summary>
        protected readonly FLOverviewBinningStyle m_overviewFLBinningStyle;
      
        /// <summary>
        /// Applied to the scanner just before raster acquisition; afterwards the scanner is always
        /// set back to FLPowerSelection.On.
        /// </summary>
        protected readonly Dralaren.Acquisition.FLPowerSelection m_flPowerLevel;
        
        /// <summary>
        /// Null until SetupForProcessing is called.
        /// </summary>
        protected DataItems.TaskItem m_task;
        public ScanAcquirerBase(ScannerType scanner, Acapella.AcapellaEngine engine,
            Dralaren.Acquisition.FLPowerSelection power,FLOverviewBinningStyle binningStyle,
            ArrayPool<byte> arrayPool, string name, string description)
            : base(InstrumentTaskType.Scan, name, description)
        {
            m_scanner = scanner;
            m_engine = engine;
          
            m_overviewFLBinningStyle = binningStyle;
            m_flPowerLevel = power;
            ArrayPool = arrayPool;
        }
        protected RgbImageWithExtent BfOverview { get; set; }
        protected RgbImageWithExtent LabelImage { get; set; }
        protected ArrayPool<byte> ArrayPool { get; private set; }
        /// <summary>
        /// Set only from the raster acquirer after it has finished, so it stays null if the scan
        /// fails before that point.
        /// </summary>
        public List<string> Warnings { get; private set; }
        /// <summary>
        /// Assigned as the last step of PerformScan, so a scan that throws leaves it null;
        /// SetupForProcessing also clears it.
        /// </summary>
        public DataItems.WholeSlideScan Scan { get; private set; }
        
        /// <summary>
        /// Always false here.
        /// </summary>
        public bool SkipPostProcessingForTest { get { return false; } }

        protected abstract DataItems.FocusInfoMakerBase CreateFocusInfoMakerBF(MonoImageWithExtent<byte> sampleMask,
            DataItems.Protocol protocol, DataItems.FocusInfo info, string toFolder);
        protected abstract DataItems.FocusInfoMakerBase CreateFocusInfoMakerFL(MonoImageWithExtent<byte> sampleMask,
            DataItems.Protocol protocol, DataItems.FocusInfo info, string toFolder);
        protected abstract void AssignFocusInfo(DataItems.WholeSlideScan scan, MonoImageWithExtent<byte> markup);
        /// <summary>
        /// Progress units set aside for the fluorescence overview: 4 in fluorescence mode, 1
        /// otherwise. The same value goes to TakeOverviewFL and is subtracted from the raster
        /// budget, so in non-fluorescence modes the single unit is reserved even though no overview
        /// is taken.
        /// </summary>
        private int OverviewProgress => (m_task.Protocol.ImagingMode == EImagingMode.im_Fluorescence)
                ? 4 : 1;

        protected abstract IRasterAcquirer MakeRasterAcquirerFL(DataItems.FocusInfo focusInfo, 
            DataItems.Protocol protocol, MonoImageWithExtent<byte> sampleMask, 
            RgbImageWithExtent overview, RgbImageWithExtent label);

        protected abstract IRasterAcquirer MakeRasterAcquirerBF(DataItems.FocusInfo focusInfo,
            DataItems.Protocol protocol, MonoImageWithExtent<byte> sampleMask,
            RgbImageWithExtent overview, RgbImageWithExtent label);

        /// <summary>
        /// Clears Scan first, so a result from the previous task cannot be read as if it belonged
        /// to this one.
        /// </summary>
        public void SetupForProcessing(DataItems.TaskItem task, RgbImageWithExtent bfOverview, RgbImageWithExtent labelImage)
        {
            Scan = null;
            m_task = task;
            BfOverview = bfOverview;
            LabelImage = labelImage;
        }

        /// <summary>
        /// Only drops references; none of the images or the pool are disposed or released here.
        /// </summary>
        public void Dispose()
        {
            Scan = null;

            ArrayPool = null;
            BfOverview = null;
            LabelImage = null;
        }

        /// <summary>
        /// forceTempFolder is passed to GetScanFolder to choose where scan output and debug images
        /// go.
        /// </summary>
        protected void PerformScan(bool forceTempFolder)
        {
            var scan = new DataItems.WholeSlideScan();

            FenteRia.Log.TraceDebug(DataItems.TaskUtilities.TaskBreakLine);
            Log.TraceInformation(@"Scanning: {0}[{1}] {2} @{3}",
                m_task.SlideId, m_task.SequenceNumber, m_task.Protocol.Name,
                m_task.Location.Slot);

            var scanFolder = DataItems.TaskUtilities.GetScanFolder(m_task, forceTempFolder);
            DirectoryUtils.ValidateFolder(scanFolder);

            scan.BFOverview = this.BfOverview;
            scan.Label = this.LabelImage;

            if (Log.IsDebug)
            { 
                SaveImage(scan.Label, Path.Combine(scanFolder, Scanner.Localization.AcquiredLabel));
                SaveImage(scan.BFOverview, Path.Combine(scanFolder, @"bfOv.tif"));
            }
            
            // Markup must be found before the sample mask: CreateSampleMask uses it and the
            // coverslip mask set here, and it also fills ForceScanRegionMask, FocusInfo and
            // FLOverview on scan.
            var markup = FindCoverslipAndMarkup(scan, scanFolder);

            var sampleMask = CreateSampleMask(scan, markup, scanFolder);

            // When a force-scan region exists, the scan covers it together with the detected
            // sample.
            scan.SampleMask = (scan.ForceScanRegionMask == null) ? sampleMask :
                DataItems.SampleMaskUtilities.MergeSampleAndForceScanMask(sampleMask, scan.ForceScanRegionMask);
            // The stored mask is clipped using the usable field size of the scan objective (vary
            // defaults to true).
            scan.SampleMask = FitSampleMaskToStageLimits(scan.SampleMask,
                    m_task.Protocol.ScanObjective);

            if (Log.IsDebug)
            {
                Save(scan.SampleMask, Path.Combine(scanFolder, Scanner.Localization.SampleMask));
            }

            // The unmerged sample mask is clipped again with an empty field size, and only this
            // one drives the focus map, so focus points stay on detected sample while the raster
            // uses the merged mask.
            sampleMask = FitSampleMaskToStageLimits(sampleMask, m_task.Protocol.ScanObjective, false);

            // scan.FocusInfo was filled by AssignFocusInfo during CreateSampleMask; MakeFocusMap
            // stores the new map into it.
            var focusMap = MakeFocusMap(sampleMask, scan.FocusInfo, m_task.Protocol,
                DataItems.ProgressUnits.SCAN_FOCUS_MAP, scanFolder);
            if (Log.IsDebug)
            {
                // The focus map values are signed, so the debug copy adds 10000 to fit them into
                // ushort; for example -250 is saved as 9750.
                var ffocusMap = new ushort[focusMap.Image.Height(), focusMap.Image.Width()];
                for (var r = 0; r != ffocusMap.Height(); r++)
                {
                    for (var c = 0; c != ffocusMap.Width(); c++)
                        ffocusMap[r, c] = (ushort)(focusMap.Image[r, c] + 10000);
                }
                MonoImageWithExtent<ushort> ims = new MonoImageWithExtent<ushort>
                {
                    Image = ffocusMap,
                    Extent = focusMap.Extent
                };
                Save(ims, Path.Combine(scanFolder, Scanner.Localization.FocusMap));
            }

            // Raster acquisition gets what is left of the whole-slide budget after the HSO,
            // focus-map and overview shares; in fluorescence mode the overview share is 4 units.
            var allottedUnits = DataItems.ProgressUnits.WHOLE_SLIDE_SCAN - DataItems.ProgressUnits.SCAN_HSO -
                DataItems.ProgressUnits.SCAN_FOCUS_MAP - OverviewProgress;

            // The identifier is the ImageID reported by the raster acquirer.
            scan.Identifier = AcquireScan(scan, allottedUnits);
            
            
            Log.TraceInformation(Scanner.Localization.Acquisition_FinishRasterAcquisition);
            Scan = scan;
        }

        /// <summary>
        /// Markup is looked for only outside brightfield mode, and coverslip segmentation receives
        /// that markup mask, which may be null.
        /// </summary>
        protected virtual MonoImageWithExtent<byte> FindCoverslipAndMarkup(DataItems.WholeSlideScan result, string diagFolder)
        {
            var markup = TryToFindMarkup(m_task, result.BFOverview);
            if (markup != null)
            {
                Log.TraceInformation(Scanner.Localization.MarkingFound);
                if (Log.IsDebug)
                {
                    Save(markup, Path.Combine(diagFolder, Scanner.Localization.MarkupMask));
                }
            }
            result.CoverslipMask = FindCoverslip(result.BFOverview, markup);
            if (Log.IsDebug)
            {
                Save(result.CoverslipMask, Path.Combine(diagFolder, Scanner.Localization.CoverslipMask));
            }
            return markup;
        }
        /// <summary>
        /// Builds the sample mask and, as side effects, sets ForceScanRegionMask, FocusInfo and
        /// FLOverview on result.
        /// </summary>
        protected virtual MonoImageWithExtent<byte> CreateSampleMask(DataItems.WholeSlideScan result, MonoImageWithExtent<byte> markup, string diagFolder)
        {
            if (markup != null)
            {
                result.ForceScanRegionMask = DataItems.MarkupFinder.GetSharpieInteriorMask(result.CoverslipMask,
                    markup.Image);
                if (Log.IsDebug)
                {
                    Save(result.ForceScanRegionMask, Path.Combine(diagFolder, Scanner.Localization.ScanAcquire_SharpieMask));
                }

                // A marked region whose interior holds no nonzero pixel stops the scan with a
                // SampleFindingException.
                if (Inspect.PixelsAboveThresh(result.ForceScanRegionMask.Image, (byte)0) == 0)
                {
                    throw new DataItems.SampleFindingException(
                        string.Format(Scanner.Localization.TheMarkedS, DataItems.DataUtilitiesBase.ProductName));
                }
            }

            // The fluorescence overview is limited to the marked interior when there is one,
            // otherwise to the coverslip mask.
            var forceScan = (result.ForceScanRegionMask == null) ? result.CoverslipMask : result.ForceScanRegionMask;
            // Must come before TakeOverviewFL, which reads result.FocusInfo.
            AssignFocusInfo(result, markup);
            result.FLOverview = TakeOverviewFL(result.FocusInfo, forceScan, m_task.Protocol,
                OverviewProgress);
            if (Log.IsDebug && m_task.Protocol.ImagingMode == EImagingMode.im_Fluorescence)
            {
                Save(result.FLOverview, Path.Combine(diagFolder, Scanner.Localization.ScanAcquire_FLOverview));
            }
            // Replaces any marked interior with the coverslip interior. This happens after the
            // overview, so the overview still used the marked region while sample finding below
            // uses the whole interior.
            if (m_task.Protocol.ScanEntireCoverslipRegion)
            {
                
                result.ForceScanRegionMask = DataItems.ImageProcessingUtils.CreateCoverslipInteriorMask(result.CoverslipMask);
                forceScan = result.ForceScanRegionMask;
                if (Log.IsDebug)
                {
                    Save(result.ForceScanRegionMask, Path.Combine(diagFolder, Scanner.Localization.ScanAcquire_CoverslipInteriorMask));
                }
            }

            // A negative ImagingCycleIndex selects the slide setting for edge-touching regions;
            // any other value selects the flow-cell setting.
            var permitOnEdges = (m_task.ImagingCycleIndex < 0) ? DataItems.ConfigHelperBase.
                SampleFindingPermitEdgeTouchingSlideRegions : DataItems.ConfigHelperBase.
                SampleFindingPermitEdgeTouchingFlowCellRegions;
            var sampleMask = DataItems.SampleAndCoverslipFinder.FindSample(m_engine, m_task.Protocol.ImagingMode,
                result.BFOverview, forceScan, result.FLOverview,
                m_task.Protocol.SampleIsTMA, false, permitOnEdges);
            if (m_task.Protocol.SampleIsTMA)
            {
                byte[,] im = sampleMask.Image;
                Cyvirel.ImageMath.Select.PixelValue(ref im, im, (byte)3, false, (byte)0);
                
                // For TMA samples with no force-scan region yet, a padded box around the sample
                // becomes the force-scan region; 0.5 gives half a millimetre of padding.
                if (result.ForceScanRegionMask == null)
                    result.ForceScanRegionMask = MakeHalfSlideMask(sampleMask, 0.5);
            }
            return sampleMask;
        }

        /// <summary>
        /// Pads the bounding rectangle from Inspect.BoundingRect by usFrac millimetres and fills it
        /// with 1. For example, 0.5 gives 500 µm, which at 10 µm pixels is 50 pixels on each side,
        /// clipped to the image. The pixel width sets the padding on both axes.
        /// </summary>
        private MonoImageWithExtent<byte> MakeHalfSlideMask(MonoImageWithExtent<byte> model, double usFrac)
        {
            var bbox = Inspect.BoundingRect(model.Image);
            double padMicrons = usFrac * 1000.0;
            var izh = model.ImageSizePixels;
            int pd = (int)(padMicrons / model.PixelSizeMicrons.Width);
            bbox.Inflate(pd, pd);
            bbox.Intersect(model.Image.Rectangle());
            byte[,] im = new byte[izh.Height, izh.Width];
            Cyvirel.ImageMath.General.SetAllRegion(ref im, bbox, (byte)1);
            return new MonoImageWithExtent<byte>
            {
                Image = im, 
                Extent = model.Extent
            };
        }

        /// <summary>
        /// With vary false the usable field size is SizeD.Empty; 5.0 is passed through to
        /// ApplyStageRegionLimits. A changed extent is only logged.
        /// </summary>
        private MonoImageWithExtent<byte> FitSampleMaskToStageLimits(MonoImageWithExtent<byte> sampleMask,
            string scanObjective, bool vary = true)
        {
            var motionLimits = new RectangleD(m_scanner.StageInfo.RegionMotionLimits);
            var mountOffset = DataItems.DataUtilitiesBase.ObjectiveOffsetFromNominal(scanObjective);
            var usableFieldSize = vary ? DataItems.DataExtensionHelper.GetUsableFieldSize(m_scanner, scanObjective) : SizeD.Empty;

            MonoImageWithExtent<byte> clipped = DataItems.StageRegionUtilities.ApplyStageRegionLimits(sampleMask,
                mountOffset, usableFieldSize, motionLimits, 5.0);

            if (clipped.Extent != sampleMask.Extent)
            {
                FenteRia.Log.TraceInformation(string.Format("Sample mask changed due to stage motion limits: old {0} new {1}",
                    sampleMask.Extent, clipped.Extent));
            }

            return clipped;
        }

        /// <summary>
        /// Raises a status message before segmenting, so the UI shows this step while it runs.
        /// </summary>
        protected virtual MonoImageWithExtent<byte> FindCoverslip(RgbImageWithExtent bfOverview, MonoImageWithExtent<byte> markupMask)
        {
            FireStatusDetailsEvent(Scanner.Localization.ScanAcquire_SegmentingCoverslip);
            return DataItems.SampleAndCoverslipFinder.FindCoverslip(m_engine, bfOverview,
              markupMask);
        }
       
        /// <summary>
        /// Returns null in brightfield mode; in other modes the markup search may also return null,
        /// which callers check.
        /// </summary>
        private MonoImageWithExtent<byte> TryToFindMarkup(DataItems.TaskItem task, RgbImageWithExtent bfOverview)
        {
            return (task.Protocol.ImagingMode == EImagingMode.im_Brightfield) ?

                null : DataItems.MarkupFinder.GetSharpieMarkup(bfOverview);
        }

        /// <summary>
        /// Returns null unless the protocol is fluorescence; otherwise it runs an overview acquirer
        /// over the mask as SubTask and returns its overview.
        /// </summary>
        protected virtual MonoImageWithExtent<ushort> TakeOverviewFL(DataItems.FocusInfo focusInfo,
            MonoImageWithExtent<byte> mask, DataItems.Protocol protocol, int allottedProgress)
        {
            MonoImageWithExtent<ushort> ov = null;

            if (protocol.ImagingMode == EImagingMode.im_Fluorescence)
            {
                var acq = new OverviewAcquirerFL<ScannerType>(m_scanner, focusInfo,
                    mask, protocol, m_overviewFLBinningStyle);

                SubTask = acq;

                acq.Process(m_cancelToken, allottedProgress);

                SubTask = null;

                ov = acq.Overview;
            }

            return ov;
        }
        /// <summary>
        /// Computes deltaZ as the nominal coverslip thickness minus FocusHeightAboveSample and
        /// returns its negation. For example, a height of 100 and a nominal thickness of 170 give
        /// deltaZ 70 and a result of -70.
        /// </summary>
        protected double ExpectedSlideCoverslipFocusZ()
        {
            var deltaZ = -DataItems.FocusInfo.FocusHeightAboveSample(DataItems.ConfigHelperBase.CoverSlipThickness, 1.51) 
                + Scanner.Data.CoverslipThicknessHelper.NominalMicrons(m_task.Protocol.CoverslipThickness);

            return -1.0 * deltaZ;
        }
        /// <summary>
        /// Crops the mask to the bounding rectangle of its pixels before focus-info creation. The
        /// crop rectangle is in sample units: its corner comes from MapToSample and its size is the
        /// pixel size times the pixel count, so 200×100 pixels at 2 µm become 400×200 µm.
        /// </summary>
        private MonoImageWithExtent<short> MakeFocusMap(MonoImageWithExtent<byte> sampleMask,
            DataItems.FocusInfo info, DataItems.Protocol p, int allottedProgress, string scanFolder)
        {
            var bl = Inspect.BoundingRect(sampleMask.Image);
            var smRect = new RectangleD(sampleMask.MapToSample(bl.Location), sampleMask.PixelSizeMicrons * bl.Size);
            Log.TraceInformation(@"ScanAquisition::MakeFocusMap: FocusBand: " + p.ScanFocusBand);
            DataItems.FocusInfoMakerBase factory;
            // The focus-info maker is chosen by imaging mode; any mode other than fluorescence
            // uses the brightfield maker.
            if (p.ImagingMode == EImagingMode.im_Fluorescence)
                factory = CreateFocusInfoMakerFL(sampleMask.Crop(smRect), p, info, scanFolder);
            else
                factory = CreateFocusInfoMakerBF(sampleMask.Crop(smRect), p, info, scanFolder);

            SubTask = factory;

            factory.Process(m_cancelToken, allottedProgress);

            SubTask = null;

            // The map is stored together with the scanner's focus-correction wavelength for this
            // protocol.
            info.SetFocusMap(factory.FocusMap, m_scanner.ChromaticFocusHelper.FocusCorrectionWavelength(m_scanner, p));
            return factory.FocusMap;
        }

        /// <summary>
        /// The raster acquirer is disposed by the using block. The finally block restores LED power
        /// to On and clears SubTask even when processing throws or is cancelled.
        /// </summary>
        private System.Guid AcquireScan(DataItems.WholeSlideScan scan, int allottedProgress)
        {
            System.Guid scanID;
            using (var acqObj = (m_task.Protocol.ImagingMode == EImagingMode.im_Fluorescence) 
                ? MakeRasterAcquirerFL(scan.FocusInfo,
                m_task.Protocol, scan.SampleMask, scan.BFOverview, scan.Label)
                : MakeRasterAcquirerBF(scan.FocusInfo,
                    m_task.Protocol, scan.SampleMask, scan.BFOverview, scan.Label))
            {
                SubTask = acqObj;
                try
                {
                    acqObj.SetupForProcessing(m_task.SlideId, m_task.StudyName, m_task.SampleDescription,
                        m_task.Barcode, DataItems.TaskUtilities.GetScanPath(m_task), string.Empty);

                    // The protocol's LED power is applied only for the raster run.
                    m_scanner.SelectFLLedPower(m_flPowerLevel);
                    
                    acqObj.Process(m_cancelToken, allottedProgress);
                    Warnings = acqObj.Warnings;
                    scanID = acqObj.ImageID;
                }
                finally
                {
                    m_scanner.SelectFLLedPower(FLPowerSelection.On);
                    SubTask = null;
                }
            }
            return scanID;
        }

        protected void SaveImage(RgbImageWithExtent image, string path)
        {
            Support.WriteRgb(image.Image, path, false, GetPositiveExtent(image.Extent));
        }

        private void Save<T>(MonoImageWithExtent<T> image, string path)
        {
            Support.Write(image.Image, path, GetPositiveExtent(image.Extent));
        }

        /// <summary>
        /// Clamps the left and top to zero without changing the size, so (-30, 12, 500, 400)
        /// becomes (0, 12, 500, 400). The rectangle is shifted, not shrunk.
        /// </summary>
        private RectangleD GetPositiveExtent(RectangleD extent)
        {
            return new RectangleD(Math.Max(0, extent.Left), Math.Max(0, extent.Top),
                extent.Width, extent.Height);
        }
    }

    /// <summary>
    /// Shares the scanner, the acquisition resolution and the sharpness callback that the z-series
    /// calls use.
    /// </summary>
    abstract class SharpnessTabulatorBase<ScannerType> : DataItems.AutoFocusBase.ITabulateSharpnesses
        where ScannerType : IVectorizedSlideScanner
    {
        public string ObjectiveName { get { return m_resolution.ObjectiveName; } }
        protected readonly ScannerType m_scanner;
        protected readonly Scanner.Data.AcqResolution m_resolution;

        protected SharpnessTabulatorBase(ScannerType scanner, Scanner.Data.AcqResolution resolution)
        {
            m_scanner = scanner;
            m_resolution = resolution;
        }

        public abstract IEnumerable<DataItems.AutoFocusBase.SharpnessReading> GetSharpnessReadings(PointD stagePosition,
            double zTop, double zStep, int zPositions);

        /// <summary>
        /// Passed as a callback so that each z-series image is reduced to one sharpness reading.
        /// </summary>
        protected DataItems.AutoFocusBase.SharpnessReading CalculateSharpness(Scanner.Data.ImagePipelineInfo info)
        {
            return Scanner.Data.ImageProcessingUtils.GetSharpness(info);
        }

    }

    /// <summary>
    /// Takes fluorescent z-series with one filter pair and a fixed exposure.
    /// </summary>
    class SharpnessTabulatorFL : SharpnessTabulatorBase<IVectorizedSlideScanner>
    {
        private readonly ExcitedFilterPair m_reference;
        private readonly float m_exposureMilliseconds;
        internal SharpnessTabulatorFL(IVectorizedSlideScanner scanner, Scanner.Data.AcqResolution resolution,
            ExcitedFilterPair reference, float exposureMilliseconds)
            : base(scanner, resolution)
        {
            m_reference = reference;
            m_exposureMilliseconds = exposureMilliseconds;
        }

        /// <summary>Focuses with the protocol's scan resolution, the band's filter pair and its first exposure.</summary>
        internal SharpnessTabulatorFL(IVectorizedSlideScanner scanner, Scanner.Data.Protocol protocol, SpectralSegmentBasis band)
            : this(scanner, protocol.ScanResolution, band.ExcitedFilterPair, band.Exposure[0])
        {
        }

        /// <summary>
        /// The z range is passed through unchanged: zPositions steps of zStep starting at zTop.
        /// </summary>
        public override IEnumerable<DataItems.AutoFocusBase.SharpnessReading> GetSharpnessReadings(PointD stagePosition,
            double zTop, double zStep, int zPositions)
        {
            return m_scanner.TakeFluorescentZSeries(stagePosition,zTop, zStep, zPositions,
                m_resolution, m_reference, m_exposureMilliseconds, true, CalculateSharpness);
        }
        
    }

    /// <summary>
    /// Takes MSI fluorescent z-series using the spectral basis as its rules.
    /// </summary>
    class SharpnessTabulatorMsiFL : SharpnessTabulatorBase<IVectorizedSlideScanner>
    {
        private readonly SpectralSegmentRules m_reference;
        private readonly float m_exposureMilliseconds;
        internal SharpnessTabulatorMsiFL(IVectorizedSlideScanner scanner, Scanner.Data.AcqResolution resolution,
            SpectralSegmentBasis basis)
            : base (scanner, resolution)
        {
            // Only the first exposure of the basis is used for focusing.
            m_reference = basis; 
            m_exposureMilliseconds = basis.Exposure[0];
        }

        /// <summary>Focuses with the protocol's MSI resolution.</summary>
        internal SharpnessTabulatorMsiFL(IVectorizedSlideScanner scanner, Scanner.Data.Protocol protocol, SpectralSegmentBasis basis)
            : this(scanner, protocol.MsiResolution, basis)
        {
        }
        public override IEnumerable<DataItems.AutoFocusBase.SharpnessReading> GetSharpnessReadings(PointD stagePosition,
            double zTop, double zStep, int zPositions)
        {
            return m_scanner.TakeFluorescentMsiZSeries(stagePosition, zTop, zStep, zPositions,
                m_resolution, m_reference, m_exposureMilliseconds, true, CalculateSharpness);
        }
    }
}
