namespace Scanner.Hardware
{
    using Acq = Dralaren.Acquisition;
    using System;
    using System.Collections.Generic;

    using System.IO;

    using System.Threading;
    using System.Threading.Tasks;
    using System.Linq;
    using System.Drawing;

    using Acquisition = Dralaren.Acquisition;
    using Dralaren.Acquisition;
    using FenteRia;
    using Scanner.Acquisition;
    using Scanner.Hardware.Impl;
    using Scanner.Data;
    using Mango.Data;

    using IllumMgr = Scanner.Hardware.Impl.IlluminationManager;
    using CameraSettings = Mango.Data.CameraSettings;
    using FilterPair = Mango.Data.FilterPair;

    /// <summary>
    /// The base scanner is specialised for a vectorized tunable filter, LED fluorescence
    /// illumination and a DSP-driven trigger.
    /// </summary>
    public abstract class VectorizedSlideScanner : Dralaren.Acquisition.SlideScannerBase<VectorizedScope, XYZStage, Dralaren.Acquisition.ILoader<SlideCarrier>, SlideCarrier>, IVectorizedSlideScanner
    {
        /// <summary>
        /// The index of the (only) sensor in Sensors, which is used for imaging
        /// </summary>
        protected const int IMAGING_SENSOR_INDEX = 0;

        protected IllumMgr m_illuminationManager;
        protected TriggerManager m_triggerManager;

        protected Scanner.Hardware.Communication.DspController m_dspController;

        private LEDBandSelectionManager m_ledBandSelMgr;
        private ISensorConfigurationHelper m_configHelp;
        private ICompensateDrift m_driftComp;

        // the camera is not exactly the size of the sensors we want; these are the pixel sizes and offsets we use
        Rectangle m_physicalSensorRoi;
        private const int WARP_BORDER = 0;
        private Size m_correctedSensorRoiSize;

        public VectorizedSlideScanner
        (
            string storeFolderPath,
            Acq.IOpticsCouplerControl coupler,
            VectorizedTunableFilter tunableFilter,
            Dralaren.Acquisition.ITunableFilterTruckControl filterTruck,
            VectorizedScope scope,
            XYZStage stage,
            Acq.ILoader<SlideCarrier> loader,
            Acq.ITriggeredImagingSensor sensor,
            IllumMgr illum,
            TriggerManager trigger,
            LEDBandSelectionManager bandManager,
            Scanner.Hardware.Communication.DspController dsp,
            bool showConnectionDialog,
            Acq.Instrument.ConnectionInformation connectionInfo
        )
            : base(
                   storeFolderPath,
                   coupler, filterTruck, sensor, tunableFilter,
                   scope, stage,
                   loader,
                   showConnectionDialog,
                   connectionInfo)
        {
            m_illuminationManager = illum;
            m_triggerManager = trigger;
            m_dspController = dsp;

            m_ledBandSelMgr = bandManager;

            // The tunable filter exercise stays valid for eight hours.
            this.TunableFilterExerciseValidInterval = new TimeSpan(8, 0, 0);

            // Fluorescence references are stored in a "FluorescenceReference" subfolder of the
            // store path.
            SetupFluorescentReferenceStore(storeFolderPath, scope.ObjectiveStore);
        }


        public abstract int XYStageSettleTimeMs { get; }
        public abstract int ZStageSettleTimeMs { get; }
        public abstract IChromaticFocusHelper ChromaticFocusHelper { get; }

        public abstract InstrumentType InstrumentType { get; }
        public abstract IEnumerable<string> FiltersExcludedFromEpiImaging { get; }


        public abstract void ConfigureAfterConnect();

        /// <summary>
        /// Moves the stage to a location that is considered to be safe even at max speed, and do not move anything else
        /// </summary>
        protected abstract void MoveStageToStartingLocation();


        /// <summary>
        /// The less-unique camera settings for a BF image acquisition
        /// </summary>
        /// <returns>Suitable configuration</returns>
        public abstract CameraSettings GetBrightfieldScanSettings();

