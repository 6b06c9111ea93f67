using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

using FenteRia;

using Lego.Acquisition;
using Lego.Data;
using Lego.Hardware.Impl;

using Mango.Data;

using Dralaren.Acquisition;
using static Dralaren.Acquisition.Instrument;

using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using Scanner.Hardware.Impl;

namespace Lego.Hardware
{

    /// <summary>
    /// Instance of <see cref="LegoSlideScanner"/> that provies optional operator access for service-mode
    /// functions.  Namely, direct access to stage motors.
    /// </summary>
    public partial class LegoServiceSlideScanner : LegoSlideScanner, ILegoServiceScanner
    {
        private LegoStage GetLegoStage()
        {
            // Throws InvalidCastException if the stage is not a LegoStage; every axis accessor
            // below relies on this cast.
            return (LegoStage)Stage;
        }

        #region ILegoServiceScanner
        /// <summary>
        /// Gets or sets the X stage motion timeout in milliseconds.
        /// </summary>
        public int XStageMotionTimeoutMs 
        {
            get { return GetLegoStage().GetXStageForTests().MotionTimeoutMs; }
            set { GetLegoStage().GetXStageForTests().MotionTimeoutMs = value; }
        }

        /// <summary>
        /// Gets or sets the Y stage motion timeout in milliseconds.
        /// </summary>
        public int YStageMotionTimeoutMs 
        {
            get { return GetLegoStage().GetYStageForTests().MotionTimeoutMs; }
            set { GetLegoStage().GetYStageForTests().MotionTimeoutMs = value; }
        }

        /// <summary>
        /// Create and connect a new LegoServiceSlideScanner instance. This should be called instead of the constructor because it will call
        /// <see cref="Connect()" /> which might throw an exception.
        ///  This scanner is for use in servicemode. It also allows for greater access to stage functionality than the standard lego
        ///  scanner. Should only be used in the machine service app.
        /// </summary>
        public static LegoServiceSlideScanner CreateServiceSlideScanner(string storesFolderPath,
            IOpticsCouplerControl coupler, 
            VectorizedTunableFilter tunableFilter,
            ILegoTunableFilterTruckControl filterTruck,
            VectorizedScope scope,
            XYZStage stage,
            ILoader<SlideCarrier> loader,
            ITriggeredImagingSensor sensor,
            IlluminationManager illum,
            TriggerManager trigger,
            DisplayLEDManager displayLEDManager,
            Hardware.Communication.DspController dsp,
            bool showConnectionDialog,
            ConnectionInformation connectionInfo)
        {
            // Held outside the try so a scanner that was constructed but failed to connect or
            // configure can be disposed in the catch.
            LegoServiceSlideScanner slideScanner = null;
            try
            {
                LegoServiceSlideScanner s1 = new LegoServiceSlideScanner(storesFolderPath, coupler, tunableFilter, filterTruck,  scope, stage, loader, sensor, illum, trigger, displayLEDManager, dsp, showConnectionDialog, connectionInfo);
                slideScanner = s1;

                slideScanner.Connect();

                slideScanner.ConfigureAfterConnect();

                return slideScanner;
            }
            catch (Exception e)
            {
                if (slideScanner != null) slideScanner.Dispose();
                slideScanner = null;
                // Every failure, including one from the constructor itself, reaches the caller
                // wrapped in a ConfigurationException with the original as inner exception.
                throw new ConfigurationException(LegoSlideScannerBase.s_SlideScannerRuntimeString, e);
            }
        }

        /// <summary>
        /// Service-mode function to move to certain turret position, passed in as a number (0-5), show red light by selecting an EPI filter at that position
        /// </summary>
        /// <param name="turretPosition"></param>
        public void MakeEpiFilterAccessible(int turretPosition)
        {
            // Somehow we check these things. If this exception is thrown, then something is going wrong
            int filterTurretSize = Scope.FilterStore.TurretSize;
            // Valid positions are 0 to TurretSize - 1; the message below says 0-5, which matches
            // only a six-slot turret.
            Range<int> r = new Range<int>(0, filterTurretSize - 1);
            if (r.Contains(turretPosition))
            {
                // Because EPI filters are opposite the SD in the turret, they are displaced opposite an SD filter position by half the turret size
                int filterSlotIndex = (turretPosition + filterTurretSize / 2) % filterTurretSize;

                Scope.SelectFilterBySlotIndex(filterSlotIndex);
            }
            else
            {
                throw new IndexOutOfRangeException("Filter turret position" + turretPosition.ToString() + " is outside available range, should be 0-5.");
            }
        }

