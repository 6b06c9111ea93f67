/*
 * Coordinates a microscope, a motorized stage, an optional slide loader, a tunable filter truck,
 * an imaging sensor and a tunable filter behind one slide-scanner object, which subclasses
 * specialise through abstract and virtual hooks. The constructor loads objective and filter-pair
 * stores from disk, wires stage and loader events, and records the devices in m_devices, from
 * which ComplexSetupDevices picks those that take part in the lifecycle. Callers are expected to
 * run Connect, then MakeSafeToInitialize and InitializeAfterConnect, and finally
 * ShutdownBeforeDisconnect and Disconnect, which Dispose performs in that order. Hardware events
 * are relayed to this class's own events, and load, unload and region moves call safety hooks
 * before the hardware moves.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using static Dralaren.Acquisition.Instrument;
using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition
{
    public abstract partial class SlideScannerBase<TScope, TStage, TLoader, TMaterial> :
        ISlideScanner, IComplexSetup, IDisposable
        where TScope : IMicroscope where TStage : IMotorizedStage where TLoader : ILoader<TMaterial> where TMaterial : class
    {
        #region CSS Additions -----------------------------------------------------------
        /// <summary>
        /// Band last applied by SetBand; null until the first successful call, and left unchanged
        /// when SetBand fails.
        /// </summary>
        SpectralSegmentBasis m_currentBand = null;
        public event Action<SpectralSegmentBasis> BandSelectedEvent;
        /// <summary>
        /// Raised for each position the stage reports, relayed through OnStagePositionChanged.
        /// </summary>
        public event Action<PointD_3D> StagePositionChangedEvent;
        /// <summary>
        /// Relayed through OnCassettesPresentChanged, which is subscribed only when a loader was
        /// present at construction.
        /// </summary>
        public event Action<int> CassettesPresentChangedEvent;
        public event Action<ScopeNotification> ScannerChangedScopeEvent;
        public event Action<TunableFilterEventType> TunableFilterExerciseEvent;

        /// <summary>
        /// Each Fire method checks for subscribers before invoking, so raising an event with no
        /// handlers does nothing instead of throwing NullReferenceException.
        /// </summary>
        void FireBandSelectedEvent(SpectralSegmentBasis p)
        {
            if (BandSelectedEvent != null)
            {
                BandSelectedEvent(p);
            }
        }

        /// <summary>
        /// Wraps the type and argument in a new ScopeNotification and raises it on
        /// ScannerChangedScopeEvent; SetupForImagingMode uses it to announce mode changes.
        /// </summary>
        void FireScanProgressEvent(ScopeNotification.NotificationType nt, object arg)
        {
            if (ScannerChangedScopeEvent != null)
            {
                ScannerChangedScopeEvent(new ScopeNotification(nt, arg));
            }
        }

        void FireStagePositionChangedEvent(PointD_3D p)
        {
            if (StagePositionChangedEvent != null)
            {
                StagePositionChangedEvent(p);
            }
        }

        void FireCassettesPresentChangedEvent(int p)
        {
            if (CassettesPresentChangedEvent != null)
            {
                CassettesPresentChangedEvent(p);
            }
        }

        /// <summary>
        /// Protected, unlike the other Fire methods, so subclasses can report filter exercise
        /// progress too.
        /// </summary>
        protected void FireTunableFilterEvent(TunableFilterEventType et)
        {
            if (TunableFilterExerciseEvent != null)
            {
                TunableFilterExerciseEvent(et);
            }
        }
        #endregion

        #region ISlideScanner, IComplexSetup implementation -----------------------------

        /// <summary>
        /// Static key names, one per configuration section: instrument, stage, scope and loader.
        /// </summary>
        public static string InstrumentConfigKey { get { return "Instrument"; } }
        public static string StageConfigKey { get { return "Stage"; } }
        public static string ScopeConfigKey { get { return "Scope"; } }
        public static string LoaderConfigKey { get { return "Loader"; } }
        private bool m_showConnectionDialog = true;

        /// <summary>
        /// Scope and stage are dereferenced here, so they must be non-null; a null loader is
        /// tolerated, and HasLoader reports it.
        /// </summary>
        public SlideScannerBase(string storeFolderPath, IOpticsCouplerControl coupler, ITunableFilterTruckControl filterTruck,
            IImagingSensor sensor, Impl.TunableFilter filter, TScope scope, TStage stage, TLoader loader,
            bool showConnectionDialog, ConnectionInformation connectionInfo)
        {
            // Store folders are resolved under storeFolderPath and each store is loaded at once;
            // if a Load throws, construction fails before any device is assigned.
            string path = Path.Combine(storeFolderPath, "Objectives");
            string storeFolder = Path.Combine(storeFolderPath, "FilterPairs");
            string slideTypesStoreFolder = Path.Combine(storeFolderPath, "SlideTypes");
            m_showConnectionDialog = showConnectionDialog;
            var objStore = (new ObjectiveStore(path));
            objStore.Load();
            var filterPairStore = new FilterPairStore(storeFolder);
            filterPairStore.Load();
            var slideTypeStore = new ObjectiveStore(path);
            slideTypeStore.Load();
            ImagingSensor = sensor;
            OpticsCoupler = coupler;
            ConnectionInfo = connectionInfo;
            TunableFilterTruck = filterTruck;
            TunableFilter = filter;
            Scope = scope;
            Scope.ObjectiveStore = objStore;
            Scope.FilterStore = filterPairStore;
            Stage = stage;
            // Stage position changes are relayed through OnStagePositionChanged to this class's
            // StagePositionChangedEvent; nothing here removes the subscription.
            Stage.StagePositionChangedEvent += OnStagePositionChanged;
            Loader = loader;
            // The loader is optional; subscribing only when one is present avoids dereferencing a
            // null Loader.
            if (HasLoader)
            {
                Loader.CassettesPresentChangedEvent += OnCassettesPresentChanged;
            }
            // Loader and TunableFilterTruck may be null here; ComplexSetupDevices drops null
            // entries, so missing devices are skipped in the lifecycle loops.
            m_devices.AddRange(new object[]{ Scope, Stage, Loader, TunableFilterTruck });
        }
        #endregion

        #region Isolate hardware devices from the environment

        /// <summary>
        /// Makes the hardware safe for an action
        /// </summary>
        /// <param name="action">The hardware action we intend to take</param>
        public void MakeSafeFor(HardwareAction action)
        {
            // Dispatches to one hook per action; the load/unload, condenser and door hooks are
            // empty in this class, so without overrides those actions change nothing. An
            // unrecognised value throws the exception built by EnumUtils.UnrecognizedException.
            switch (action)
            {
                case HardwareAction.haChangeObjective:
                    MakeSafeForObjectiveChange();
                    break;
                case HardwareAction.haLoadUnload:
                    MakeSafeForLoadUnload();
                    break;
                case HardwareAction.haChangeCondenser:
                    MakeSafeForCondenserChange();
                    break;
                case HardwareAction.haOpenDoor:
                    MakeSafeForDoorOpen();
                    break;
                default:
                    throw EnumUtils.UnrecognizedException(action, "MakeSafeFor");
            }
        }

        /// <summary>
        /// Overrides ought to be fairly complete.
        /// </summary>
        protected virtual void MakeSafeForDoorOpen()
        {
        }

        protected virtual void MakeSafeForLoadUnload()
        {
        }

        protected virtual void MakeSafeForCondenserChange()
        {
        }

        /// <summary>
        /// Index of the region which the stage will move to.
        /// </summary>
        /// <param name="regionIndex"></param>
        protected virtual void MakeSafeForMoveToRegion(int regionIndex)
        {
        }

        /// <summary>
        /// Overrides ought to call the base class method after their own stuff.
        /// </summary>
        public virtual void AfterHardwareInitialized()
        {
            // The objective-change safety step runs before SelectLowestMagnification switches
            // objectives, the stage goes to the load position only when no slide is on it, and the
            // joystick is enabled last.
            MakeSafeFor(HardwareAction.haChangeObjective);
            SelectLowestMagnification();
            if (!StageInfo.SlideOnStage)
            {
                Stage.MoveToLoadPosition();
            }
            Stage.JoystickEnabled = true;
        }

        /// <summary>
        /// Set true only when InitializeAfterConnect completes without throwing, and back to false
        /// by ShutdownBeforeDisconnect.
        /// </summary>
        public bool IsInitialized { get; private set; }
        private void SetIsInitialized(bool p) { IsInitialized = p; }


        /// <summary>
        /// Set only after MakeSafeToInitializeImpl succeeds; nothing here clears it.
        /// </summary>
        public bool IsSafeToInitialize { get; private set; }
        private void SetIsSafeToInitialize(bool p) { IsSafeToInitialize = p; }

        /// <summary>
        /// True once Connect finishes every step, false after Disconnect; Connect refuses to run
        /// while it is true.
        /// </summary>
        public bool IsConnected { get; private set; }
        private void SetIsConnected(bool p) { IsConnected = p; }

        public ConnectionInformation ConnectionInfo { get; private set; }
        private void SetConnectionInfo(ConnectionInformation p) { ConnectionInfo = p; }

        #endregion
        /// <summary>
        /// Per-sample stage motion time used by EstimatedAcquisitionTimeMs; subclasses can override
        /// it.
        /// </summary>
        protected virtual int AutoFocusMotionTimeMs { get { return 200; } }
        protected IImagingSensor ImagingSensor { get; set; }
        protected Impl.TunableFilter TunableFilter { get; set; }
        public IMicroscopeInfo ScopeInfo { get { return Scope; } }
        protected internal TScope Scope { get; set; }
        public IStageInfo StageInfo { get { return Stage; } }
        protected internal TStage Stage { get; set; }
        /// <summary>
        /// Return object which routes optics coupler commands to the underlying slidescanner.
        /// </summary>
        public IOpticsCoupler OpticsCouplerInfo { get { return OpticsCoupler; } }
        protected internal IOpticsCouplerControl OpticsCoupler { get; set; }
        protected TLoader Loader { get; set; }
        public ILoaderInfo<TMaterial> LoaderInfo { get { return Loader; } }
        /// <summary>
        /// Null when there is no loader or the loader does not implement IManualArmMechanism.
        /// </summary>
        public IManualArmMechanism ManualArmMechanism { get { return Loader as IManualArmMechanism; } }
        public ITunableFilterTruck TunableFilterTruckInfo { get { return TunableFilterTruck; } }
        protected ITunableFilterTruckControl TunableFilterTruck { get; set; }
        /// <summary>
        /// Read by ExerciseFilterIfNeeded, which truncates it to whole minutes; at its default of
        /// zero, any elapsed time since the last exercise triggers another.
        /// </summary>
        protected TimeSpan TunableFilterExerciseValidInterval { get; set; }
        /// <summary>
        /// Configuration key under which ExerciseFilter stores the UTC completion time.
        /// </summary>
        string TunableFilterLastExricisedTimeKey() { return "Config.FilterExerciseTime"; }

        public FluorescenceReferenceStore FluorescenceReferenceStore { get; protected internal set; }
        public WhiteReferenceStore WhiteReferenceStore { get; protected internal set; }
        /// <summary>
        /// LoadMaterialToStage and UnloadMaterialFromStage check this and throw
        /// InvalidOperationException when it is false.
        /// </summary>
        public bool HasLoader { get { return Loader != null; } }

        /// <summary>
        /// this property is expected to be the correct filter to use with the currentmode.
        /// </summary>
        public SpectralSegmentBasis GetCurrentBand() { return m_currentBand; }
        public abstract void SetTransLampState(LampState state);
        protected abstract void SetupForImagingModeImpl(EImagingMode mode);
        public abstract void SetTransLampBrightness(int driveLevel);
        /// <summary>
        /// Removes duplicate references, casts each device to IComplexSetup and drops those that do
        /// not implement it, which also removes null entries such as a missing loader; ToArray
        /// takes a fresh snapshot on every read.
        /// </summary>
        protected IEnumerable<IComplexSetup> ComplexSetupDevices { get {
                    return m_devices
                        .Distinct()
                        .Select(p => p as IComplexSetup)
                        .Where(p => p != null)
                        .ToArray();
            } }

        protected abstract void ConnectImagingSensorImpl();
        protected abstract void ConnectTunableFilterImpl();

        public void Connect()
        {

            if (IsConnected)
                throw new InvalidOperationException("Must be disconnected before connecting");
            // Filter and sensor connect through subclass hooks before the shared devices;
            // IsConnected is set only if every step returns, so a throwing device leaves it false
            // with earlier connections still open.
            ConnectTunableFilterImpl();
            ConnectImagingSensorImpl();
            foreach (var dev in ComplexSetupDevices)
            {
                dev.Connect();
            }
            SetIsConnected(true);
        }

        public void MakeSafeToInitialize()
        {
            try
            {
                // The flag is set only on success; failures are logged and rethrown by the bare
                // throw, which keeps the original stack trace.
                MakeSafeToInitializeImpl();
                SetIsSafeToInitialize(true);
            }
            catch (Exception e)
            {
                Log.TraceError("SlideScannerBase.MakeSafeToInitialize caught and rethrowing an exception", e);
                throw;
            }
        }

        public void InitializeAfterConnect()
        {
            try
            {
                // Same pattern as MakeSafeToInitialize: IsInitialized changes only when the whole
                // initialisation succeeds.
                InitializeAfterConnectImpl();
                SetIsInitialized(true);
            }
            catch (Exception e)
            {
                Log.TraceError("SlideScannerBase.InitializeAfterConnect caught and rethrowing an exception", e);
                throw;
            }
        }

        public void ShutdownBeforeDisconnect()
        {
            // No try here: if the shutdown hook throws, IsInitialized stays true.
            ShutdownBeforeDisconnectImpl();
            SetIsInitialized(false);
        }

        public void Disconnect()
        {
            // If DisconnectImpl throws, IsConnected stays true and a later Connect throws
            // InvalidOperationException.
            DisconnectImpl();
            SetIsConnected(false);
        }

        public void Dispose()
        {
            // Shutdown runs before disconnect, as in the manual sequence; Dispose does not check
            // IsConnected first.
            ShutdownBeforeDisconnect();
            Disconnect();
        }

        protected virtual void MakeSafeToInitializeImpl()
        {
            // Each complex device is asked to make itself safe; the first one that throws stops
            // the loop.
            foreach (var dev in ComplexSetupDevices)
            {
                dev.MakeSafeToInitialize();
            }
        }
        protected virtual void InitializeAfterConnectImpl()
        {
            foreach (var dev in ComplexSetupDevices)
            {
                dev.InitializeAfterConnect();
            }
            // The subscription made here is removed in ShutdownBeforeDisconnectImpl, so each
            // initialisation should be paired with one shutdown to avoid duplicate handlers.
            Scope.UserChangedScopeEvent += OnUserChangedScope;
        }
        protected virtual void ShutdownBeforeDisconnectImpl()
        {
            // The truck is parked in the no-filter position before the devices shut down;
            // TunableFilterTruckInfo returns the same object as TunableFilterTruck.
            if (TunableFilterTruckInfo != null)
            {
                TunableFilterTruck.SetTunableFilterPosition(TunableFilterPosition.ftp_NonFilter);
            }
            foreach (var dev in ComplexSetupDevices)
            {
                // Devices that never finished initialising are skipped rather than shut down.
                if (!dev.IsInitialized)
                {
                    continue;
                }
                dev.ShutdownBeforeDisconnect();
            }
            Scope.UserChangedScopeEvent -= OnUserChangedScope;
        }
        protected virtual void DisconnectImpl()
        {
            // The imaging sensor is disposed here directly, since it is not held in m_devices.
            ImagingSensor.Dispose();
            foreach (var dev in ComplexSetupDevices)
            {
                dev.Disconnect();
            }
        }

        /// <summary>
        /// Hook for user actions on the scope, called only while subscribed between
        /// InitializeAfterConnect and ShutdownBeforeDisconnect; empty here.
        /// </summary>
        protected virtual void OnUserChangedScope(ScopeNotification notification)
        {

        }

        #region Duplicates of ISlideScanner

        public FenteRia.SizeD Get_MPP(string objectiveName)
        {
            // Microns per pixel: the sensor pixel size in nanometres over 1000 times the coupler
            // and objective magnification. Example: 6500 nm pixels, coupler 1 and a 20x objective
            // give 6500 / (1000 × 1 × 20) = 0.325 µm per pixel.
            return (new FenteRia.SizeD(new System.Drawing.SizeF(ImagingSensor.PixelInfo.xSizeNm, ImagingSensor.PixelInfo.ySizeNm))) /
                (1000f * OpticsCouplerInfo.Magnification * Scope.Magnification(objectiveName));
        }

        public void EnableJoystick(bool enabled)
        {
            Stage.JoystickEnabled = enabled;
        }

        public void EnableScopeControls(bool enabled)
        {
            Scope.SetUserControlsEnabled(enabled);
        }

        /// <summary>
        /// May move the Z axis and either forcibly turn off or remove the condenser lens (if present).
        /// Makes the scope safe for this operation by all appropriate mechanisms.
        /// </summary>
        /// <param name="cassetteIndex"></param>
        /// <param name="slotIndex"></param>
        public void LoadMaterialToStage(int cassetteIndex, int slotIndex)
        {
            if (!HasLoader)
                throw new InvalidOperationException("No loader attached");
            Log.TraceInformation("Starting to load cassette: {0} slot: {1}", cassetteIndex, slotIndex);
            try
            {
                // The scope goes to its lowest objective and is made safe for loading before the
                // loader moves; after the load, the objective-change safety step runs so
                // objectives can be switched again.
                MakeMicroscopeSafe();
                Loader.Load(cassetteIndex, slotIndex);
                MakeSafeFor(HardwareAction.haChangeObjective);
            }
            catch (MaterialHandlingException)
            {
                // Only MaterialHandlingException triggers ReportEmergency before rethrowing; other
                // exception types pass through without it.
                ReportEmergency();
                throw;
            }
            // This check sits outside the try, so a slide missing after an otherwise successful
            // load throws MaterialHandlingException without ReportEmergency.
            if (!StageInfo.SlideOnStage)
            {
                throw new MaterialHandlingException("Slide did not appear where expected after load complete.");
            }
            Log.TraceInformation("Completed loading cassette: {0} slot: {1}", cassetteIndex, slotIndex);
        }

        /// <summary>
        /// May move the Z axis and either forcibly turn off or remove the condenser lens (if present).
        /// Makes the scope safe for this operation by all appropriate mechanisms.
        /// </summary>
        /// <param name="cassetteIndex"></param>
        /// <param name="slotIndex"></param>
        public void UnloadMaterialFromStage(int cassetteIndex, int slotIndex)
        {
            if (!HasLoader)
                throw new InvalidOperationException("No loader attached");
            Log.TraceInformation("Starting to unload cassette: {0} slot: {1}", cassetteIndex, slotIndex);
            try
            {
                // Unloading uses the same safety step and emergency handling as loading, but
                // checks nothing on the stage afterwards and runs no objective-change step.
                MakeMicroscopeSafe();
                Loader.Unload(cassetteIndex, slotIndex);
            }
            catch (MaterialHandlingException)
            {
                ReportEmergency();
                throw;
            }
            Log.TraceInformation("Completed unloading cassette: {0} slot: {1}", cassetteIndex, slotIndex);
        }

        private void MakeMicroscopeSafe()
        {
            // Lowest magnification is chosen first, then the load/unload hook runs; both load and
            // unload rely on this order.
            SelectLowestMagnification();
            MakeSafeFor(HardwareAction.haLoadUnload);
        }

        protected virtual void SelectLowestMagnification()
        {
            // Picks the objective with the smallest ActualMag; OrderBy is stable, so ties go to
            // the first one listed, and an empty objective list makes First throw
            // InvalidOperationException.
            SelectObjective(ScopeInfo.Objectives.OrderBy(p => p.ActualMag).First().Name);
        }

        public void SetBand(SpectralSegmentBasis segment)
        {
            // Asking for the current band again returns early, so no hardware command is sent and
            // no BandSelectedEvent is raised.
            if (m_currentBand.ValueEqualsSafe(segment))
            {
                return;
            }
            try
            {
                var bands = new SpectralSegmentBasis[] { segment };
                // The scope filter is switched before the subclass hook, and m_currentBand is
                // updated only after both succeed; on failure the old band remains, so a repeat
                // call retries instead of returning early.
                Scope.SelectEpiFilter(segment.FilterPair);
                ConfigureForEpiFilter(segment.FilterPair);
                this.m_currentBand = segment;
                FireBandSelectedEvent(segment);
            }
            catch (Exception e)
            {
                Log.TraceError(e.Message, e);
                throw;
            }
        }

        #endregion
        #region Optics/motion control and accessors
        public void ScanBarcodesInCassette(int cassetteIndex)
        {
            Loader.ScanBarcodesInCassette(cassetteIndex);
        }

        public void MapMaterialsInCassette(int index)
        {
            // Maps the cassette without reading IDs in place.
            Loader.MapMaterialsInCassette(index, readIdsInPlace: false);
        }

        public bool ReinventoryAndCheckForMaterialPresence(int cassetteIndex, int slotIndex)
        {
            return Loader.ReinventoryAndCheckForMaterialPresence(cassetteIndex, slotIndex);
        }

        public void SetupForImagingMode(EImagingMode mode)
        {
            // The event fires only after the subclass hook returns, so a failed mode change is not
            // announced.
            SetupForImagingModeImpl(mode);
            FireScanProgressEvent(ScopeNotification.NotificationType.ImagingModeChanged, mode);
        }

        protected virtual void ConfigureForTransLampState(LampState st)
        {
        }

        protected virtual void ConfigureForFLShutterState(ShutterState st)
        {
        }

        protected virtual void ConfigureForEpiFilter(FilterPair fp)
        {
        }

        public void SetObjectiveFilterAndLctfTruck(string objectiveName, FilterPair filterPair, TunableFilterPosition lctfPosition)
        {
            // Unlike SetBand, this neither updates m_currentBand nor raises BandSelectedEvent.
            Scope.SelectEpiFilter(filterPair);
            ConfigureForEpiFilter(filterPair);
            // The objective is matched with NameHelpers.NamesMatch and then selected by the
            // scope's own spelling of its name; with no match First throws, after the epi filter
            // has already changed.
            var obj = ScopeInfo.Objectives.First(p => NameHelpers.NamesMatch(p.Name, objectiveName));
            SelectObjective(obj.Name);
            // The truck is optional; without one, lctfPosition is ignored.
            if (TunableFilterTruck != null)
            {
                TunableFilterTruck.SetTunableFilterPosition(lctfPosition);
            }
        }

        public void MoveToRegionCenter(int index)
        {
            // The subclass hook runs with the same index before the stage moves.
            MakeSafeForMoveToRegion(index);
            Stage.MoveToRegionCenter(index);
        }

        private void OnStagePositionChanged(PointD_3D p)
        {
            FireStagePositionChangedEvent(p);
        }

        public bool PointIsWithinUserLimits(PointD p)
        {
            // The point is converted with ToPoint before it is tested against the stage's region
            // motion limits.
            return StageInfo.RegionMotionLimits.Contains(p.ToPoint);
        }

        public void MoveToZ(double z)
        {
            Stage.MoveToZ(z);
        }
        public void MoveToXY(PointD xy)
        {
            Stage.MoveToXY(xy);
        }

        public void MoveToXYZ(PointD_3D p)
        {
            Stage.MoveToXYZ(p);
        }

        public void MakeCurrentZPositionNominal()
        {
            // The Z coordinate is logged before the reset, so the old focus position stays in the
            // log.
            Log.TraceInformation("Reset Nominal Focus " + StageInfo.CurrentPosition.Z);
            Stage.MakeCurrentZPositionNominal();
        }
        #endregion

        /// <summary>
        /// Returns false for any stage other than SimulatedStage.
        /// </summary>
        internal bool WasMakeNominalFocusCalledForTest()
        {
            bool ret = false;
            if (this.Stage is SimulatedStage)
                ret = (this.Stage as SimulatedStage).WasMakeNominalFocusCalledForTest();
            return ret;
        }

        internal void SetSlidesAndBarCodesForTest(Slide[] slides, string[] barcodes)
        {
            // Does nothing unless the loader is a SimulatedSlideLoader; SetBarcodesForTest behaves
            // the same way.
            if (this.Loader is SimulatedSlideLoader)
                (this.Loader as SimulatedSlideLoader).ConfigureSlidesForTest(slides, barcodes);
        }
        internal void SetBarcodesForTest(string[] barcodes)
        {
            if (this.Loader is SimulatedSlideLoader)
                (this.Loader as SimulatedSlideLoader).ConfigureBarcodesForTest(barcodes);
        }

        private void OnCassettesPresentChanged(int p)
        {
            FireCassettesPresentChangedEvent(p);
        }

        private void ExerciseFilter()
        {
            // Blocks the caller, polling IsReady every 20 ms and raising an underway event on each
            // poll until the filter reports ready.
            TunableFilter.StartExercise();
            FireTunableFilterEvent(TunableFilterEventType.tfet_ExerciseBegun);
            while (!TunableFilter.IsReady)
            {
                FireTunableFilterEvent(TunableFilterEventType.tfet_ExerciseUnderway);
                System.Threading.Thread.Sleep(20);
            }
            // The time is recorded in UTC after the filter is ready, matching the DateTime.UtcNow
            // comparison in ExerciseFilterIfNeeded.
            FenteRia.ConfigUtils.Set(TunableFilterLastExricisedTimeKey(), DateTime.UtcNow);
            FireTunableFilterEvent(TunableFilterEventType.tfet_ExerciseComplete);
        }

        /// <summary>
        /// this method is expected to be used *after* a call to SetBand has set the
        /// hardware to the configuration desired for a given capture. It estimates
        /// how long the capture will take.
        /// </summary>
        /// <param name="bands"></param>
        /// <param name="bitDepth"></param>
        /// <returns></returns>
        public double EstimatedAcquisitionTimeMs(IEnumerable<SpectralSegmentBasis> bands, SpectralSegmentBasis autoFocusBand, int bitDepth)
        {
            // Per-image transfer overhead in ms: 50 for 8-bit images, 150 for any other bit depth.
            var overheadPerImage = bitDepth == 8 ? 50 : 150;
            float ExToTotal(float p)
            {
                return p + overheadPerImage;
            }
            // estimate how long this band set will take-- basically each exposure time, plus an overhead
            // which covers the transfer time of an image.
            List<float[]> exposureGroups = bands.ExposureTimeGroups().ToList();
            // Counts one epi switch per exposure group, but only when there is more than one
            // group; for example, 3 groups add 3 switches and a single group adds none.
            int numberOfExtraEpiSwitches = exposureGroups.Count > 1 ? exposureGroups.Count : 0;
            // An autofocus band that differs from both the first and the last band adds two
            // switches; when autoFocusBand is set, First and Last throw on an empty bands
            // sequence.
            if (autoFocusBand != null && autoFocusBand != bands.First() && autoFocusBand != bands.Last())
            {
                numberOfExtraEpiSwitches += 2;
            }
            // Autofocus is estimated as 10 samples, each costing stage motion, the autofocus
            // band's first exposure and the image overhead. Example: 16-bit (150 ms overhead), 200
            // ms motion and 5 ms exposure give 10 × 355 = 3550 ms; with no autofocus band it is 0.
            double autoFocusTime = (autoFocusBand == null) ? 0 : 10f /*move stage*/ * (AutoFocusMotionTimeMs + autoFocusBand.Exposure[0] + overheadPerImage /*10 is a rough # of samples it takes to verify maximal focus position*/);
            // Worked total: groups [10, 20] and [30] at 16 bits give 160 + 170 + 180 = 510 ms for
            // images, plus 2 × EpiSwitchingTimeMs for the two groups, plus the autofocus time.
            return /*the time it takes to acquire all the image data*/ exposureGroups.Concatenate().Select(p => ExToTotal(p)).Sum() +
                /*the "extra" total time taken by epi shutter switching*/ numberOfExtraEpiSwitches * Scope.EpiSwitchingTimeMs +
                /*the time it takes to auto focus each core*/ autoFocusTime;
        }

        /// <summary>
        /// Checks the tunable filter to see if it has been last exercised within the "TunableFilterExerciseValidInterval"
        /// time interval. If it hasn't, the tunable filter is exercised. This typically is the preferred method of ensuring
        /// a successful tunable filter position change as this will exercise the filter can discover explicit hardware errors.
        /// </summary>
        public void ExerciseFilterIfNeeded()
        {
            // The firmware check runs before the time check, so outdated firmware throws
            // ConfigurationException even when no exercise is due.
            if (TunableFilter.IdentityInformation.Version < ConnectionInfo.MinimumFirmwareRevision)
            {
                throw new ConfigurationException(string.Format("The firmware revision of your tunable filter is out of date. Please update the filter firmware to {0}.", ConnectionInfo.MinimumFirmwareRevision));
            }
            // If no exercise time has been stored, DateTime.MinValue is used, and the elapsed time
            // is then always large enough to trigger an exercise.
            DateTime lastExerciseTime = ConfigUtils.Get<DateTime>(TunableFilterLastExricisedTimeKey(), DateTime.MinValue);
            // Elapsed minutes are compared with the interval truncated to whole minutes: an
            // interval of 90.5 minutes becomes 90, so 90.2 elapsed minutes already triggers an
            // exercise.
            if ((DateTime.UtcNow - lastExerciseTime).TotalMinutes > (int)TunableFilterExerciseValidInterval.TotalMinutes)
            {
                ExerciseFilter();
            }
        }

        /// <summary>
        /// Holds the scope, stage, loader and filter truck in that order, possibly including nulls;
        /// it is read through ComplexSetupDevices.
        /// </summary>
        protected List<object> m_devices = new List<object>();
    }
}