        /// <summary>
        /// The less-unique camera settings for an FL image acquisition
        /// </summary>
        /// <param name="resolution">Effectual resolution</param>
        /// <param name="band">The spectral band</param>
        /// <returns>Suitable configuration</returns>
        public abstract CameraSettings GetFluorescentScanSettings(AcqResolution resolution, SpectralSegmentBasis band, Rectangle sensorRoi);

        /// <summary>
        /// The extract of the BF Reference used for AutoFocus and other BF scans
        /// </summary>
        /// <param name="resolution">Effectual resolution</param>
        /// <param name="excitedfilter">The FL filter set</param>
        public abstract FluorescenceReferenceExtract GetFluorescentScanRowReference
        (
            AcqResolution resolution,
            ExcitedFilterPair excitedfilter
        );




        protected virtual TimeSpan MaxFilterConnectionDuration
        {
            get
            {
                return new TimeSpan(0, 2, 0);
            }
        }


        internal ISensorConfigurationHelper ConfigurationHelper
        {
            get
            {
                return m_configHelp;
            }
            private set
            {
                m_configHelp = value;
            }
        }

        /// <summary>
        /// Encapsulates conversion between Z stage counts and microns
        /// </summary>
        internal double ZCountsPerMicron
        {
            get
            {
                return this.Stage.ZCountsPerMicron;
            }
        }

        /// <summary>
        /// Has no value if an LCTF is not attached; should always be set in that case
        /// </summary>
        protected VectorizedTunableFilter VectorizedTunableFilter
        {
            get
            {
                // This is null when the attached filter is not a VectorizedTunableFilter. The MSI
                // and cube methods pass it through unchanged.
                return this.TunableFilter as VectorizedTunableFilter;
            }
        }

        /// <summary>
        /// The image sensor as a triggered sensor, or null if not triggered
        /// </summary>
        public Dralaren.Acquisition.ITriggeredImagingSensor TriggeredImagingSensor
        {
            get
            {
                // This is null when the sensor does not implement triggering. Trigger setup
                // dereferences it directly.
                return this.ImagingSensor as Dralaren.Acquisition.ITriggeredImagingSensor;
            }
        }

        /// <summary>
        /// How far above or below the Z index (plane of best BF focus) the stage position must be in order to
        /// achieve optimal focus for the current objective.
        /// </summary>
        public double NominalFocusMMFromIndex
        {
            get
            {
                return this.Stage.NominalFocusMmFromIndex;
            }

        }

        /// <summary>
        /// The strategy for correcting Z drift of the stage, or null if none exists
        /// </summary>
        public ICompensateDrift DriftCompensationStrategy
        {
            get
            {
                return m_driftComp;
            }
            protected set
            {
                m_driftComp = value;
            }
        }

        /// <summary>
        /// The rectangle that is expected to contain valid image data, given the view target and sensor
        /// specifications/capabilities. Constant location for a given sensor.
        /// </summary>
        public Rectangle VirtualSensorPatch
        {
            get
            {
                return new Rectangle(Point.Empty, DataUtilitiesBase.VirtualSensorSize);
            }
        }

        /// <summary>
        /// The rectangle of interest on the sensor itself; may be larger or smaller than the virtual sensor
        /// </summary>
        internal Rectangle PhysicalSensorPatch
        {
            get
            {
                return m_physicalSensorRoi;
            }
            private set
            {
                m_physicalSensorRoi = value;
            }
        }

        /// <summary>
        /// The corrected sensor size and extent, given the max useable area and any necessary
        /// compensation to make it larger, because we warp it using GPU and then need to crop off
        /// any border pixels
        /// </summary>
        public Size CorrectedSensorPatchSize
        {
            get
            {
                return m_correctedSensorRoiSize;
            }
        }
        private void SetCorrectedSensorPatchSize(Size value)
        {
            m_correctedSensorRoiSize = value;
        }



        public SensorType CameraType
        {
            get
            {
                return ConfigurationHelper.CameraType;
            }
        }

        public FluorescenceLampType FLLampType
        {
            get
            {
                return FluorescenceLampType.LedsIntensityControlled;
            }
        }