        /// <summary>
        /// Service-mode function to move to certain turret position, passed in as a number (0-5), focus red light by selecting an objective at that position
        /// </summary>
        /// <param name="turretPosition"></param>
        public void MakeObjectiveAccessible(int turretPosition)
        {
            int objectiveRewindex = Scope.ObjectiveStore.TurretSize;
            Range<int> r = new Range<int>(0, objectiveRewindex - 1);

            if (r.Contains(turretPosition))
            {
                // The slot is one ahead of the position, wrapping at the end; with six slots,
                // position 5 selects slot 0.
                int objectiveIndex = (turretPosition + 1) % objectiveRewindex;

                // The Z mechanism is flagged as repositioning before the objective moves, so the
                // stage sees the change before motion starts.
                Stage.SetZMechStatus(ZMechanismStatus.Repositioning);

                Scope.SelectObjectiveBySlotIndex(objectiveIndex);
            }
            else
            {
                throw new IndexOutOfRangeException("Objective turret position" + turretPosition.ToString() + " is outside available range, should be 0-5.");
            }
        }

        /// <summary>
        /// Service-mode function to move stage to magellan region center ( using ROI and calibration) and inspect stage values
        /// </summary>
        public void MoveToRegionCenter(StageRegionType regionType, int index)
        {
            int firstBarcodeRegionIndex = StageRegionUtilities.IndexOfFirstRegion(this, regionType);
            // The index is relative to the first region of this type and is not checked against
            // the number of such regions.
            int regionIndex = firstBarcodeRegionIndex + index;
            MoveToRegionCenter(regionIndex);
        }

        /// <summary>
        /// Writes all of the aspects of the stages' configuration to a file.
        /// </summary>
        /// <param name="toFolder"></param>
        public void SaveStageConfiguration(string toFolder)
        {
            Stage.SaveToFile(Path.Combine(toFolder, LegoServiceSlideScannerUtils.StageConfigFile));
        }
        #endregion

        /// <summary>
        /// Service-mode function to set Stage region with computed length and no offset from slide edges
        /// </summary>
        public void SetRegionWithOrigins(List<StageRegionWithOrigin> origins)
        {
            Stage.SetRegionWithOrigins(origins);
        }
        /// <summary>
        /// Moves the stage's x-axis to an absolute position.
        /// </summary>
        /// <param name="stagePositionMicrons"></param>
        public void MoveToXAbsolute(double stagePositionMicrons)
        {
            MoveStageAxisToAbsolutePosition(GetLegoStage().GetXStageForTests(), stagePositionMicrons);
        }

        /// <summary>
        /// Moves the stage's y-axis to an absolute position.
        /// </summary>
        /// <param name="stagePositionMicrons"></param>
        public void MoveToYAbsolute(double stagePositionMicrons)
        {
            MoveStageAxisToAbsolutePosition(GetLegoStage().GetYStageForTests(), stagePositionMicrons);
        }

        private void MoveStageAxisToAbsolutePosition(XYStage axis, double stagePositionMicrons)
        {
            // Microns are converted to whole encoder counts by rounding; with 0.5 microns per
            // count, 1000.2 microns becomes 2000 counts.
            var targetPosition = (int)Math.Round(stagePositionMicrons / axis.MicronsPerCount);
            axis.MoveAbsolute(targetPosition, axis.DefaultMotionProfile, false);
        }

        public void SetWFOVLED(bool on, IlluminationSource color)
        {
            // Continuous mode and source are set before the mask, so the mask is applied with both
            // already in place.
            m_illuminationManager.SetIlluminationIsContinuousForTest(on);
            m_illuminationManager.SetIlluminationSourceForTest(color);
            m_illuminationManager.SetIlluminationMaskForTest(IlluminationMask.IllumSource3);
        }

        public void BBLEDWrite(ushort colmask, ushort intensity)
        {
            m_displayLEDManager.WriteToBillboardLEDs(colmask, intensity);
        }

        public void BBLEDIlluminate()
        {
            m_displayLEDManager.Illuminate();
        }

        public void BBLEDClear()
        {
            m_displayLEDManager.ClearBillboard();
        }
       
        public void BBLEDSetColor(ushort color)
        {
        }

        public void BBLEDSetBrightness(DisplayLEDManager.BBLEDGain gain)
        {
            m_displayLEDManager.SetGain(gain);
        }

        public StageRegionWithOrigin GetStageRegionWithOrigin(StageRegionType regionType)
        {
            int firstBarcodeRegionIndex = StageRegionUtilities.IndexOfFirstRegion(this, regionType);

            // Returns the first region of the requested type; an index returned for a type with no
            // regions is used unchecked.
            return Stage.StageRegionsWithOrigins[firstBarcodeRegionIndex];
        }

        public List<T> TakeBFMonoImagesWithEpiFilter<T>(
            List<PointD_3D> sites,
            string objectiveName,
            FilterPair filter,
            float wavelength,
            Rectangle imageRoi,
            byte binning,
            Func<ImagePipelineInfo, T> projection)
        {
            // A new acquisition object is built for each call, and ToList forces every site to be
            // acquired before returning.
            return new TakeBFMonoWithEpiFilter(
                    this, m_illuminationManager, m_triggerManager, TriggeredImagingSensor,
                    objectiveName, binning, filter, wavelength, null)
                .AcquireAndProject(sites, projection)
                .ToList();
        }
    }
}
