/*
 * Adapts a vectorized slide scanner base to one stage-controlled instrument, adding a brightfield
 * compensation store, a flow-cell carrier setting and many acquisition entry points. Most entry
 * points build a short-lived worker from this scanner, the illumination manager, the trigger
 * manager and the triggered sensor, then return what that worker acquires or projects. Set-up is
 * meant to go through CreateSlideScanner, which constructs, connects and then configures the
 * sensor. The make-safe, initialize and shutdown hooks handle the stage apart from the other
 * complex setup devices: first when making safe and shutting down, last when initializing. The
 * last initialization step records a dark sensor offset.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Lego.Acquisition;
using Lego.Data;
using Lego.Hardware.Impl;
using Mango.Data;
using PelbeTor;
using Dralaren.Acquisition;
using Dralaren.Acquisition.Impl;
using static Dralaren.Acquisition.Instrument;
using Scanner.Acquisition;
using Scanner.Data;
using Scanner.Hardware;
using Scanner.Hardware.Impl;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Lego.Hardware
{
    /// <summary>
    /// Implements the hardware interaction logic of the LEGO's controlled stage.
    /// </summary>
    public class LegoSlideScanner : VectorizedSlideScanner, ILegoSlideScanner
    {
        /// <summary>
        /// Binning passed only to the brightfield live-view taker; the reflective takers pass a
        /// literal 1 instead.
        /// </summary>
        internal const byte SENSOR_BINNING = 1;

        /// <summary>
        /// Kept from the constructor argument and used directly by GetBrightfieldScanSettings and
        /// BFMonoInPlaceTaker; the other brightfield workers read the base class's
        /// VectorizedTunableFilter instead.
        /// </summary>
        private readonly VectorizedTunableFilter tunableFilter;
        protected ITriggeredImagingSensor m_imagingSensor;

        public DisplayLEDManager m_displayLEDManager;
        /// <summary>
        /// Starts as None in the constructor and changes only through SetFlowCellCarrier; read back
        /// through FlowCellCarrier.
        /// </summary>
        private LegoCarrierStatus.FlowCellCarrierType FlowCellCarrierType;
        /// <summary>
        /// Loaded once in the constructor from a fixed zip name in the store folder; TakeBFCubes
        /// reads its cube exposure times from here.
        /// </summary>
        private BFCompensation brightfieldReferenceStore;
        private IChromaticFocusHelper chromaticFocusHelper;

        /// <summary>
        /// Fixed filter states for the three colors SelectColorUsingLCTF accepts; any other
        /// ColorWheelColor makes that method throw before the filter is touched.
        /// </summary>
        private Dictionary<ColorWheelColor, TunableFilterState> colors = new Dictionary<ColorWheelColor, TunableFilterState>
        {
            { ColorWheelColor.Blue, new TunableFilterState(450F) },
            { ColorWheelColor.Green, new TunableFilterState(540F) },
            { ColorWheelColor.Red, new TunableFilterState(640F) }
        };

        /// <summary>
        /// Builds the object only and talks to no hardware itself; the base receives a new
        /// LEDBandSelectionManager, and connecting and configuring are left to CreateSlideScanner.
        /// </summary>
        public LegoSlideScanner(
            string storeFolderPath,
            IOpticsCouplerControl coupler,
            VectorizedTunableFilter tunableFilter,
            ILegoTunableFilterTruckControl truck,
            VectorizedScope scope,
            XYZStage stage,
            ILoader<SlideCarrier> loader,
            ITriggeredImagingSensor sensor,
            IlluminationManager illum,
            TriggerManager trigger,
            DisplayLEDManager displayLEDManager,
            Communication.DspController dsp,
            bool showConnectionDialog,
            ConnectionInformation connectionInfo)
            : base(storeFolderPath, coupler, tunableFilter, truck, scope, stage, loader, sensor, illum, trigger, new LEDBandSelectionManager(), dsp, showConnectionDialog, connectionInfo)
        {
            // Runs first so BrightfieldReferenceStore is never null once construction returns; a
            // failure to build the store from the zip path ends construction.
            InitializeBfReferenceStore(storeFolderPath);

            m_displayLEDManager = displayLEDManager;
            this.tunableFilter = tunableFilter;
            this.chromaticFocusHelper = new ChromaticFocusHelper();
            DriftCompensationStrategy = new DriftCompensationStrategy();
            // A new scanner reports no flow-cell carrier until SetFlowCellCarrier is called with a
            // known layout.
            SetFlowCellCarrierType(LegoCarrierStatus.FlowCellCarrierType.None);
        }

        /// <summary>
        /// Explicit cast of the base Scope; if the scope passed in is not a LegoScope, every call
        /// through here throws InvalidCastException.
        /// </summary>
        protected LegoScope LegoScope => (LegoScope)Scope;

        public override InstrumentType InstrumentType => InstrumentType.Lego;

        public LegoCarrierStatus.FlowCellCarrierType FlowCellCarrier => FlowCellCarrierType;

        private void SetFlowCellCarrierType(LegoCarrierStatus.FlowCellCarrierType value)
        {
            FlowCellCarrierType = value;
        }

        public override IChromaticFocusHelper ChromaticFocusHelper => chromaticFocusHelper;

        /// <summary>
        /// Returns a new one-element array on each call, so callers may not rely on reference
        /// equality between calls.
        /// </summary>
        public override IEnumerable<string> FiltersExcludedFromEpiImaging
            => new[] { BrightfieldFilterInfo.BRIGHTFIELD_FILTER_ID };

        /// <summary>
        /// Reference store for brightfield compensation collections and light cube/ rendered brightfield data
        /// </summary>
        public BFCompensation BrightfieldReferenceStore => brightfieldReferenceStore;

        private void SetBrightfieldReferenceSet(BFCompensation value)
        {
            brightfieldReferenceStore = value;
        }

        //A bit different than the value used ion MultiScan as we found it was possible to close the LCTF motor shutter
        //before the stage finished settling in some cases.
        public override int XYStageSettleTimeMs => 50;

        //Chosen based on observed rebound of +-0.03um
        public override int ZStageSettleTimeMs => 25;

        /// <summary>
        /// Constructs, connects and configures and returns a fully operational slide scanner object
        /// </summary>
        public static LegoSlideScanner CreateSlideScanner(
            string storeFolderPath,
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
            Communication.DspController dsp,
            bool showConnectionDialog,
            ConnectionInformation connectionInfo)
        {
            // Declared outside the try so the catch can dispose a scanner that was built but
            // failed to connect or configure; if the constructor throws, it stays null and the ?.
            // skips disposal.
            LegoSlideScanner result = null;
            try
            {
                LegoSlideScanner slideScanner = new LegoSlideScanner(
                    storeFolderPath,
                    coupler,
                    tunableFilter,
                    filterTruck,
                    scope,
                    stage,
                    loader,
                    sensor,
                    illum,
                    trigger,
                    displayLEDManager,
                    dsp,
                    showConnectionDialog,
                    connectionInfo);
                result = slideScanner;

                // Sensor configuration is applied only after Connect returns; any exception from
                // either call disposes the scanner and is rethrown wrapped in
                // ConfigurationException, with the original as inner exception.
                result.Connect();
                result.ConfigureAfterConnect();

                return result;
            }
            catch (Exception e)
            {
                result?.Dispose();
                result = null;
                throw new ConfigurationException("Could not connect and configure slide scanner", e);
            }
        }

        /// <summary>
        /// The stage is made safe on its own and to completion before any other device starts, and
        /// the remaining devices then run concurrently; a failure inside Parallel.ForEach surfaces
        /// as an AggregateException.
        /// </summary>
        protected override void MakeSafeToInitializeImpl()
        {
            Stage.MakeSafeToInitialize();

            Parallel.ForEach(
                ComplexSetupDevices.Where(e => e != Stage),
                e => e.MakeSafeToInitialize());
        }

        /// <summary>
        /// Reverse of the make-safe order: all non-stage devices initialize concurrently first,
        /// then the stage, then component setup and finally the sensor offset recording, which
        /// rethrows on failure and so fails initialization.
        /// </summary>
        protected override void InitializeAfterConnectImpl()
        {
            Parallel.ForEach(
                ComplexSetupDevices.Where(e => e != Stage),
                e => e.InitializeAfterConnect());

            Stage.InitializeAfterConnect();

            SetupComponentsAfterInitialization();
            RecordImagingSensorOffset();
        }

        public override void ConfigureAfterConnect()
        {
            this.SetSensorConfiguration(new SensorConfigurationHelper(TriggeredImagingSensor.Description));
        }

        /// <summary>
        /// Do the things necessary at the Loader park position.
        /// </summary>
        public void ParkSafelyAtLoadPoint()
        {
            // Made safe for a slide exchange and switched to the lowest magnification before the
            // stage moves, so the move happens with those conditions already set.
            MakeSafeFor(HardwareAction.SlideExchange);
            SelectLowestMagnification();
            Stage.MoveToLoadPosition();
        }

        /// <summary>
        /// Moves the stage to the load position.
        /// </summary>
        protected override void MoveStageToStartingLocation()
        {
            // ignore any other request; just get out of the way
            Stage.MoveToLoadPosition();
        }

        /// <summary>
        /// Stage shutdown is skipped when it is not connected, while the other devices are always
        /// shut down concurrently; Except drops the stage the same way the Where filters do
        /// elsewhere.
        /// </summary>
        protected override void ShutdownBeforeDisconnectImpl()
        {
            if (Stage.IsConnected)
            {
                Stage.ShutdownBeforeDisconnect();
            }

            Parallel.ForEach(
                ComplexSetupDevices.Except(new IComplexSetup[] { Stage }),
                e => e.ShutdownBeforeDisconnect());

            // The fluorescence shutter is closed only when the scope reports initialized, so
            // shutting down an uninitialized scope sends it no shutter command.
            if (Scope.IsInitialized)
            {
                SetFLShutterState(ShutterState.Closed);
            }
        }

        /// <summary>
        /// Assumes the imaging sensor is a PixeLinkSensor; any other sensor type makes this cast
        /// throw InvalidCastException.
        /// </summary>
        protected override void ForceSensorReset()
        {
            ((PixeLinkSensor)ImagingSensor).DoHardwareReset();
        }

        public override void SetTransLampBrightness(int driveLevel)
        {
            Scope.SetTransLampLevel(driveLevel);
        }

        public override void SetTransLampState(LampState state)
        {
            Scope.SetTransLampOn(state);
        }

        /// <summary>
        /// Gets the camera settings for a fluorescent scan from the exposure of the current site.
        /// </summary>
        public override CameraSettings GetFluorescentScanSettings(AcqResolution resolution, SpectralSegmentBasis band, Rectangle sensorRoi)
        {
            // Worker built for a single band with its final flag false, only to read the camera
            // settings it derives for the current site.
            var target = new TakeFluorescentScanColHdr(this, m_illuminationManager, m_triggerManager, TriggeredImagingSensor,
                resolution, new[] { band }, sensorRoi, false);
            var current = target.FLScanCameraSettings;
            // Every field is copied unchanged except binning, which is multiplied by the
            // resolution's binning; for example worker binning 1 and resolution binning 2 give 2.
            return new CameraSettings(
                current.Gain,
                current.Offset,
                current.Bits,
                current.Speed,
                current.Binning * resolution.Binning,
                current.ROI,
                current.FrameAverageCount);
        }

        /// <summary>
        /// The Z mechanism is parked only when the checker calls for a full cycle to reach this
        /// region; other actions leave Z as it is.
        /// </summary>
        protected override void MakeSafeForMoveToRegion(int regionIndex)
        {
            Lego.Data.MoveToRegionChecker checker = new Lego.Data.MoveToRegionChecker(this);

            if (checker.GetActionforMoveTo(regionIndex) == MoveToRegionAction.FullCycle)
            {
                Stage.SetZMechStatus(ZMechanismStatus.Parked);
            }
        }

        /// <summary>
        /// Sets the LEGO up to have the correct shutters closed and illumination up for the specified imaging mode.
        /// </summary>
        /// <param name="mode">Brightfield or fluorescent</param>
        protected override void SetupForImagingModeImpl(EImagingMode mode)
        {
            // Fluorescence opens the FL shutter before closing brightfield and turning the trans
            // lamp off; the other branch opens brightfield, turns the lamp on at a fixed drive
            // level, and closes FL last.
            if (mode == EImagingMode.im_Fluorescence)
            {
                SetFLShutterState(ShutterState.Open);
                SetBFShutterState(ShutterState.Closed);
                SetTransLampState(LampState.Off);
            }
            else
            {
                SetBFShutterState(ShutterState.Open);
                SetTransLampState(LampState.On);
                // Fixed drive level handed to Scope.SetTransLampLevel by way of
                // SetTransLampBrightness.
                SetTransLampBrightness(2048);
                SetFLShutterState(ShutterState.Closed);
            }
        }

        public void SelectColorUsingLCTF(ColorWheelColor color)
        {
            if (!colors.ContainsKey(color))
            {
                throw new ArgumentException("Specified color is not recognized by this device");
            }

            // The go count is reset to 0 before each state change, the same sequence
            // SelectWavelengthUsingLCTF uses.
            TunableFilter.SetGoCount(0);
            TunableFilter.SetOpticalState(colors[color]);
        }

        public void SelectWavelengthUsingLCTF(float wavelength)
        {
            // Bounds are inclusive: with a range of Min 420 and Max 730, 730 is accepted and 730.5
            // throws before the filter is changed.
            var range = TunableFilter.IdentityInformation.WavelengthRange;
            if (wavelength < range.Min || wavelength > range.Max)
            {
                throw new ArgumentException(
                    $"{wavelength} is not within this device's wavelength range: [{range.Min},{range.Max}]");
            }

            TunableFilter.SetGoCount(0);
            TunableFilter.SetOpticalState(new TunableFilterState(wavelength));
        }

        public void SelectBlankObjective()
        {
            // A null objective is selected only when at least one mount position is empty; with
            // every position filled the call throws and the objective is left unchanged.
            if (Scope.ObjectiveStore.MountedByPosition.Any(e => e == null))
            {
                Scope.SelectObjective(null);
            }
            else
            {
                throw new InvalidOperationException("Cannot select blank when all objectives are installed");
            }
        }

        /// <summary>
        /// Goes through the LegoScope cast, so it throws if the scope is not a LegoScope.
        /// </summary>
        internal void SetBFShutterState(ShutterState shutterState) => LegoScope.SetBFShutterState(shutterState);

        /// <summary>
        /// Rendered label image at one XY site, from a TakeRenderedLabelImage worker with its
        /// default exposure handling.
        /// </summary>
        public RgbImageWithExtent TakeLabelImage(PointD siteXY)
        {
            var bitmapMaker = new TakeRenderedLabelImage(this, m_illuminationManager, m_triggerManager, TriggeredImagingSensor);
            return bitmapMaker.AcquireRenderedImage(siteXY);
        }

        /// <summary>
        /// Raw label image whose exposure comes from the caller's array rather than from the
        /// worker.
        /// </summary>
        public ColorImage<ushort> TakeRawLabelImage(PointD siteXY, float[] exposure)
        {
            var rawProvider = new TakeRawLabelImage(this, m_illuminationManager, m_triggerManager, TriggeredImagingSensor, exposure);
            return rawProvider.AcquireRawImage(siteXY);
        }

        public override CameraSettings GetBrightfieldScanSettings()
        {
            // lowest resolution, binning 1
            var maker = new TakeRenderedBFImages(this, m_illuminationManager, m_triggerManager, TriggeredImagingSensor,
                new AcqResolution("10X", 10f, 1), tunableFilter,
                BFCompensation.ColorFilterSet.ThirdBandDownAndQuarterBand,
                Rectangle.Empty);
            return maker.GetCameraSettings();
        }


        public override FluorescenceReferenceExtract GetFluorescentScanRowReference(AcqResolution resolution, ExcitedFilterPair excitedfilter)
        {
            // We implement this only for FULL scanlevel; see:
            //   TakeFluorescenceBase.PreCollectScanRows
            //   MultiScanScanCore.StorePreScanFrameValues
            var worker = new TakeFluorescentScanColHdr(this, m_illuminationManager, m_triggerManager,
                TriggeredImagingSensor, resolution, excitedfilter, 0, Rectangle.Empty, true);
            return worker.GetReferenceExtract(excitedfilter);
        }

        public List<T> TakeFluorescentScanColHdr<T>(double scanX, List<Pair<double, double>> yzSites, AcqResolution res,
            SpectralSegmentBasis[] bands, Rectangle roi, ImagePipelineDelegate<T> projection)
        {
            // Worker built for every band in the caller's array with the final flag true; the
            // column at scanX is acquired over each Y/Z pair and passed through the caller's
            // projection.
            var colHdr = new TakeFluorescentScanColHdr(this, m_illuminationManager, m_triggerManager,
                TriggeredImagingSensor, res, bands, roi, true);
            return colHdr.AcquireAndProject(scanX, yzSites, projection);
        }

        public List<T> TakeHeightSensingImages<T>(PointD xy, double zStart, double zStep, int nImages,
            ImagePipelineDelegate<T> projection)
        {
            // Exposure comes from configuration, not from the caller, so every height-sensing
            // series uses the same exposure.
            float exposure = ConfigHelper.HsoExposureMs;
            var taker = new TakeHsoImage(this, m_illuminationManager, m_triggerManager, TriggeredImagingSensor, exposure);
            return taker.AcquireAndProject(xy, zStart, zStep, nImages, projection);
        }

        public List<byte[,,]> TakeRenderedBFImages(
            List<PointD_3D> sites,
            string objName,
            BFCompensation.ColorFilterSet colorSet,
            Rectangle sensorRoi,
            byte binning)
        {
            // The objective is looked up by name through ScopeInfo, and the base
            // VectorizedTunableFilter is used rather than the stored tunableFilter field.
            var maker = new TakeRenderedBFImages(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                new AcqResolution(ScopeInfo.GetObjectiveByName(objName), binning),
                VectorizedTunableFilter,
                colorSet,
                sensorRoi);

            return maker.AcquireRgb(sites);
        }

        public List<PelbeTor.Field> TakeRenderedBFFields(
            List<PointD_3D> sites,
            string objName,
            BFCompensation.ColorFilterSet colorSet,
            Rectangle sensorRoi,
            byte binning,
            IArrayPool<byte> arrayPool = null)
        {
            var maker = new TakeRenderedBFImages(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                new AcqResolution(ScopeInfo.GetObjectiveByName(objName), binning),
                VectorizedTunableFilter,
                colorSet,
                sensorRoi);

            // The pool, which may be null, is passed to the worker unchanged; ToList enumerates
            // the worker's sequence fully before the method returns.
            return maker.AcquireRgbFields(sites, arrayPool).ToList();
        }

        public List<T> TakeBFHpZSeries<T>(
            PointD xySite,
            ColorWheelColor color,
            double zStart,
            double zStep,
            int imageCount,
            AcqResolution resolution,
            Func<ImagePipelineInfo, T> projection)
        {
            // Single-color brightfield Z series: the worker steps from zStart by zStep for
            // imageCount images at one XY site and returns one projected value for each.
            var worker = new TakeBFHpZSeries(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                resolution,
                color);
            return worker.AcquireAndProject(
                xySite,
                zStart,
                zStep,
                imageCount,
                projection);
        }

        public List<T> TakeBFHpMsiZSeries<T>(
            PointD xySite,
            SpectralSegmentRules rules,
            double zStart,
            double zStep,
            int imageCount,
            AcqResolution resolution,
            Func<ImagePipelineInfo, T> projection)
        {
            // Same Z-series flow as TakeBFHpZSeries, but the worker is driven by the rules' home
            // wavelength instead of a color-wheel color.
            var worker = new TakeBFHpMsiZSeries(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                resolution,
                rules.HomeWavelength);
            return worker.AcquireAndProject(
                xySite,
                zStart,
                zStep,
                imageCount,
                projection);
        }

        public Pair<float, int> AutoExposeBFCube(
            AcqResolution resolution,
            SpectralSegmentRules rules,
            Rectangle sensorRoi,
            float? maxExpMs,
            double ignoreSetPopFrac,
            double fsMargin)
        {
            // Caller fractions are passed as complements: ignoreSetPopFrac 0.02 becomes 0.98 and
            // fsMargin 0.1 becomes 0.9; the worker's pair is returned as is.
            var worker = new AutoExposeBFCube(
                this,
                m_illuminationManager,
                TriggeredImagingSensor,
                m_triggerManager,
                rules,
                VectorizedTunableFilter,
                resolution,
                sensorRoi,
                maxExpMs,
                1 - ignoreSetPopFrac,
                1 - fsMargin);
            return worker.GetExposureAndBrightestStateIndex();
        }

        public List<ICube> TakeBFCubeReferences(
            List<PointD_3D> sites,
            string objName,
            SpectralSegmentRules rules,
            float expMs)
        {
            // Force him to be sure an _actual_ value is passed for the exposure.
            var worker = new TakeBFCubes(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                new AcqResolution(Scope.GetObjectiveByName(objName)),
                VectorizedTunableFilter,
                rules.ApplyExposureTime(expMs),
                false,
                false,
                Rectangle.Empty);
            return worker.Acquire(sites).ToList();
        }

        public List<ICube> TakeBFCubes(
            List<PointD_3D> sites,
            string objName,
            SpectralSegmentRules rules,
            Rectangle sensorRoi,
            byte binning,
            bool convertToOD)
        {
            // Exposure is looked up by objective name and rules; only the first returned value is
            // applied to the rules.
            var exposure = BrightfieldReferenceStore.GetCubeExposureTime(objName, rules);

            var exposedRules = rules.ApplyExposureTime(exposure[0]);
            var cubeMaker = new TakeBFCubes(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                new AcqResolution(Scope.GetObjectiveByName(objName), binning),
                VectorizedTunableFilter,
                exposedRules,
                true,
                convertToOD,
                sensorRoi);

            return cubeMaker.Acquire(sites).ToList();
        }

        public List<T> TakeBFMonoImages<T>(List<PointD_3D> sites, string objectiveName, ColorWheelColor color, Rectangle sensorRoi, byte binning, Func<ImagePipelineInfo, T> projection)
        {
            // The worker receives the objective name, binning and color directly, and
            // AcquireAndProject applies the projection to the given sites.
            var taker = new TakeBFMonoImages(this, m_illuminationManager, m_triggerManager, TriggeredImagingSensor, objectiveName, binning, color, null);
            return taker.AcquireAndProject(sites, projection).ToList();
        }

        public ILiveViewTaker<ushort[,]> ReflectiveWFOVMonoInPlaceTaker(float expMs, ColorWheelColor color)
        {
            // The objective is whatever is mounted at the 10X holder position; if that position is
            // empty, reading Name on the null entry throws NullReferenceException.
            return new ReflectiveWFOVLiveViewTaker(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                Scope.ObjectiveStore.MountedByPosition[(int)ObjectivePosition.Holder10X].Name,
                1,
                expMs,
                color);
        }

        public ILiveViewTaker<ushort[,]> ReflectiveMonoInPlaceTaker(string objectiveName, float expMs, ColorWheelColor color)
        {
            // Reflective live view with a fixed binning of 1, whatever SENSOR_BINNING is set to.
            return new ReflectiveLiveViewTaker(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                objectiveName,
                1,
                expMs,
                color);
        }

        public ILiveViewTaker<ushort[,]> BFMonoInPlaceTaker(string objectiveName, float expMs, ColorWheelColor color)
        {
            return new BFLiveViewTaker(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                tunableFilter,
                objectiveName,
                SENSOR_BINNING,
                color,
                expMs);
        }

        /// <summary>
        /// Maps the DSP's raw carrier status code: 2, 4 and 6 select the three flow-cell carrier
        /// types, while 3, 5 and every other code, including unknown ones, fall back to the glass
        /// slide carrier.
        /// </summary>
        public LegoCarrierStatus.LegoCarrierType GetCarrierType()
        {
            // Casts the base DSP controller to Communication.DspController, so another controller
            // type throws InvalidCastException here.
            switch (((Communication.DspController)m_dspController).GetSlideCarrierStatus())
            {
                case 2:
                    return LegoCarrierStatus.LegoCarrierType.FlowCellCarrierL2FloatV1;
                case 4:
                    return LegoCarrierStatus.LegoCarrierType.FlowCellCarrierL2FixedV1;
                case 6:
                    return LegoCarrierStatus.LegoCarrierType.FlowCellCarrierL2FixedV2;

                case 3:
                case 5:
                default:
                    return LegoCarrierStatus.LegoCarrierType.GlassSlideCarrierV1;
            }
        }

        public void SetFlowCellCarrier(int layoutVersion)
        {
            // The integer is matched against the enum's numeric values; a value equal to
            // Version2's number selects Version2, and any unmatched number resets the carrier to
            // None rather than keeping the previous type.
            switch (layoutVersion)
            {
                case (int)LegoCarrierStatus.FlowCellCarrierType.Version1:
                    SetFlowCellCarrierType(LegoCarrierStatus.FlowCellCarrierType.Version1);
                    break;
                case (int)LegoCarrierStatus.FlowCellCarrierType.Version2:
                    SetFlowCellCarrierType(LegoCarrierStatus.FlowCellCarrierType.Version2);
                    break;
                default:
                    SetFlowCellCarrierType(LegoCarrierStatus.FlowCellCarrierType.None);
                    break;

            }
        }

        private void InitializeBfReferenceStore(string storeFolderPath)
        {
            // Fixed file name inside the store folder; the path is built here and handed straight
            // to the BFCompensation constructor.
            string filename = Path.Combine(storeFolderPath, @"BrightfieldCompensationSets.zip");
            SetBrightfieldReferenceSet(new BFCompensation(filename));
        }

        private void RecordImagingSensorOffset()
        {
            // Runs only when some objective position is empty, an objective is currently selected
            // and the sensor is a PixeLinkSensor; otherwise the offset is left unrecorded without
            // error.
            if (Scope.ObjectiveStore.MountedByPosition.Any(e => e == null) && ScopeInfo.CurrentObjective != null && ImagingSensor is PixeLinkSensor)
            {
                PixeLinkSensor sensor = ImagingSensor as PixeLinkSensor;

                try
                {
                    // Two dark readings, standard and with extended maximum gain, each at a 50
                    // exposure and each the filtered value from AcquireFilteredScalarAverage.
                    ushort standardValue = AcquireFilteredScalarAverage(false, 50F);
                    ushort maxExtensionValue = AcquireFilteredScalarAverage(true, 50F);

                    // The offset is recorded only when both readings fall inside these ranges;
                    // otherwise one message is logged, for the standard reading if it fails, else
                    // for the extended one, and nothing is recorded.
                    var zeroIslandRange = new Range<ushort>(1, 31);
                    var zeroIslandMaxExtension_samples = new Range<ushort>(22, 82);

                    // Report to log of readings out of expected range
                    if (!zeroIslandRange.Contains(standardValue))
                    {
                        Log.TraceInformation($"Standard Image sensor: {standardValue}, not in range [{zeroIslandRange.Min},{zeroIslandRange.Max}]");
                    }
                    else if (!zeroIslandMaxExtension_samples.Contains(maxExtensionValue))
                    {
                        Log.TraceInformation($"Max Extension Image sensor: {maxExtensionValue}, not in range [{zeroIslandMaxExtension_samples.Min},{zeroIslandMaxExtension_samples.Max}]");

                    }
                    else
                    {
                        Log.TraceDebug($"Recording zero island std/max value as: {standardValue}/{maxExtensionValue}");
                        sensor.RecordOffset(standardValue, maxExtensionValue);
                    }
                }
                catch (Exception e)
                {
                    Log.TraceError("Error occurred while attempting to record Imaging Sensor offsets", e);
                    // The error is logged and the same exception rethrown, so a failed acquisition
                    // still fails initialization.
                    throw;
                }
            }
        }

        /// <summary>
        /// Takes five dark frames, reduces each to one number, and returns a filtered pick from
        /// those numbers.
        /// </summary>
        private ushort AcquireFilteredScalarAverage(bool extendMaxGain, float exposure)
        {
            ushort[,] image = null;
            ushort[] stats = null;

            // One TakeDarkImage worker is reused for all five frames, with extendMaxGain fixed at
            // construction.
            TakeDarkImage dark = new TakeDarkImage(
                this,
                m_illuminationManager,
                m_triggerManager,
                TriggeredImagingSensor,
                extendMaxGain);

            List<ushort> significants = new List<ushort>();

            for (int j = 0; j < 5; j++)
            {
                significants.Add(dark.Acquire(exposure, (e) =>
                {
                    // The image and stats buffers are passed by ref and reused across all five
                    // frames.
                    General.FromNative(ref image, e.Image, e.ImageSize);
                    Inspect.MinMeanMax(ref stats, image);
                    // Element 1 of the array Inspect.MinMeanMax fills is the number kept for this
                    // frame.
                    return stats[1];
                }));
            }

            // The first frame is discarded and the other four are sorted; index 2 is the third
            // smallest. For example, frame values 40, 12, 15, 11 and 14 become 11, 12, 14, 15 and
            // the result is 14.
            return significants.Skip(1).OrderBy(e => e).ElementAt(2);
        }
    }
}