        public TunableFilterType TunableFilterType
        {
            get
            {
                return TunableFilterType.Vectorized;
            }
        }

        public virtual ushort ShadingWhitePoint
        {
            get
            {
                return 3480;
            }
        }

        public virtual byte RenderingWhitePoint
        {
            get
            {
                return 240;
            }
        }


        /// <summary>
        /// Reconnecting alone is not enough. The trigger in/out configuration is applied again
        /// after the sensor is reconnected.
        /// </summary>
        public void ResetSensorAfterTimeoutException()
        {
            ForceSensorReset();
            this.ImagingSensor.Connect(IMAGING_SENSOR_INDEX);
            ConfigureSensorTrigger();
        }
        protected virtual void ForceSensorReset()
        {
            this.ImagingSensor.Disconnect();
        }

        protected void SetSensorConfiguration(ISensorConfigurationHelper helper)
        {
            ConfigurationHelper = helper;
        }


        public void ShareConnection(IAcceptCommandProcessor module)
        {
            module.AttachConnection(this.m_dspController);
        }



        protected override void ConnectImagingSensorImpl()
        {
            this.ImagingSensor.Connect(IMAGING_SENSOR_INDEX);
        }

        protected override void ConnectTunableFilterImpl()
        {
            string comPort = null;
            if (!this.TunableFilter.IsConnected)
            {
                try
                {
                    comPort = FtdiHelper.GetComPortName("9");
                }
                catch (FTD2XX_NET.FTDI.FT_EXCEPTION)
                {
                    // An FTDI lookup failure is reported as a tunable filter port-name error, so
                    // callers handle one exception type.
                    throw new TunableFilterException(Acq.Impl.TunableFilter.ErrorCode.PortNameError);
                }

                DateTime timeLimit = DateTime.UtcNow + this.MaxFilterConnectionDuration;

                bool notifiedStatusUpdated = false;

                // Polls until the filter reports it is ready, then connects. Failures inside the
                // window are retried and only rethrown once the time limit has passed. With the
                // default two-minute limit and 100 ms polls, that is about 1200 readiness checks
                // at most.
                while (true)
                {
                    try
                    {
                        if (DateTime.UtcNow > timeLimit)
                        {
                            throw new TunableFilterException(Acq.Impl.TunableFilter.ErrorCode.OpenModeError);
                        }

                        if (!this.TunableFilter.IsTunableFilterReadyToConnect(comPort))
                        {
                            // The waiting event and log entry are sent only once per connect. The
                            // matching Idle event is sent only if waiting was announced.
                            if (!notifiedStatusUpdated)
                            {
                                FenteRia.Log.TraceInformation("Waiting for TunableFilter power up...");
                                FireTunableFilterEvent(TunableFilterEventType.InitBeginWaiting);
                            }
                            notifiedStatusUpdated = true;
                            System.Threading.Thread.Sleep(100);
                        }
                        else
                        {
                            if (notifiedStatusUpdated)
                            {
                                FenteRia.Log.TraceInformation("Tunable filter power OK");
                                FireTunableFilterEvent(TunableFilterEventType.Idle);
                            }
                            this.TunableFilter.Connect(comPort, true);
                            FenteRia.Log.TraceDebug("Connected to ActronLCTF - S/N: {0}", TunableFilter.IdentityInformation.SerialNumber);
                            break;
                        }
                    }
                    catch (TunableFilterException)
                    {
                        // Each failed attempt is disconnected so the next one starts from a closed
                        // port rather than a half-open connection.
                        this.TunableFilter.Disconnect();
                        if (DateTime.UtcNow > timeLimit)
                        {
                            throw;
                        }
                    }
                }
            }
        }


        protected override void MakeSafeForObjectiveChange()
        {
            // Z is put in its safe status before an objective change.
            this.Stage.SetZMechStatus(ZMechanismStatus.Safe);
        }

