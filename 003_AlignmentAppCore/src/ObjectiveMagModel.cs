/*
 * Measures the real magnification of each brightfield objective and stores the results in the
 * scope's objective store. The caller must call Reset, then save a stage location for each
 * objective with SaveLocations, before CalculateObjectiveMags can move to those locations. For
 * each objective, CalculateObjectiveMags sets up live view and moves to the checkerboard region.
 * It then goes to the saved location, autofocuses and records the refocused position. Next it
 * takes three offset images, has ObjectiveMagCalculator grade them, and collects the result in
 * m_calculatedMags. Per-objective warnings and errors go out through
 * NotifyAboutMagCalculationError, and SaveMags later writes the collected values back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Drawing;
using FenteRia;
using Cyvirel.ImageMath;
using Lego.Data;
using Lego.Acquisition;
using Mango.Data;
using Lego.Util;
using Scanner.Hardware;
using Scanner.Data;
using System.Threading;
using Dralaren.Acquisition;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Class <c>ObjectiveMagModel</c> encapsulates the business logic of calculating the
    /// objectives magnifications.
    /// </summary>
    public class ObjectiveMagModel : BaseAlignmentAppModel
    {
        public ObjectiveMagModel(ILegoServiceScanner scanner) : base(scanner) { }

        #region fields

        /// <summary>
        /// Backing delegate for the event; it is invoked with ?. so having no subscribers is
        /// allowed.
        /// </summary>
        private Action<MessageForUserDto> m_notifyAboutMagCalculationError;
        /// <summary>
        ///  Delegate to obtain messages sent to the main alignment app (AlignmentModel) from within a thread.
        /// </summary>
        public event Action<MessageForUserDto> NotifyAboutMagCalculationError
        {
            add { m_notifyAboutMagCalculationError += value; }
            remove { m_notifyAboutMagCalculationError -= value; }
        }

        /// <summary>
        /// Z height that SetupBrightfieldForObjective moves to. It is captured by UpdateCurrentZ
        /// and zeroed by Reset.
        /// </summary>
        private double bfFocusZ;
        /// <summary>
        /// Replaced on every SetupBrightfieldForObjective call, so it reflects the last objective
        /// set up.
        /// </summary>
        private ILiveViewTaker<UInt16[,]> bfLiveViewTaker;
        /// <summary>
        /// Brightfield live-view taker
        /// </summary>
        public ILiveViewTaker<UInt16[,]> BFLiveViewTaker
        {
            get { return bfLiveViewTaker; }
            private set { bfLiveViewTaker = value; }
        }

        /// <summary>
        /// Replaced on every setup. FocusBrightfieldImage builds its own separate tabulator instead
        /// of reading this one.
        /// </summary>
        private SharpnessTabulatorBF sharpnessTabulator;
        /// <summary>
        /// Sharpness tabulator
        /// </summary>
        internal SharpnessTabulatorBF SharpnessTabulator
        {
            get { return sharpnessTabulator; }
            private set { sharpnessTabulator = value; }
        }

        #endregion fields

        #region methods

        /// <summary>
        /// Check if the objective magnification calculation setup is satisfied.
        /// </summary>
        /// <param name="msgDto">The <paramref name="msgDto"/>.</param>
        /// <returns><c>true</c> if it is satisfied or <c>false</c> if not.</returns>

        public bool IsSetUp(out MessageForUserDto msgDto)
        {
            msgDto = null;
            // A null or disconnected scanner is reported before any objective lookup, which would
            // otherwise dereference Scanner.
            if ((this.Scanner == null) || (!this.Scanner.IsConnected))
            {
                msgDto = new MessageForUserDto(Localizer.ConnectToHardware, Localizer.Error);
                return false;
            }

            // The match is an exact comparison against the localized objective name.
            bool has10X = this.Scanner.ScopeInfo.Objectives.Any(z => z.Name.Equals(Localizer.TenX));

            bool missing20XLWD = false;
            // The 20x LWD objective is only required when IsScantrex is set, matching the extra
            // pass in CalculateObjectiveMags.
            if (ConfigHelper.IsScantrex)
                missing20XLWD = !this.Scanner.ScopeInfo.Objectives.Any(z => z.Name.Equals(Localizer.TwentyXLWD));

            bool objMissing = !has10X || missing20XLWD;
            if (objMissing)
            {
                string msg = string.Empty;
                // Each missing name gets ", " appended. With both missing, msg is TenX + ", " +
                // TwentyXLWD + ", ", and Trim then strips only the final space.
                msg += has10X ? string.Empty : Localizer.TenX + ", ";
                msg += missing20XLWD ? Localizer.TwentyXLWD + ", " : string.Empty;

                var summary = Localizer.MagsAreMissing + msg.Trim();
                msgDto = new MessageForUserDto(summary, Localizer.Error);
            }

            return has10X && !missing20XLWD;
        }

        /// <summary>
        /// Reset the objective magnification calculator model.
        /// </summary>
        public void Reset()
        {
            bfFocusZ = 0;
            // A fresh dictionary discards every saved location. SaveLocations needs this to have
            // run at least once, since the field starts as null.
            m_savedLocations = new Dictionary<string, PointD_3D>();
        }

        /// <summary>
        /// To save locations of objectives
        /// </summary>
        public void SaveLocations()
        {
            // Keyed by the current objective name, so saving again for the same objective
            // overwrites the earlier position.
            if (!m_savedLocations.ContainsKey(this.Scanner.ScopeInfo.CurrentObjective.Name))
                m_savedLocations.Add(this.Scanner.ScopeInfo.CurrentObjective.Name, this.Scanner.StageInfo.CurrentPosition);
            else
                m_savedLocations[this.Scanner.ScopeInfo.CurrentObjective.Name] = this.Scanner.StageInfo.CurrentPosition;
        }
        /// <summary>
        /// Updates the current Z-Position
        /// </summary>
        public void UpdateCurrentZ()
        {
            PointD_3D pt = this.Scanner.StageInfo.CurrentPosition;

            // A Z below -1000 is replaced by 0, so the next setup moves to Z 0 instead of that
            // reading.
            this.bfFocusZ = pt.Z < -1000 ? 0 : this.Scanner.StageInfo.CurrentPosition.Z;
        }

        /// <summary>
        /// Each setup method picks a checkerboard, carrier and exposure. 4x uses checkerboard 3,
        /// 10x uses 2, and both 20x variants use 1; only the LWD one uses its own carrier.
        /// </summary>
        public void SetupForFourX()
        {
            SizeD nominalLocationOfCheckerboard3 = GridSlideInfo.CheckerBoard3Location;
            this.SetupBrightfieldForObjective(
                Localizer.FourX,                 // objective name
                ConfigHelper.SetupCarrierGridSlide,      // carrier id
                nominalLocationOfCheckerboard3.ToPointD,   // nominal location
                ConfigHelper.BrightfieldExposure4x);     // matching exposure
        }

        public void SetupForTenX()
        {
            SizeD nominalLocationOfCheckerboard2 = GridSlideInfo.CheckerBoard2Location;
            this.SetupBrightfieldForObjective(
                Localizer.TenX,
                ConfigHelper.SetupCarrierGridSlide,
                nominalLocationOfCheckerboard2.ToPointD,
                ConfigHelper.BrightfieldExposure10x);
        }

        public void SetupForTwentyX()
        {
            SizeD nominalLocationOfCheckerboard1 = GridSlideInfo.CheckerBoard1Location;
            this.SetupBrightfieldForObjective(
                Localizer.TwentyX,
                ConfigHelper.SetupCarrierGridSlide,
                nominalLocationOfCheckerboard1.ToPointD,
                ConfigHelper.BrightfieldExposure20x);
        }

        public void SetupForTwentyXLWD()
        {
            SizeD nominalLocationOfCheckerboard1 = GridSlideInfo.CheckerBoard1Location;
            this.SetupBrightfieldForObjective(
                Localizer.TwentyXLWD,
                ConfigHelper.SetupCarrierLWDGridSlide,
                nominalLocationOfCheckerboard1.ToPointD,
                ConfigHelper.BrightfieldExposure20xLWD);
        }

        /// <summary>
        /// Calculates the objective magnifications.
        /// </summary>
        /// <param name="cancelToken">The cancel token.</param>
        /// <returns><c>true</c> if result is success otherwise <c>false</c>.</returns>
        public bool CalculateObjectiveMags(CancellationToken cancelToken)
        {
            // Recreated on each run because CalculateAndStoreMags uses Add, which would fail on a
            // name left over from an earlier run.
            m_calculatedMags = new Dictionary<string, double>();

            // Setup ends at bfFocusZ in the checkerboard region. The following MoveToXYZ then
            // overrides that with the saved location, which must exist or the indexer throws
            // outside any catch.
            SetupForFourX();
            // Now the brightfield imaging is set-up for the mag calculation at 4x
            this.Scanner.MoveToXYZ(m_savedLocations[Localizer.FourX]);
            // The refocused position replaces the saved one, so later runs and the image positions
            // start from the new focus.
            this.FocusBrightfieldImage(Localizer.FourX, cancelToken);
            // added to handle the calibration coming into this being out of focus by as much as 30 microns
            m_savedLocations[Localizer.FourX] = this.Scanner.StageInfo.CurrentPosition;

            // If focusing leaves Z unchanged, the stored location matches the earlier one and the
            // three images are taken around it.
            bool success = CalculateAndStoreMags(m_savedLocations[Localizer.FourX], out MessageForUserDto msgDto);
            if (msgDto != null)
                m_notifyAboutMagCalculationError?.Invoke(msgDto);

            SetupForTenX();
            // Now the brightfield imaging is set-up for the mag calculation at 10x
            this.Scanner.MoveToXYZ(m_savedLocations[Localizer.TenX]);
            this.FocusBrightfieldImage(Localizer.TenX, cancelToken);
            // added to handle the calibration coming into this being out of focus by as much as 30 microns
            m_savedLocations[Localizer.TenX] = this.Scanner.StageInfo.CurrentPosition;
            // For bool, &= evaluates both sides, so every objective is still measured after a
            // failure, but any false makes the overall result false.
            success &= CalculateAndStoreMags(m_savedLocations[Localizer.TenX], out msgDto);
            // A message can come back on success too, such as a Marginal warning.
            if (msgDto != null)
                m_notifyAboutMagCalculationError?.Invoke(msgDto);

            SetupForTwentyX();
            // Now the brightfield imaging is set-up for the mag calculation at 20x
            this.Scanner.MoveToXYZ(m_savedLocations[Localizer.TwentyX]);
            this.FocusBrightfieldImage(Localizer.TwentyX, cancelToken);
            // added to handle the calibration coming into this being out of focus by as much as 30 microns
            m_savedLocations[Localizer.TwentyX] = this.Scanner.StageInfo.CurrentPosition;
            success &= CalculateAndStoreMags(m_savedLocations[Localizer.TwentyX], out msgDto);
            if (msgDto != null)
                m_notifyAboutMagCalculationError?.Invoke(msgDto);

            if (ConfigHelper.IsScantrex)
            {
                SetupForTwentyXLWD();
                // Now the brightfield imaging is set-up for the mag calculation at 20xLWD
                this.Scanner.MoveToXYZ(m_savedLocations[Localizer.TwentyXLWD]);
                this.FocusBrightfieldImage(Localizer.TwentyXLWD, cancelToken);
                // added to handle the calibration coming into this being out of focus by as much as 30 microns
                m_savedLocations[Localizer.TwentyXLWD] = this.Scanner.StageInfo.CurrentPosition;
                success &= CalculateAndStoreMags(m_savedLocations[Localizer.TwentyXLWD], out msgDto);
                if (msgDto != null)
                    m_notifyAboutMagCalculationError?.Invoke(msgDto);
            }
            return success;
        }

        /// <summary>
        /// Needs CalculateObjectiveMags to have run, since m_calculatedMags is null before that. It
        /// shows the objective's stored ActualMag next to the newly calculated value.
        /// </summary>
        public List<string> GetMagsForDisplay()
        {
            var names = new List<string>();
            foreach (var name in m_calculatedMags.Keys)
            {
                names.Add(string.Format(Localizer.FormatMagNameMagCalcResults,
                                name, this.Scanner.ScopeInfo.GetObjectiveByName(name).ActualMag,
                                m_calculatedMags[name]));
            }

            return names;
        }

        public void SaveMags()
        {
            // Find returns the first objective with the matching name. Values are narrowed to
            // float, and the store is saved once after the loop.
            Mango.Data.ObjectiveStore os = (this.Scanner.ScopeInfo as Scope).ObjectiveStore;
            foreach (var objectiveName in m_calculatedMags.Keys)
            {
                os.AllItems.Find(obj => obj.Name == objectiveName).ActualMag = (float)m_calculatedMags[objectiveName];
                Log.TraceInformation(string.Format(Localizer.FormatObjectiveCalculatedMag, objectiveName, m_calculatedMags[objectiveName]));
            }
            os.Save();
        }

        #region private

        /// <summary>
        /// Setup the system to do measurement.
        /// </summary>
        private void SetupBrightfieldForObjective(string objectiveName, int carrierId, PointD location, float exposureInMilliseconds)
        {
            // Moves to the alignment region for the given carrier and nominal checkerboard
            // location, before live view and focus are prepared.
            this.MoveToAlignmentRegion(carrierId, location, new SizeD(3000, 2000));

            // BF live-view
            this.BFLiveViewTaker = this.MakeBFLiveViewTaker(objectiveName, exposureInMilliseconds, ColorWheelColor.Blank);

            // BF sharpness tabulator for auto-focusing
            this.SharpnessTabulator = this.MakeSharpnessTabulatorBF(objectiveName, ColorWheelColor.Blank);

            // Z is set last, after the region move, so the stage ends at the remembered focus
            // height.
            this.Scanner.MoveToZ(this.bfFocusZ);
        }

        /// <summary>
        /// Focuses the brightfield image.
        /// </summary>
        /// <param name="objectiveName">Name of the objective.</param>
        /// <param name="cancelToken">The cancel token.</param>
        /// <exception cref="System.ArgumentException">Unknown objective: + objectiveName</exception>
        private void FocusBrightfieldImage(string objectiveName, CancellationToken cancelToken)
        {
            var resolutionForLivViewBF = new AcqResolution(objectiveName, 20, 1);
            var blank = ColorWheelColor.Blank;
            var sharpnessTabulator = (AutoFocusBase.ITabulateSharpnesses)new SharpnessTabulatorBF(this.Scanner, resolutionForLivViewBF, blank.ToString());
            var spotAutoFocuser = new SpotAutoFocuser(sharpnessTabulator);


            // Both 20x variants share one focus step, and any other objective name throws.
            double focusStep;
            if (objectiveName == Localizer.FourX)
                focusStep = ConfigHelperBase.FocusStep4x;
            else if (objectiveName == Localizer.TenX)
                focusStep = ConfigHelperBase.FocusStep10x;
            else if (objectiveName == Localizer.TwentyX || objectiveName == Localizer.TwentyXLWD)
                focusStep = ConfigHelperBase.FocusStep20x;

            else
                throw new ArgumentException("Unknown objective: " + objectiveName);

            PointD_3D currentLoc = this.Scanner.StageInfo.CurrentPosition;
            // The second argument is eight times the step. For example, a step of 2 gives 16, with
            // the step itself passed last.
            spotAutoFocuser.SetupForProcessing(currentLoc, focusStep * 8, EImagingMode.im_Brightfield, focusStep);

            spotAutoFocuser.Process(cancelToken);

            // Only Z is taken from the focuser's reading; X and Y stay where focusing started.
            currentLoc = new PointD_3D(currentLoc.XY, spotAutoFocuser.Reading.Z);
            this.Scanner.MoveToXYZ(currentLoc);
        }

        private bool CalculateAndStoreMags(PointD_3D focusedLoc, out MessageForUserDto msgDto)
        {
            msgDto = null;

            // The images and result use whatever objective the scope reports as current, not a
            // name passed in.
            Objective obj = this.Scanner.ScopeInfo.CurrentObjective;
            bool ret = false;
            string msgToWrite;
            MagCalculationResult magCalcResult;

            try
            {
                // calculate approximate size (in mm) that each WSI takes
                SizeD sizeInMmApprox = this.Scanner.Get_MPP(obj.Name) * (double)obj.ActualMag / obj.NominalMag;
                SizeD approxImageSize = sizeInMmApprox * this.Scanner.VirtualSensorPatch.Size;

                // three positions are needed: the focused loc + loc translated in X + loc translated in Y
                double dX = approxImageSize.Width * 2 / 3;
                var locX = new PointD_3D(focusedLoc.X + dX, focusedLoc.Y, focusedLoc.Z);
                double dY = approxImageSize.Height * 2 / 3;
                var locY = new PointD_3D(focusedLoc.X, focusedLoc.Y + dY, focusedLoc.Z);
                var borderDetectorPoints = new List<PointD_3D>() { focusedLoc, locX, locY };

                // The callback captures index and advances it, so callbacks must arrive in point
                // order. The first move happens here, and each callback moves on to the next
                // point.
                int index = 0;
                this.Scanner.MoveToXYZ(borderDetectorPoints[index]);
                Thread.Sleep(1 * 1000); // waits for the new XYZ position to settle
                Func<ImagePipelineInfo, MonoImageWithExtent<UInt16>> process =
                    (info) =>
                    {
                        UInt16[,] image = null;
                        Cyvirel.ImageMath.General.FromNative(ref image, info.Image, info.ImageSize);

                        var imageSize = sizeInMmApprox * info.ImageSize;
                        // Each extent is centred on its point with a size from the real image, so
                        // the extent offsets equal dX and dY exactly.
                        var extent = DataExtensionHelper.RectangleOnCenter(borderDetectorPoints[index++].XY, imageSize);
                        Log.TraceDebug("Calculated Extent", extent);
                        if (index < borderDetectorPoints.Count)
                        {
                            this.Scanner.MoveToXYZ(borderDetectorPoints[index]);
                            Thread.Sleep(1 * 1000); // waits for the new XYZ position to settle
                        }
                        return new MonoImageWithExtent<UInt16>() { Image = image, Extent = extent };
                    };

                // The images come back in point order, so indexes 0, 1 and 2 are the base,
                // X-shifted and Y-shifted images.
                List<MonoImageWithExtent<UInt16>> images = this.Scanner.TakeBFMonoImages<MonoImageWithExtent<UInt16>>(
                    borderDetectorPoints, obj.Name, ColorWheelColor.Blank, Rectangle.Empty, 1, process);
                MonoImageWithExtent<UInt16> baseImage = images[0];
                MonoImageWithExtent<UInt16> shiftedXImage = images[1];
                MonoImageWithExtent<UInt16> shiftedYImage = images[2];

                // Locate and save the mag images
                string folder = Lego.Util.LegoUtil.MakeSaveFolder(@"temp\objective_mag_images");
                DirectoryUtils.ValidateFolder(folder);
                string ts = Lego.Util.LegoUtil.GetCurrentTimestampWithSeconds;
                string tiffPath = Path.Combine(folder, string.Format("{0}_{1}_image.tif", obj.Name, ts));
                Mango.Tiff.Support.Write(baseImage.Image, tiffPath, null, null);
                tiffPath = Path.Combine(folder, string.Format("{0}_{1}_shiftedX.tif", obj.Name, ts));
                Mango.Tiff.Support.Write(shiftedXImage.Image, tiffPath, null, null);
                tiffPath = Path.Combine(folder, string.Format("{0}_{1}_shiftedY.tif", obj.Name, ts));
                Mango.Tiff.Support.Write(shiftedYImage.Image, tiffPath, null, null);

                magCalcResult = ObjectiveMagCalculator.Calculate(this.Scanner, baseImage, shiftedXImage, shiftedYImage, obj);
                // The result is stored before the status check, so even an excessive X/Y mismatch
                // is kept and later written by SaveMags. A duplicate name makes Add throw into the
                // catch.
                m_calculatedMags.Add(obj.Name, magCalcResult.ActualMeanMagnification);
                var checkedX = magCalcResult.ActualMagnificationX.ToString("0.00");
                var checkedY = magCalcResult.ActualMagnificationY.ToString("0.00");
                // XYMismatchExcessive gives a warning and false. Marginal gives a warning but
                // true, and Success gives true with no message.
                if (magCalcResult.Status == MagCalculationResult.CalculationStatus.XYMismatchExcessive)
                {
                    msgToWrite = string.Format(Localizer.FormatMagnificationXYMismatchExcessive, obj, checkedX, checkedY);
                    msgDto = new MessageForUserDto(msgToWrite, Localizer.Warning);
                    Log.TraceDebug(msgToWrite + " failed");
                    ret = false;
                }
                else if (magCalcResult.Status == MagCalculationResult.CalculationStatus.Marginal)
                {
                    msgToWrite = string.Format(Localizer.FormatMagnificationMarginal, obj, checkedX, checkedY);
                    msgDto = new MessageForUserDto(msgToWrite, Localizer.Warning);
                    Log.TraceDebug(msgToWrite + " passed");
                    ret = true;
                }
                else
                {
                    ret = true;
                }
            }
            catch (Exception ex)
            {
                // Any exception, whether from capture, file writing or calculation, becomes an
                // error message and leaves ret false.
                var msg = Localizer.MagnificationCalcuationError1 + obj.Name + Localizer.MagnificationCalcuationError2;
                msgDto = new MessageForUserDto(msg, Localizer.Error);
                Log.TraceError(msg ?? string.Empty, ex);
            }
            return ret;
        }
        #endregion private

        #endregion methods

        #region variables

        /// <summary>
        /// Null until Reset is called. It holds one stage position per objective name.
        /// </summary>
        internal Dictionary<string, PointD_3D> m_savedLocations;
        /// <summary>
        /// Null until CalculateObjectiveMags runs; it maps each objective name to its calculated
        /// magnification.
        /// </summary>
        internal Dictionary<string, double> m_calculatedMags;

        #endregion variables
    }
}
