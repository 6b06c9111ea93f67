/*
 * Keeps one remembered stage position per slide and wraps the slide scanner with helpers for live
 * view, sharpness tabulation, autoexposure, exposure edits and snapshots, all driven by the
 * current Protocol. The constructor seeds slides 0 to 3 at the center of their slide regions' user
 * limits. CacheCurrentSlidePosition and ParkScannerSafely store the live stage position, fitted
 * into the current slide's limits, under CurrentSlide. MoveToCurrentSlide later goes to the slide
 * center and then to that stored point. CurrentSlide must therefore be set before caching or
 * moving, and exposure edits flow from UpdateExposureTime into SetExposures, which swaps in a new
 * band list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Mango.Data;
using FenteRia;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Acquisition;
using Scanner.Hardware;
using Lego.Acquisition;
using Lego.Util;
using System.IO;
using System;

namespace Lego.Core
{
    public class SnapshotsModel
    { 
        public const string SHUTTER_OPEN_STRING = "Open Shutter";
        public const string SHUTTER_CLOSE_STRING = "Close Shutter";
         
        /// <summary>
        /// Keyed by slide index; Z comes from the stage when caching, or 0 when seeded by the
        /// constructor.
        /// </summary>
        private Dictionary<int, PointD_3D> _parkedLocations = new Dictionary<int, PointD_3D>();

        private ILegoSlideScanner _scanner;

        public SnapshotsModel(ILegoSlideScanner scanner, Protocol protocol)
        {
            CurrentSlide = 0;
            _parkedLocations = new Dictionary<int, PointD_3D>();
            Protocol = protocol;
            _SetScanner(scanner);
            PostProcessingExecPath = string.Empty;
            // Slide i uses the i-th region after the first slide region. For example, if that
            // first index is 5, slide 2 reads Regions[7], so at least four consecutive slide
            // regions are expected.
            for (int i = 0; i < 4; i++)
            {
                // Our CurrentSlide get set to 0 by default. However, the default behavior needed is for the initialized park point to be the center of the slide
                int idx = _Scanner.IndexOfFirstRegion(StageRegionType.Slide) + i;
                StageRegion slideRegion = scanner.StageInfo.Regions[idx];
                _parkedLocations[i] = new PointD_3D(slideRegion.UserLimits.Center(), 0);
            }
        }
        private ILegoSlideScanner _Scanner { get { return _scanner; } }
        private void _SetScanner(ILegoSlideScanner scanner) => _scanner = scanner;

        protected string PostProcessingExecPath { get; set; }


        public int CurrentSlide { get; set; }

        public Protocol Protocol { get; set; }

        public void ParkScannerSafely()
        {
            // The position is recorded before parking because parking moves the stage away from
            // it.
            _parkedLocations[CurrentSlide] = _AdjustCurrentPosFromIdToSlideArea(); // adjust current position to be most recent current true locatiion of slide 
            _Scanner.ParkSafelyAtLoadPoint();
        }
         
        public ILiveViewTaker<ushort[,]> CreateFLLiveViewTaker(ExcitedFilterPair filterPair)
        {
            if (Protocol == null)
                return null;
            var objective = Protocol.ScanObjective;
            var exposures = Protocol.ScanBands;
            // Uses the first exposure of the scan band whose filter pair ID matches the requested
            // pair.
            var exposure = exposures.FirstOrDefault(x => x.ExcitedFilterPair.IDString == filterPair.IDString).Exposure.First();
            var color = Protocol.WholeScanColors[filterPair.IDString];
            return _Scanner.FLImageInPlaceTaker(Protocol.ScanResolution, filterPair, exposure, false);
        }

        internal SharpnessTabulatorFL CreateFLSharpnessTabulator(ExcitedFilterPair exPair)
        {
            var exposures = Protocol.ScanBands;
            var exposure = exposures.FirstOrDefault(x => x.ExcitedFilterPair.IDString == exPair.IDString).Exposure.First();
            return new SharpnessTabulatorFL(_Scanner, this.Protocol.ScanResolution, exPair, exposure);
        } 

        public virtual float Autoexpose(ExcitedFilterPair filterPair, out string errorMsg)
        {
            float exposure = float.NaN;
            try
            {
                errorMsg = null;
                byte binning = this.Protocol.ScanResolution.Binning;
                string magSetting = this.Protocol.ScanObjective;
                // The cap is a quarter scaled down by the fluorescence margin; for example, a
                // margin of 0.2 gives 0.25 × 0.8 = 0.2.
                float? maxExposure = (float)(0.25 * (1-DataUtilitiesBase.ExposureMarginFL));
                AutoExposeWholeSlideTask autoExpose = new AutoExposeWholeSlideTask(_Scanner, magSetting, binning, filterPair, maxExposure);
                // Runs with a fresh token that is never cancelled. If anything throws, the method
                // returns NaN with the exception message; otherwise errorMsg is null.
                autoExpose.Process(new System.Threading.CancellationToken(), 0);
                exposure = autoExpose.Exposure;
            }
            catch (Exception ex)
            {
                Log.TraceError("(SnapshotsModel.Autoexpose) error getting Autoexpose.", ex);
                errorMsg = ex.Message;
            }
            return exposure;
        }

        public void CacheCurrentSlidePosition()
        {
            _parkedLocations[CurrentSlide] = _AdjustCurrentPosFromIdToSlideArea(); // adjust current position to be most recent current true locatiion of slide 
             
        }
        public void MoveToCurrentSlide()
        {
            _Scanner.MoveToSlideCenter(CurrentSlide, Protocol.ImagingMode);
            // Throws KeyNotFoundException if CurrentSlide was neither seeded nor cached.
            var previousPark = _parkedLocations[CurrentSlide];
            _Scanner.MoveToXYZ(previousPark);
        }

        public void UpdateExposureTime(string filterName, float expTimeMs)
        {
            SpectralSegmentBasis seg = Protocol.ScanBands.FirstOrDefault(s => s.PublicName == filterName);
            // Returns early only when the band has exactly one exposure equal to the new value.
            // Otherwise the edited band and every other band's first exposure are gathered by
            // PublicName.
            if (seg.Exposure.Length == 1)
                if (seg.Exposure[0] == expTimeMs)
                    return;
            seg.SetExposure(expTimeMs);
            var expDict = new Dictionary<string, float>();
            foreach (var band in Protocol.ScanBands)
                expDict.Add(band.PublicName, band.Exposure[0]);
            // SetExposures matches these keys against ExcitedFilterPair.ExcitedBand, not
            // PublicName.
            SetExposures(expDict);
        }

        public void SetExposures(Dictionary<string, float> expDict)
        {
            SpectralSegmentBasis cloneSeg = default;
            List<SpectralSegmentBasis> exposures = new List<SpectralSegmentBasis>();
            foreach (var seg in Protocol.ScanBands)
            {
                // The segments are copied so that the edits below touch only the copies; the
                // Protocol keeps its old list until the assignment at the end.
                cloneSeg = seg; // DeepCopy
                exposures.Add(cloneSeg.DeepCopy());
            }
            foreach (var exp in expDict.Keys)
            {
                SpectralSegmentBasis seg = exposures.FirstOrDefault(s => s.ExcitedFilterPair.ExcitedBand == exp);
                seg.SetExposure(expDict[exp]); 
            }
            // The whole band list is replaced at once, so any code still holding the old list
            // keeps the old exposures.
            Protocol.ScanBands = exposures;
        }

        public virtual void TakeSnapshot(SnapshotDto dto)
        {
            SnapshotTaskItem item = CreateSnapshotTaskItem(dto);
            // An existing file at the target path is removed before capture.
            if (File.Exists(item.SnapToPath))
                File.Delete(item.SnapToPath);
            var snapshotTaker = CreateSnapshotTaker(item, dto.Use3x3Grid);
            snapshotTaker.Process(new CancellationToken(), 100);
        }

        public SnapshotTaskItem CreateSnapshotTaskItem(SnapshotDto dto)
        { 
            return new SnapshotTaskItem()
            {
                Protocol = Protocol, 
                Task = TaskType.Snapshot,
                StudyName = dto.Study,
                SequenceNumber = Int32.Parse(dto.SequenceNumber),
                SlideId = dto.Filename,
            };
        }

        internal SnapshotTaker CreateSnapshotTaker(SnapshotTaskItem item, bool use3x3Grid)
        {
            // Each taker gets its own new byte ArrayPool and images with the protocol's focus
            // band.
            SnapshotTaker snapper = new SnapshotTaker(_Scanner, item, Protocol.ScanFocusBand, new ArrayPool<byte>());
            snapper.Take3x3Grid = use3x3Grid;
            return snapper;
        }

        /// <summary>
        /// Reads the live stage position, fits its XY into the current slide's user limits with
        /// FitWithin, and keeps the stage's true Z.
        /// </summary>
        private PointD_3D _AdjustCurrentPosFromIdToSlideArea()
        {
            int idxSlideRegion = _Scanner.IndexOfFirstRegion(StageRegionType.Slide) + CurrentSlide;
            var slideRegion = _Scanner.StageInfo.Regions[idxSlideRegion];
            var trueStagePos = _Scanner.StageInfo.CurrentPosition;
            Log.TraceDebug($"(SnapshotsModel._AdjustCurrentPosFromLoadToSlideArea) true stage position xy = {trueStagePos.XY.ToString()}");

            var keyStonePos = trueStagePos.XY.ToPoint.FitWithin(slideRegion.UserLimits); 
            Log.TraceDebug($"(SnapshotsModel._AdjustCurrentPosFromLoadToSlideArea) keyStonePos = {keyStonePos}");

            return new PointD_3D(keyStonePos.X, keyStonePos.Y, trueStagePos.Z); 
        }
    }
}