        protected override void MakeSafeForLoadUnload()
        {
            base.MakeSafeForLoadUnload();

            // The truck moves to the calibration position only when no objective is mounted or the
            // default objective is current. Other objectives keep their truck position through
            // load and unload.
            if (this.ScopeInfo.CurrentObjective == null || this.ScopeInfo.CurrentObjective.Name == LctfWhitelist.DefaultObjectiveName)
            {
                this.SetObjectiveFilterAndLctfTruck(
                    LctfWhitelist.CalLctfXTruckPositionNm,
                    this.ScopeInfo.BrightfieldFilter,
                    TunableFilterPosition.Calibration);
            }
        }


        protected override void MakeSafeToInitializeImpl()
        {
            // Devices are made safe concurrently. A failure in any of them surfaces as an
            // AggregateException from Parallel.ForEach.
            Parallel.ForEach<Acq.IComplexSetup>(this.ComplexSetupDevices, a => a.MakeSafeToInitialize());
        }

        /// <summary>
        /// Compensate for timing and software problems in camera drivers
        /// </summary>
        protected void SetupComponentsAfterInitialization()
        {
            // The usable ROI is derived from the sensor's reported size, so the patch sizes depend
            // on the connected camera model.
            Point canonical = this.ImagingSensor.Description.SensorSize;
            this.PhysicalSensorPatch = DataUtilitiesBase.UsableCameraROI(canonical);

            // WARP_BORDER is zero, so the corrected size equals the physical patch size. For
            // example, a 2048x2048 usable ROI stays 2048x2048. A non-zero border would shrink both
            // sides by that amount.
            SetCorrectedSensorPatchSize(this.PhysicalSensorPatch.Size - new Size(WARP_BORDER, WARP_BORDER));

            ConfigureSensorTrigger();
            // The illumination pulse length follows every exposure change the sensor reports, so
            // light and exposure stay matched without callers setting both.
            this.TriggeredImagingSensor.ExposureTimeChangedEvent += ((float exposure) => this.m_illuminationManager.ExposureMs = (exposure));
            // Software trigger requests from the sensor are routed to the trigger manager, which
            // fires the camera.
            this.TriggeredImagingSensor.RequestTriggerEvent += this.TriggerCameraForFrame;

            // Illumination starts pulsed from the fluorescence lamp with every band disabled, so
            // no band lights until one is selected.
            this.m_illuminationManager.SelectFLOperatingPower(FLPowerSelection.LandingHigh);
            this.m_illuminationManager.Style = IllumMgr.LightingStyle.Pulsed;
            this.m_illuminationManager.PostPulseDelayMs = ConfigHelperBase.FluorescencePostPulseTriggerDelay;
            this.m_illuminationManager.Source = IllumMgr.LightSource.FluorescenceLamp;
            this.m_illuminationManager.DisableAllFlBands();

            // Single-frame triggering is the default until an acquisition reconfigures it.
            this.m_triggerManager.ConfigureSingleFrame();


            // The stage is parked at a location that is safe at any speed before Z precision and
            // status handlers are set.
            this.MoveStageToStartingLocation();

            // Z moves are accepted within 0.5 µm. The settle wait is the subclass Z settle time
            // plus 10 ms.
            this.SetZMotionPrecision(0.5, this.ZStageSettleTimeMs + 10);

            this.Stage.ZMechanismStatusChangedEvent += this.OnZMechanismStatusChanged;

            // Position 0 of the mounted objectives and filters is selected as the starting
            // configuration.
            Objective lowestMag = this.Scope.ObjectiveStore.MountedByPosition[0];
            this.Scope.SelectObjective(lowestMag);
            Mango.Data.FilterPair initialFilter = this.Scope.FilterStore.MountedByPosition[0];
            this.Scope.SelectEpiFilter(initialFilter);
        }

        private void TriggerCameraForFrame()
        {
            this.m_triggerManager.TriggerCamera();
        }
        void OnZMechanismStatusChanged(ZMechanismStatus s)
        {
            // Each Z mechanism status change is timestamped in UTC for the drift strategy.
            ICompensateDrift strategy = this.DriftCompensationStrategy;
            if (strategy != null)
                strategy.UpdateStatus(DateTime.UtcNow, s);
        }

