using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Mango.Serialization;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using Scanner.Hardware;

namespace AlignmentApp.Core
{
    public class StageCoordinatesModel : BaseAlignmentAppModel
    {
        internal const int XY_OFFSET_TOLERANCE_MICRONS = 1000;
        internal const int WFOV_OFFSET_TOLERANCE_MICRONS = 500;

        internal const string REJECTED = "REJECTED";
        internal const string ACCEPTED = "ACCEPTED";

        List<string> _rejectedImages;   //  Saved so they can be renamed if accepted
        PointD_3D _offset4X;              //  Absolute coordinates keeping track of offset
        PointD _wfovOffset;               //  Absolute coordinates keeping track of offset
        ColorWheelColor _colorWheelColor;

        public StageCoordinatesModel(ILegoServiceScanner scanner)
            : base(scanner)
        {
            _rejectedImages = new List<String>();
        }

        public Size MarginSize => new Size(50, 50);
        public PointD_3D XY4XOffset
        {
            get
            {
                return _offset4X;
            }
            set
            {
                _offset4X = value;
            }
        }
        public PointD WFOVOffset
        {
            get
            {
                return _wfovOffset;
            }
            set
            {
                _wfovOffset = value;
            }
        }
        public List<String> SaveImageFilenames
        {
            get { return _rejectedImages; }

        }

        public PointD NominalFiducialPositionInUserCoordinates()
        {

            var nominalPoint = StageRegionDefaults.AlignmentFiducialNominalOrigin;  // In absolute coordinates
            var matchedRegionWithOrigin = Scanner.GetStageRegionWithOrigin(StageRegionType.AlignmentFiducialReflectiveRegion);
            // The nominal origin and the region origin are both absolute, so their difference is
            // the fiducial position in user coordinates relative to the region.
            var matchedStageOrigin = matchedRegionWithOrigin.RegionStageOrigin;      // In absolute coordinates

            // Make nominal position relative, as this point is also reported as a User coordinates
            return new PointD(nominalPoint - matchedStageOrigin.ToSize());

        }

        public void ResetEditor(PointD defaultPoint)
        {
            var defaultRegionCenter = defaultPoint;
            // The 4x offset starts as the negated default point with Z at 0. Added back to that
            // point in MoveStageToAlignPosition, it gives 0,0 until the user adjusts it.
            _offset4X = new PointD_3D(defaultRegionCenter * -1d, 0);
            // The WFOV offset starts equal to the 4x XY offset, so the two begin with a difference
            // of zero.
            _wfovOffset = _offset4X.XY;
            _rejectedImages.Clear();
        }

        public void MoveStageToCenter(PointD defaultPoint)
        {
            // Part one:  Move the stage to the appropriate region. get ready to snap

            // Snap does everything up to 4x, including setup and RA1 validation
            StageRegionUtilities.MoveToRegionCenter(Scanner, StageRegionType.AlignmentFiducialReflectiveRegion);

            // Part two:  move stage to absolute coordinates relative to region center, set z height
            // Ready for 4x

            // As per Mango:  In the purely reflective case, when there is no region size or region stage origin loaded, all 
            // calculations refer to the region reflective origin. IE, point x,y is relative to (0,0) == region origin
            var center = defaultPoint;
            // Z is set to 0 here, but MoveStageToAlignPosition later moves to the stored 4x Z.
            Scanner.MoveToXYZ(new PointD_3D(center, 0));   // Move to an absolute position relative to the default, which should be region center
        }

        public void MoveStageToAlignPosition(PointD defaultPoint)
        {
            var center = defaultPoint;
            Scanner.MoveToXY(center + _offset4X.ToSizeD);       // Move x/y
            Scanner.MoveToZ(_offset4X.Z);                       // Move z
        }

        public ILiveViewTaker<ushort[,]> CreateReflectiveLiveViewTaker()
        {
            return Scanner.ReflectiveMonoInPlaceTaker("", 20f, _colorWheelColor);
        }

        public ILiveViewTaker<ushort[,]> CreateWfLiveViewTaker(PointD defaultPoint)
        {
            // Move stage to current absolute position, calculated by
            //   defaultPoint + _wfovOffset.ToSize()
            //   _offset4X.Z
            Scanner.MoveToXY(defaultPoint + _wfovOffset.ToSizeD);       // Move x/y
            // WFOV reuses the Z of the 4x offset, because only XY is kept separately for WFOV.
            Scanner.MoveToZ(_offset4X.Z);                               // Move z
            return Scanner.ReflectiveWFOVMonoInPlaceTaker(20f, _colorWheelColor);
        }

