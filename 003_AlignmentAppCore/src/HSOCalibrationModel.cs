/*
 * Calibrates the HSO z-offset stored in ConfigHelper.HsoOffsetMicrons. After SetupForLiveView
 * places the stage over the grid slide's crosshair at z 0, CalculateHso compares an HSO reading
 * with the current stage Z, corrected for the objective offset. If the reading is within 100 µm,
 * the difference is added to the stored offset. A second reading must then fall within 30 µm,
 * after which a debug image is saved and NotifyResults is raised. Readings that fall outside
 * either range end the run through NotifyOnError.
 */
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using System;
using System.Threading;
using Mango.Tiff;
using Dralaren.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using static Lego.Data.HsoHelper;
using System.IO;

namespace AlignmentApp.Core
{
    public class HSOCalibrationModel : BaseAlignmentAppModel
    {
        public event Action<MessageForUserDto> NotifyOnError;
        public event Action<MessageForUserDto> NotifyResults;

        /// <summary>
        /// Is read once, when the instance is created, so later changes to that config value are
        /// not seen by the live-view taker.
        /// </summary>
        private readonly float _20xBrightfieldExposureMs = ConfigHelper.BrightfieldExposure10x;

        public HSOCalibrationModel(ILegoServiceScanner scanner) : base(scanner)
        {

        }

        // Take snapshots of the focus region when calculating the z-offset and can save them, as needed.
        public ILiveViewTaker<ushort[,]> BFMonoTaker
        {
            // Builds a new taker on every get, using the autofocus objective with brightfield
            // color.
            get
            {
                string key = DataUtilitiesBase.AF_OBJECTIVE_NAME;
                return  MakeBFLiveViewTaker(key, _20xBrightfieldExposureMs, ColorWheelColor.Brightfield);
            }
        }

        internal SharpnessTabulatorBF SharpnessTabulator
        {
            // Also builds a new tabulator on every get.
            get
            {
                string key = DataUtilitiesBase.AF_OBJECTIVE_NAME;
                return MakeSharpnessTabulatorBF(key, ColorWheelColor.Brightfield);
            }
        }

        public void SetupForLiveView()
        {
            int slot = ConfigHelper.SetupCarrierGridSlide;
            var region = GridSlideInfo.CrossHairLargeLocation;

            // Centres a 3000 by 2000 region on the large crosshair of the setup slide's slot
            // before moving Z to 0.
            MoveToAlignmentRegion(slot, region.ToPointD, new SizeD(3000, 2000));
            
            Scanner.MoveToZ(0);
        }

        public void CalculateHso(string saveFolder, CancellationToken token)
        {
            var offsets = DataUtilitiesBase.ObjectiveOffsetFromNominal(DataUtilitiesBase.AF_OBJECTIVE_NAME);
            // The stage's current position, with the autofocus objective's nominal offset removed,
            // is the reference against which the HSO reading is judged.
            var position = Scanner.StageInfo.CurrentPosition - offsets;

            var hsoHelper = new HsoHelper(Scanner) { ExpectedSurfaceFocusZ = position.Z };
            var hsoReading = hsoHelper.TakeHsoReading(position.XY, SweepDirection.BMinusA, token);
            var zOffsetRange = new Range<double>(position.Z - 100, position.Z + 100);

            // The first reading must be within 100 µm of the reference Z. For example, a reference
            // of 500 accepts readings from 400 to 600.
            var hsoZReadingIsCloseEnough = zOffsetRange.Contains(hsoReading.Z);
            var whyTestFailed = $"The Z reading from the HSO sensor is too far out of range={hsoReading.Z}.  The slide focus Z position={position.Z}.  The computed offset from the slit 2 is={ConfigHelper.HsoOffsetMicrons}.  The zOffsetRange=({zOffsetRange})";

            // Logs this text on every run, even when the reading passes.
            Log.TraceInformation(whyTestFailed);

            if (!hsoZReadingIsCloseEnough)
            {
                DidNotFocus(zPosition: hsoReading.Z, zOffsetRange: zOffsetRange);
                return;
            }

            //reference pt + reading (could be negative) - (axis z pos of tissue to glass slit)
            var offset = ConfigHelper.HsoOffsetMicrons;
            // Adds the error to the stored offset. For example, an offset of 50 with a reading of
            // 520 and a reference of 500 becomes 70. The new value stays stored even if the check
            // below fails.
            ConfigHelper.HsoOffsetMicrons = offset + (float)(hsoReading.Z - position.Z);
            Log.TraceInformation($"New ConfigHelper.HsoOffsetMicrons={ConfigHelper.HsoOffsetMicrons}");

            // check reading now
            hsoReading = hsoHelper.TakeHsoReading(position.XY, SweepDirection.BMinusA, token);

            // Check that the hso reading is close to the slide Z reading
            var checkZOffsetRange = new Range<double>(position.Z - 30, position.Z + 30);
            // The check after calibration is tighter, at ±30 µm around the same reference Z.
            if (!checkZOffsetRange.Contains(hsoReading.Z))
            {
                DidNotFocus(zPosition: hsoReading.Z, zOffsetRange: checkZOffsetRange);
                return;
            }

            // final debug output
            Log.TraceInformation($"HSO is={hsoReading.Z}.  Slide verify position5 is z={position.Z}.   ConfigHelper.HsoOffsetMicrons={ConfigHelper.HsoOffsetMicrons}, zOffsetRange=({checkZOffsetRange})");

            // We know that hso sensor will be taller than the slide focus sensor, so ADD to the AF sensor Z position
            double zPositionToTakeImage = hsoReading.Z + ConfigHelper.HsoOffsetMicrons + offsets.ZExtent;

            // The image Z adds the new offset and the objective's Z offset to the second reading.
            SaveImage(z: zPositionToTakeImage, saveFolder: saveFolder);

            NotifyResults?.Invoke(new MessageForUserDto($"HSO read={hsoReading.Z}. Pass. Slit 2 hso focus z-offset is " + $"({offset}) + HSO offset (difference between HSO sensor and observed slide focus sensor) is " + $"({ConfigHelper.HsoOffsetMicrons})",
                "HSO z-offset to use"));
        }

        /// <summary>
        /// Logs the message and raises NotifyOnError with it. The caller then returns without
        /// saving an image.
        /// </summary>
        private void DidNotFocus(double zPosition, Range<double> zOffsetRange)
        {
            string message = $"The hso z-offset reading was not close enough ({zPosition}) to the expected reading (+/- {zOffsetRange})";
            Log.TraceInformation(message);
            NotifyOnError(new MessageForUserDto(message, "HSO not close enough"));
        }

        private void SaveImage(double z, string saveFolder)
        {
            // These are dummy because we know that we take sharpness at the same spot all the time and don't need it for debug
            var hsoSharpnessTaker = new HsoSharpnessTaker(Scanner, DataUtilitiesBase.AF_OBJECTIVE_NAME);
            var currentPos = Scanner.StageInfo.CurrentPosition;

            var pos = new PointD_3D(currentPos.XY, z);

            var image = hsoSharpnessTaker.TakeSingleTargetImage(pos);

            // Names the TIFF with a timestamp to the second, so runs within the same second share
            // a path. It is written with no note and no spatial reference.
            string path = Path.Combine(saveFolder, "hsoDebug_" + LegoUtil.GetCurrentTimestampWithSeconds + ".tif");
            string imageNote = null;
            Support.SpatialReference spatialref = null;
            Support.Write(image, path, imageNote, spatialref);
        }
    }
}