        protected void ConfigureSensorTrigger()
        {
            Dralaren.Acquisition.ITriggeredImagingSensor sen = this.TriggeredImagingSensor;
            // Configure trigger in (pip 1/2 - "IN(START)") "Software"
            sen.ConfigureTriggerIn(Dralaren.Acquisition.TriggerInType.Software, 0);
            // Configure trigger out (pip 3/4 - "OUT(END)") "EXPOSURE"
            sen.ConfigureTriggerOut(Dralaren.Acquisition.TriggerOutType.Exposure, 0f);
        }

        protected override void DisconnectImpl()
        {
            if (this.IsConnected)
            {
                // The base disconnect runs first, then the filter and sensor are closed.
                base.DisconnectImpl();

                this.TunableFilter.Disconnect();
                this.ImagingSensor.Disconnect();
            }

            // The DSP link is closed whether or not the rest of the instrument reported connected,
            // since it can stay open independently.
            if (m_dspController != null)
                m_dspController.CommandProcessor.Disconnect();
        }

        public override void AfterHardwareInitialized()
        {
        }



        protected override void ConfigureForFLShutterState(Acq.ShutterState st)
        {
            base.ConfigureForFLShutterState(st);

            switch (st)
            {
                case Acq.ShutterState.Open:
                    m_illuminationManager.Source = IllumMgr.LightSource.FluorescenceLamp;
                    // The lamp is enabled after the source is selected. The post-pulse delay is
                    // reset because the brightfield path sets a different one.
                    m_illuminationManager.FlLampEnabled = true;
                    m_illuminationManager.PostPulseDelayMs = ConfigHelperBase.FluorescencePostPulseTriggerDelay;
                    break;

                case Acq.ShutterState.Closed:
                    m_illuminationManager.FlLampEnabled = false;
                    break;

                default:
                    // Any shutter state other than Open or Closed is rejected.
                    throw EnumUtils.UnrecognizedException(st, "ScanSettingsQNX.ShutterState");
            }
        }

        protected override void ConfigureForTransLampState(Acq.LampState st)
        {
            base.ConfigureForTransLampState(st);

            var previousState = m_illuminationManager.Source;

            switch (st)
            {
                case Acq.LampState.On:
                    m_illuminationManager.Source = IllumMgr.LightSource.BrightFieldLamp;
                    m_illuminationManager.PostPulseDelayMs = ConfigHelperBase.BrightfieldLampPostPulseDelayMs;
                    break;

                case Acq.LampState.Off:
                    // Turning the transmitted lamp off clears the source only if brightfield was
                    // the active source. An active fluorescence source is left untouched.
                    if (previousState == IllumMgr.LightSource.BrightFieldLamp)
                        m_illuminationManager.Source = IllumMgr.LightSource.None;
                    break;

                default:
                    // Any lamp state other than On or Off is rejected.
                    throw EnumUtils.UnrecognizedException(st, "ScanSettingsQNX.TransLampState");
            }
        }

        public IEnumerable<LEDBand> GetLEDBands(ExcitedFilterPair efp)
        {
            return m_ledBandSelMgr.GetLEDBands(efp, m_illuminationManager.Bands, this);
        }

        public virtual void SetWideFOVImaging()
        {
            this.SetObjectiveFilterAndLctfTruck(LctfWhitelist.WideFieldOfViewXTruckPositionNm,
                                                this.ScopeInfo.BrightfieldFilter,
                                                TunableFilterPosition.Widefield);
        }

        public void SelectFLLedPower(FLPowerSelection powerLevel)
        {
            m_illuminationManager.SelectFLOperatingPower(powerLevel);
        }

        public void SetXYMotionPrecision(double toleranceMicrons, int settleTimeMs)
        {
            this.Stage.SetXYMotionPrecision(toleranceMicrons, settleTimeMs);
        }

        void SetZMotionPrecision(double toleranceMicrons, int settleTimeMs)
        {
            this.Stage.SetZMotionPrecision(toleranceMicrons, settleTimeMs);
        }