        // Returns a list of configured regions where each region has had the _offset4X translated in X and Y	  
        public IEnumerable<StageRegionWithOrigin> ApplyOffsetsToStageRegions()
        {
            // Each region's origin in this collection is modified in place, and the same
            // collection is returned.
            var result = StageRegionDefaults.StageRegionsWithOrigins;

            // There's some wonkiness since Mango's returned values are circular (slightly) so to make it do what we 
            // want we have to introduce some absolutes
            //
            // Base is original regions
            // Apply the offset to the "current" region to get the added amount, q.so roll along with current x,y coordinates
            foreach (StageRegionWithOrigin stageRegionWithOrigin in result)
            {
                var origStagePoint = new PointD(stageRegionWithOrigin.RegionStageOrigin);
                var added = _offset4X.XY;
                // Every region is shifted by the same 4x XY offset. The WFOV offset is not applied
                // here.
                var current = origStagePoint + added.ToSizeD;
                stageRegionWithOrigin.RegionStageOrigin = current.ToPoint;
            }

            return result;
        }

        public void SaveStageRegions(IEnumerable<StageRegionWithOrigin> stageRegions)
        {
            // Create a copy so the stage gets exactly what was passed in
            var scanHelper = stageRegions.Select(cfg => (StageRegionWithOrigin)Serializer.DeepCopyOf(cfg)).ToArray();
            // The stage receives deep copies, so later edits to the caller's regions do not reach
            // the stage configuration.
            Scanner.SetRegionWithOrigins(scanHelper.ToList());

            // To actually save them, we call SetRegions followed by SaveStageConfiguration
            // Save them to disk so that they are permanent.  Stage configuration is where they are stored
            Scanner.SaveStageConfiguration(ConfigHelperBase.HardwareFolder);
        }

        public void RenameImagesToAccepted()
        {
            foreach (var imagePath in _rejectedImages)
            {
                var acceptedFilename = Path.GetFileName(imagePath).Replace(REJECTED, ACCEPTED);
                var acceptedPath = Path.Combine(Path.GetDirectoryName(imagePath), acceptedFilename);
                try
                {
                    // A failed rename is only logged and the loop moves on, so some files may be
                    // renamed while others keep the rejected prefix.
                    File.Move(imagePath, acceptedPath);
                }
                catch (Exception e)
                {
                    Log.TraceError($"Could not rename file {imagePath} to {acceptedPath}:Error was ", e);
                }
            }
        }

        // Returns true if the offsets are okay else false
        public bool ReportOnCoordinateOffsets(out string msg)
        {
            bool result;
            // This is the WFOV offset minus the 4x offset, so only the disagreement between the
            // two views is tested against the tolerance.
            PointD differenceFromCurrentRA2Offsets = _wfovOffset - _offset4X.XY.ToSizeD;
            Point p = differenceFromCurrentRA2Offsets.ToPoint;
            // The rectangle is 1000 wide and high starting at -500, so it spans -500 to +499.
            // Rectangle.Contains excludes the right and bottom edges.
            Rectangle allowedOffsetMicrons = new Rectangle(-WFOV_OFFSET_TOLERANCE_MICRONS, -WFOV_OFFSET_TOLERANCE_MICRONS, XY_OFFSET_TOLERANCE_MICRONS, XY_OFFSET_TOLERANCE_MICRONS);

            msg = $"Offset required to center target:  X = {_offset4X.XY.ToPoint}{Environment.NewLine}" +
                $"Offset required to center using WFOV:  X = {p}";
            Log.TraceInformation("");
            Log.TraceInformation($"Recommending for 4x Offset (µm) {_offset4X.XY.ToPoint}");
            Log.TraceInformation($"Difference with current WFOV Offset (µm) {p}");
            result = allowedOffsetMicrons.Contains(p);

            return result;
        }

        public bool CheckStageLimit(List<StageRegionWithOrigin> configuredRegions, out string whyNot)
        {
            StageLimitChecker checker = new StageLimitChecker(Scanner);
            return checker.CanVisitRegionLimits(configuredRegions, MarginSize, out whyNot);
        }
    }
}