        public void MoveToXAtSpeed(double xUserMicrons, double mmPerSec, bool waitForTrigger = false)
        {
            // Converts mm/s to µm/s for the stage. For example, 2.5 mm/s becomes 2500 µm/s.
            double umPerSec = mmPerSec * 1000;
            this.Stage.MoveToXAtVelocity(xUserMicrons, umPerSec, waitForTrigger);
        }

        public void WaitForXStageMotionComplete()
        {
            this.Stage.WaitForXMotionComplete();
        }

        public void WaitForZStageMotionComplete()
        {
            this.Stage.WaitForZMotionComplete();
        }

        public void TriggerPendingXZMoves()
        {
            this.Stage.TriggerPendingXZMoves();
        }

        public IEnumerable<Pair<int, int>> GetXZCounts(IEnumerable<Pair<double, double>> xzSites)
        {
            return this.Stage.GetXZCounts(xzSites);
        }

        public IEnumerable<Pair<int, int>> GetYZCounts(IEnumerable<Pair<double, double>> xzSites)
        {
            return this.Stage.GetYZCounts(xzSites);
        }

        public CameraSettings GetDefaultFluorescentCameraSettings()
        {
            // Contention risk 3 and ADC rate index 1 select the recommended offset. Settings use
            // 12 bits, high readout speed and the full physical patch.
            byte contentionRisk = 3;
            byte adcRateInd = 1;

            int offset = this.TriggeredImagingSensor.RecommendedOffset(adcRateInd, contentionRisk);
            Rectangle subframe = this.PhysicalSensorPatch;
            var settings = new CameraSettings(contentionRisk, offset, 12, ReadoutSpeed.High, adcRateInd, subframe);

            return settings;
        }

        public List<T> Take4xFiducialImages<T>(List<FenteRia.PointD_3D> sites, float expMs, ImagePipelineDelegate<T> projection)
        {
            return new Take4xFiducialImages<VectorizedSlideScanner>(this, m_illuminationManager, m_triggerManager, this.TriggeredImagingSensor, expMs).AcquireAndProject(sites, projection);
        }

        public float[] AutoExposeLabel(float? maxExpMs, int artifactRegionIndex)
        {
            var autoExposeLabel = new Scanner.Hardware.Impl.AutoExposeLabel(this, m_illuminationManager, this.TriggeredImagingSensor, m_triggerManager, Rectangle.Empty, artifactRegionIndex, maxExpMs);
            return autoExposeLabel.FindExposures();
        }

        public ILiveViewTaker<ushort[,]> FLImageInPlaceTaker(AcqResolution resolution, ExcitedFilterPair excitedfilter, float exposureMs, bool applyCompensation)
        {
            return new TakeSinglePlaneFLImage(this, m_illuminationManager, m_triggerManager, this.TriggeredImagingSensor, resolution, new ExposureExcitedFilterPair(exposureMs, excitedfilter), applyCompensation);
        }

        public ILiveViewTaker<ushort[,]> FLMsiInPlaceTaker(SpectralSegmentRules rules, AcqResolution resolution, float exposureMs, bool applyCompensation)
        {
            return new TakeSinglePlaneFLMsi(this, m_illuminationManager, m_triggerManager, this.TriggeredImagingSensor, resolution, this.VectorizedTunableFilter, rules, exposureMs, applyCompensation);
        }

        /// <summary>
        /// Perform a auto-exposure sweep of the current FL scan settings
        /// </summary>
        /// <param name="maxExpMs">The maximum exposure time under which to constrain this search</param>
        /// <param name="ignoreSatPopFrac">
        /// The total fraction of the image in the uppermost bin (100% maximal pixels)
        /// which are to be ignored (i.e. - allowable image "artifacts")
        /// </param>
        /// <param name="fsMargin">The nominal level below which is FS
        /// -OR- which must be avoided and at which point we decrease the exposure</param>
        /// <param name="gainRange">Selects the appropriate gain level</param>
        /// <returns>The optimal exposure found for the scan</returns>
        public float AutoExposeFL(Scanner.Data.AcqResolution resolution,
                                  ExcitedFilterPair excitedFilter,
                                  Rectangle sensorRoi,
                                  float? maxExpMs,
                                  double ignoreSatPopFrac,
                                  double fsMargin,
                                  FLCameraGain gainRange = FLCameraGain.Auto)
        {
            // The fractions are passed inverted. For example, ignoreSatPopFrac 0.001 becomes
            // 0.999, and fsMargin 0.1 becomes 0.9 of full scale.
            var afe = new AutoExposeFL(
                          this,
                          this.m_illuminationManager,
                          this.TriggeredImagingSensor,
                          this.m_triggerManager,
                          excitedFilter,
                          resolution,
                          sensorRoi,
                          maxExpMs,
                          1 - ignoreSatPopFrac,
                          1 - fsMargin,
                          gainRange);
            // Fluorescence mode is set after the helper is built and before the search runs, so
            // every trial exposure is taken in fluorescence mode.
            this.SetupForImagingMode(EImagingMode.im_Fluorescence);

            return afe.FindExposure();
        }

        public Pair<float, int> AutoExposeFLMsi(AcqResolution resolution, SpectralSegmentRules rules, Rectangle sensorRoi, float? maxExpMs, double ignoreSatPopFrac, double fsMargin)
        {
            // Uses the same inversion of the two fractions as AutoExposeFL, but this method does
            // not switch the imaging mode itself.
            var afe = new Scanner.Hardware.Impl.AutoExposeFLCube(this, m_illuminationManager, this.TriggeredImagingSensor, m_triggerManager, rules, this.VectorizedTunableFilter, resolution, sensorRoi, maxExpMs, 1 - ignoreSatPopFrac, 1 - fsMargin);
            return afe.GetExposureAndBrightestStateIndex();
        }

        public List<T> TakeFluorescentZSeries<T>(PointD xySite, double zStart, double zStep, int imageCount, AcqResolution resolution, ExcitedFilterPair excitedFilter, float expMs, bool applyCompensation, ImagePipelineDelegate<T> projection)
        {
            var acquire = new TakeFluorescentZSeries(this, m_illuminationManager, m_triggerManager, this.TriggeredImagingSensor, resolution, excitedFilter, expMs, applyCompensation);
            // Caps the series at 100 images. A request for 250 yields 100, while smaller counts
            // pass through unchanged.
            imageCount = Math.Min(100, imageCount);
            return acquire.AcquireAndProject(xySite, zStart, zStep, imageCount, projection);
        }

        /// <summary>
        /// Takes a Fluorescent row reference image
        /// </summary>
        /// <param name="y">The Y-value of the few rows we want</param>
        /// <param name="xzSites">The XZ sites.</param>
        /// <param name="objectiveName">Name of the objective.</param>
        /// <param name="expMs">The exposure (ms)</param>
        public List<Pair<IntPtr, FilteredImageInfo<ExcitedFilterPair>>> TakeFluorescentReferences
        (
            double y,
            List<Pair<double, double>> xzSites,
            string objectiveName,
            ExcitedFilterPair excitedFilter,
            float expMs,
            FLCameraGain gainRange = FLCameraGain.Auto
        )
        {
            var acq = new TakeFluorescentReferenceRow(this, m_illuminationManager, m_triggerManager, this.TriggeredImagingSensor, objectiveName, excitedFilter, expMs, gainRange);

            return acq.Acquire(y, xzSites);
        }

        /// <summary>
        /// Uses this scanner to perform an online Fluorescent strip acquisition
        /// </summary>
        /// <returns>Image[z=0], (optional)(future) Image[z=StripsDrawn], OverviewScanInfo</returns>
        public List<T> TakeFLStrip<T>(PointD_3D from,
                                      double toX,
                                      ExcitedFilterPair pair,
                                      double overlap,
                                      float expMs,
                                      AcqResolution resolution,
                                      List<Pair<double, double>> xzTable,
                                      Func<StripImagePipelineInfo, T> projection,
                                      Action failedStripCleanup)
        {
            var stripFL = new TakeFLStrip(this, m_illuminationManager, m_triggerManager, this.TriggeredImagingSensor, resolution, expMs, pair, overlap);
            return stripFL.AcquireAndProjectStripFL(from, toX, xzTable, projection, failedStripCleanup);
        }

        public void UpdateTunableFilterToBand(SpectralSegmentRules band)
        {
            this.VectorizedTunableFilter.SelectConfiguration(band.TuningInfo.Bandwidth);
            // Only the first state of the home-state-only band is applied, after the bandwidth
            // configuration is selected.
            this.VectorizedTunableFilter.SetOpticalState(BandUtilities.HomeStateOnly(band).TuningInfo.States.First());
        }

        /// <summary>
        /// Capture FL image at a given set of XYZ coordinates, which have been pre-checked to be in the focus range.
        /// Also, sets the filter configuration
        /// </summary>
        /// <returns>inner index is z position</returns>
        public List<T> TakeFluorescentMsiZSeries<T>(PointD xySite, double zStart, double zStep, int imageCount, AcqResolution resolution, SpectralSegmentRules rules, float expMs, bool applyCompensation, ImagePipelineDelegate<T> projection)
        {
            // The rules are reduced to their home state only, so each Z plane is taken at one
            // filter state.
            return new TakeFluorescentMsiZSeries(this, m_illuminationManager, m_triggerManager,
                this.TriggeredImagingSensor, resolution, this.VectorizedTunableFilter, BandUtilities.HomeStateOnly(rules), expMs, applyCompensation)
                .AcquireAndProject(xySite, zStart, zStep, imageCount, projection);
        }

        /// <summary>
        ///  Capture at a set of sites, not applying any image compensation
        /// </summary>
        /// <param name="sites"> XYZ test sites, z should be set to dummy value</param>
        /// <param name="rules">Imaging information</param>
        /// <param name="exposureMs">Exposure to use (not calculated locally)</param>
        /// <returns>the total set of captured sites</returns>
        public List<ICube> TakeFLCubeReferences(List<PointD_3D> sites, string objectiveName, SpectralSegmentRules rules, float exposureMs)
        {
            // References use resolution index One for the named objective, the full sensor
            // (Rectangle.Empty) and no image compensation.
            return new TakeFLCubes<VectorizedSlideScanner>(this, m_illuminationManager, m_triggerManager,
                this.TriggeredImagingSensor,
                new AcqResolution(this.Scope.GetObjectiveByName(objectiveName), (byte)TurretResolutionIndex.One),
                this.VectorizedTunableFilter, rules, exposureMs, Rectangle.Empty, false)
                .Acquire(sites).ToList();
        }

        /// <summary>
        ///  Capture multi-spectral images at a set of sites, applying image compensation
        /// </summary>
        /// <param name="sites">All of the sites to capture, each projected to XY (Z is calculated from the re-imaging)</param>
        /// <param name="rules">The list of filter/bandwidth configurations to apply for each site</param>
        /// <param name="exposureMs">The exposure time, in milliseconds, for each capture</param>
        /// <returns>the sorted list of cubes</returns>
        public List<ICube> TakeFLCubes(List<PointD_3D> sites, AcqResolution resolution, SpectralSegmentRules rules, float exposureMs, Rectangle sensorRoi)
        {
            // Unlike the reference capture, these cubes use the caller's ROI and resolution and
            // apply compensation.
            return new TakeFLCubes<VectorizedSlideScanner>(this, m_illuminationManager, m_triggerManager,
                this.TriggeredImagingSensor, resolution,
                this.VectorizedTunableFilter, rules, exposureMs, sensorRoi, applyImageCompensation: true)
                .Acquire(sites).ToList();
        }

        /// <summary>
        /// Set the name and store for FluorescenceReferenceStore
        /// </summary>
        /// <param name="storeFolderPath">The folder path</param>
        /// <param name="objStore">The objStore for the current objective</param>
        void SetupFluorescentReferenceStore(string storeFolderPath, Mango.Data.ObjectiveStore objStore)
        {
            string refPath = Path.Combine(storeFolderPath, "FluorescenceReference");
            this.FluorescenceReferenceStore = new FluorescenceReferenceStore(refPath, objStore);
        }
    }
}
