// Stage.cs

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using FenteRia;
using Mango.Data;
using Mango.Serialization;

namespace Dralaren.Acquisition
{
    /// <summary>
    /// Abstract class representing a translation stage.
    /// </summary>
    public abstract partial class Stage : Device, IMotorizedStage,  IStageInfo, IMangoSerializable, ITestableStage
    {
        protected List<ComPortInfo> m_comPortInfos;
        #region Private variables
        /// <summary>
        /// Index into m_regionsWithOrigins of the region that user coordinates refer to. It starts
        /// at 0. The SelectedSlideIndex getter and MoveToRegionCenter change it. The user/stage
        /// conversions, SelectedRegion and RegionMotionLimits all read it.
        /// </summary>
        private int m_selectedRegionIndex;
        /// <summary>
        /// Each entry pairs a region with its origin in stage microns. ConfigureBase,
        /// SetRegionWithOrigins and Deserialize assign it; the constructor does not. Entry 0's
        /// origin is the reference point for the user-origin operations.
        /// </summary>
        private List<StageRegionWithOrigin> m_regionsWithOrigins;
        /// <summary>
        /// Backing delegate for StagePositionChangedEvent. The event's add and remove accessors
        /// replace it only through compare-exchange.
        /// </summary>
        private Action<PointD_3D> StagePositionChangedImpl;

        /// <summary>
        /// Limits for the stage moves correspond to guaranteed safety limits
        /// </summary>
        protected readonly Range<double> m_speedLimitRangeXY, m_accelRangeXY, m_speedLimitRangeZ, m_accelRangeZ;
        #endregion
        #region Constants
        /// <summary>
        /// Period in milliseconds passed to PollingHelper.Start when polling is switched on.
        /// </summary>
        protected const int PollingInterval = 100; // mS
        #endregion

        #region Settable properties
        /// <summary>
        /// Backing field for CachedUserPosition. Write it through that property so the position
        /// event is raised.
        /// </summary>
        protected PointD_3D m_currentPosition;
        protected Slide m_unknownSlide;
        /// <summary>
        /// Created in the constructor; the Polling property starts and stops it.
        /// </summary>
        protected PollingHelper m_poll;

        /// <summary>
        /// Orientation of slides on the stage
        /// </summary>
        private SlideOrientation orientation;
        /// <summary>
        /// Stage acceleration
        /// </summary>
        private PointD_3D acceleration;
        /// <summary>
        /// Current stage velocity in microns
        /// </summary>
        private PointD_3D speed;
        /// <summary>
        /// Stage curve
        /// </summary>
        private PointD_3D curve;
        /// <summary>
        /// Stage step size (micron per count)
        /// </summary>
        private PointD_3D stepSize;

        /// <summary>
        /// Path of the stage file this stage was loaded from, if any
        /// </summary>
        private string filePath;

        /// <summary>
        /// Integer Z range used by CurrentFocusRange, ValidateConfiguration and ValidateZPosition.
        /// </summary>
        private Range<int> zLimits;

        /// <summary>
        /// Persisted polling preference, serialized as "_polling". Setting it does not start
        /// polling; only the Polling property does that.
        /// </summary>
        private bool pollingEnabled;
        #endregion

        public abstract bool JoystickEnabled { get; set; }

        #region Abstract methods
        /// <summary>
        /// Hardware hooks for derived stages. Positions returned in counts are turned into microns
        /// by multiplying by StepSize.
        /// </summary>
        protected abstract PointD_3D GetCurrentPositionInStageCounts();
        protected abstract void MoveToStageCountsXY(PointD counts);
        protected abstract void DoStartUp();
        protected abstract void DoShutdown();
        protected abstract void DoMoveZ(double Z);
        protected abstract void DoMoveXY(PointD XY);
        protected abstract void DoMoveXYZ(PointD_3D XYZ);
        protected abstract void DoHomeStage();
        protected abstract void DoMoveToLoadPosition();
        protected abstract void DoMakeCurrentPositionHome();
        /// <summary>
        /// The result becomes CurrentPosition through GetCurrentPositionImpl.
        /// </summary>
        protected abstract PointD_3D DoGetXYZ();
        protected abstract void DoMakeCurrentZPositionNominal();
        #endregion Abstract methods

        /// <summary>
        /// A mapping from regions to user-visible names of the regions
        /// </summary>
        private Dictionary<StageRegionType, string> m_regionToRegionName = new Dictionary<StageRegionType, string>();

        /// <summary>
        /// Manages thread-safety for the ComPort
        /// </summary>
        protected object m_lock = new object();

        /// <summary>
        /// Copies the motion limit ranges that ValidateMotionParameters checks against. The region
        /// list is not set here, so region-based members need ConfigureBase, SetRegionWithOrigins
        /// or Deserialize to run first.
        /// </summary>
        public Stage(MotionParameterLimits mp, SlideOrientation orientation) : base()
        {
            Orientation = orientation;
            // This runs before m_poll exists, so the Polling getter returns false and the setter
            // returns at once.
            Polling = false;
            m_poll = new PollingHelper();
            m_comPortInfos = new List<ComPortInfo>();

            // Constraints
            m_speedLimitRangeXY = mp.SpeedLimitRangeXY;
            m_speedLimitRangeZ = mp.SpeedLimitRangeZ;
            m_accelRangeXY = mp.AccelRangeXY;
            m_accelRangeZ = mp.AccelRangeZ;

            InitializeRegionString();
        }

        #region Events

        /// <summary>
        /// Lock-free subscription. Each accessor reads the current delegate, builds a combined or
        /// reduced one, and swaps it in only if no other thread replaced the field meanwhile;
        /// otherwise it retries.
        /// </summary>
        public event Action<PointD_3D> StagePositionChangedEvent
        {
            add
            {
                Action<PointD_3D> original;
                Action<PointD_3D> computed;

                do
                {
                    original = StagePositionChangedImpl;
                    // Combining makes a new delegate and leaves the original untouched, so a
                    // thread raising the event sees either the old list or the new one.
                    computed = original + value;
                } while (!ReferenceEquals(Interlocked.CompareExchange(ref StagePositionChangedImpl, computed, original),
                         original));
            }

            remove
            {
                Action<PointD_3D> original;
                Action<PointD_3D> computed;

                do
                {
                    original = StagePositionChangedImpl;
                    // Removing a handler that was never added yields the same delegate, and the
                    // exchange still succeeds.
                    computed = original - value;
                } while (!ReferenceEquals(Interlocked.CompareExchange(ref StagePositionChangedImpl, computed, original),
                         original));
            }
        }

        #endregion Events

        /// <summary>
        /// Base stages report Engaged, which makes CurrentFocusRange return the Z limits.
        /// </summary>
        public virtual ZMechanismStatus CurrentZMechStatus => ZMechanismStatus.Engaged;

        /// <summary>
        /// With exactly one slide region it returns 0 without reading hardware or changing
        /// m_selectedRegionIndex. Otherwise it picks the region whose rectangle (origin plus
        /// UserLimits location, UserLimits size) is nearest the current XY and stores that index.
        /// Example: origins (0,0) and (30000,0), limits (1000,1000,20000,60000), position
        /// (35000,5000). The rectangles span x 1000–21000 and 31000–51000; the second has distance
        /// 0, so the index is 1.
        /// </summary>
        public virtual int? SelectedSlideIndex
        {
            get
            {
                if (SlideCapacity == 1) return 0;
                var selectedStagePosition = MapStageCountsToStagePosition(GetCurrentPositionInStageCounts());
                // Undefined regions are never nearest, so the index returned counts every region
                // and matches the list used in SelectedRegion and RegionMotionLimits.
                var distances = m_regionsWithOrigins
                    .Select(e =>
                    {
                        if (e.StageRegion.Type == StageRegionType.Undefined) return double.PositiveInfinity;
                        var rect =
                            new Rectangle(e.RegionStageOrigin + new Size(e.StageRegion.UserLimits.Location),
                                e.StageRegion.UserLimits.Size);
                        return selectedStagePosition.XY.ToPoint.DistanceTo(rect);
                    });
                // The index is that of the smallest distance in the full list, so it lines up with
                // m_regionsWithOrigins.
                m_selectedRegionIndex = distances.ToList().MinIndex();

                return m_selectedRegionIndex;
            }
        }


        /// <summary>
        /// Builds a fresh list on every call and uses the stored index without refreshing it. Read
        /// SelectedSlideIndex or call MoveToRegionCenter first if the stage may have moved.
        /// </summary>
        public StageRegion SelectedRegion => Regions.ToList()[m_selectedRegionIndex];

        /// <summary>
        /// A region type not named in InitializeRegionString is shown by its enum name.
        /// </summary>
        public string SelectedRegionName => m_regionToRegionName.TryGetValue(SelectedRegion.Type, out var name) ? name : SelectedRegion.Type.ToString();

        /// <summary>
        /// User limits of the selected region.
        /// </summary>
        public Rectangle RegionMotionLimits => m_regionsWithOrigins[m_selectedRegionIndex].StageRegion.UserLimits;

        // Counts only the regions of the slide type
        public int SlideCapacity => m_regionsWithOrigins.Count((e) => e.StageRegion.Type == StageRegionType.Slide);
        
        /// <summary>
        /// Returns a new list each call, so callers cannot add or remove regions through it.
        /// </summary>
        public IReadOnlyList<StageRegion> Regions =>
            m_regionsWithOrigins.Select((e) => e.StageRegion).ToList();

        /// <summary>
        /// Set only by the constructor.
        /// </summary>
        public SlideOrientation Orientation
        {
            get => orientation;
            private set => orientation = value;
        }

        /// <summary>
        /// Every read queries the hardware and assigns the cache, which raises
        /// StagePositionChangedEvent.
        /// </summary>
        public PointD_3D CurrentPosition
        {
            get
            {
                CachedUserPosition = GetCurrentPositionImpl();
                return CachedUserPosition;
            }
        }

        /// <summary>
        /// Does stage have a slide 
        /// </summary>
        public virtual bool SlideOnStage => true;

        /// <summary>
        /// Read-only view of the index that the user/stage conversions use.
        /// </summary>
        protected int SelectedRegionIndex => m_selectedRegionIndex;
        /// <summary>
        /// The list is copied, so adding or removing entries does not affect the stage.
        /// </summary>
        public IReadOnlyList<StageRegionWithOrigin> StageRegionsWithOrigins =>
            new List<StageRegionWithOrigin>(m_regionsWithOrigins).AsReadOnly();

        /// <summary>
        /// Exposes the live list, not a copy.
        /// </summary>
        public IEnumerable<ComPortInfo> ComPortInfos => m_comPortInfos;

        /// <summary>
        /// Checked against the acceleration ranges in ValidateMotionParameters.
        /// </summary>
        public PointD_3D Acceleration {
            get
            {
                return acceleration;
            }
            set
            {
                acceleration = value;
            }
        }
        /// <summary>
        /// Checked against the speed limit ranges in ValidateMotionParameters.
        /// </summary>
        public PointD_3D Speed {
            get
            {
                return speed;
            }
        set
            {
                speed = value;
            }
        }

        public PointD_3D Curve {
            get
            {
                return curve;
            }
            set
            {
                curve = value;
            }
        }
        /// <summary>
        /// Microns per count on each axis. The count conversions divide by it, so each component
        /// must be nonzero.
        /// </summary>
        public PointD_3D StepSize {
            get
            {
                return stepSize;
            }
            set
            {
                stepSize = value;
            }
        }

        /// <summary>
        /// Set only by LoadFromFile; SetComPortInfos saves back to this path.
        /// </summary>
        private string GetFilePath()
        {
            return filePath;
        }

        private void SetFilePath(string value)
        {
            filePath = value;
        }

        protected Range<int> ZLimits
        {
            get
            {
                return zLimits;
            }
            set
            {
                zLimits = value;
            }
        }

        /// <summary>
        /// Null unless the Z mechanism is engaged; otherwise the integer Z limits as a double
        /// range.
        /// </summary>
        public Range<double>? CurrentFocusRange => CurrentZMechStatus != ZMechanismStatus.Engaged ? (Range<double>?) null : new Range<double>(ZLimits.Min, ZLimits.Max);

        /// <summary>
        /// Stored configuration only; compare Polling, which reflects whether the helper is
        /// running.
        /// </summary>
        protected bool PollingEnabled
        {
            get
            {
                return pollingEnabled;
            }
        }

        private void SetPollingEnabled(bool value)
        {
            pollingEnabled = value;
        }

        /// <summary>
        /// Changes polling only when the value differs and m_poll exists. False asks the helper to
        /// stop; true starts PollingTask every PollingInterval ms.
        /// </summary>
        public bool Polling
        {
            set
            {
                if (value == Polling) // don't do anything if not changing
                    return;

                if (m_poll == null)
                    return;

                if (!value)
                    m_poll.RequestStop();
                else
                    // start polling
                    m_poll.Start(PollingTask, PollingInterval);
            }
            // Reports the helper's own running state, or false before the helper exists.
            get
            {
                if (m_poll == null)
                {
                    return false;
                }
                return m_poll.Polling;
            }
        }

        #region Constructor
        /// <summary>
        /// User-visible names of the region types; other types are shown by their enum name.
        /// </summary>
        private void InitializeRegionString()
        {
            // Types missing here fall back to their enum name in SelectedRegionName.
            m_regionToRegionName[StageRegionType.Slide] = "Slide";
            m_regionToRegionName[StageRegionType.Cassette] = "Cassette";
            m_regionToRegionName[StageRegionType.Undefined] = "Undefined";
            m_regionToRegionName[StageRegionType.WellPlate] = "Well plate";
            m_regionToRegionName[StageRegionType.FemtoTip] = "Femto tip";
            m_regionToRegionName[StageRegionType.WashChamberA] = "Wash chamber A";
            m_regionToRegionName[StageRegionType.AgingChamber] = "Aging chamber";
            m_regionToRegionName[StageRegionType.ReactionChamber] = "Reaction chamber";
            m_regionToRegionName[StageRegionType.SteadyStateChamber] = "Steady State chamber";
            m_regionToRegionName[StageRegionType.Reservoir] = "Reservoir";
            m_regionToRegionName[StageRegionType.Inlet] = "Inlet";
            m_regionToRegionName[StageRegionType.PressureChamber] = "Pressure chamber";
            m_regionToRegionName[StageRegionType.LargeSlide] = "LargeSlide";
            m_regionToRegionName[StageRegionType.MicroTiterPlate] = "MicroTiterPlate";
            m_regionToRegionName[StageRegionType.ElisaPlate] = "ElisaPlate";
        }
        #endregion

        #region Save and load from stage file
        /// <summary>
        /// A null or empty path saves nothing. A stage not loaded from a file therefore keeps
        /// SetComPortInfos changes only in memory.
        /// </summary>
        public void SaveToFile(string path)
        {
            if (!string.IsNullOrEmpty(path))
                Serializer.SerializeToFile(path, this, "Stage");
        }

        /// <summary>
        /// Records the path so later SetComPortInfos calls rewrite the same file.
        /// </summary>
        public static Stage LoadFromFile(string path)
        {
            var stage = Serializer.DeserializeFromFile<Stage>(path, "Stage");
            stage.SetFilePath(path);
            return stage;
        }

        #endregion Save and load from stage file

        #region IStageLimits

        /// <summary>
        /// Copies the infos into a new list, then persists to the file the stage came from.
        /// </summary>
        public void SetComPortInfos(IEnumerable<ComPortInfo> infos)
        {
            m_comPortInfos = infos.ToList();
            SaveToFile(GetFilePath());
        }

        /// <summary>
        /// Shifts every region origin so region 0's origin lands on the current position for the
        /// chosen axes; the regions keep their spacing. Example: origin0 (1000,2000), current
        /// (5000,7000) gives offset (4000,5000). With forX only the offset is (4000,0), so origin0
        /// becomes (5000,2000).
        /// </summary>
        public void MakeCurrentPositionUserOrigin(bool forX, bool forY)
        {
            var current = MapStageCountsToStagePosition(GetCurrentPositionInStageCounts());
            // Region 0 is the reference whichever region is selected.
            var offsetFromStageOrigin = current.XY.ToPoint - m_regionsWithOrigins[0].RegionStageOrigin.ToSize();
            var stageOffset = new Size(forX ? offsetFromStageOrigin.X : 0, forY ? offsetFromStageOrigin.Y : 0);
            SetNewRegionOrigin(stageOffset);
        }

        /// <summary>
        /// Moves all origins so the current position reads as userCoord relative to region 0.
        /// Example: origin0 (1000,1000), current (6000,4000), userCoord (2000,500). Offset
        /// (5000,3000) minus (2000,500) is (3000,2500), so origin0 becomes (4000,3500), and the
        /// current position minus it is (2000,500).
        /// </summary>
        public void AssignUserCoordinatesFromCurrentPosition(PointD userCoord)
        {
            var current = MapStageCountsToStagePosition(GetCurrentPositionInStageCounts());
            var offsetfromStageOriginInStageCounts = 
                current.XY.ToPoint - m_regionsWithOrigins[0].RegionStageOrigin.ToSize();
            var offset = offsetfromStageOriginInStageCounts - userCoord.ToSizeD.ToSize;
            SetNewRegionOrigin(new Size(offset));
        }

        /// <summary>
        /// Adds the same offset to every entry, which keeps the relative layout of the regions.
        /// </summary>
        private void SetNewRegionOrigin(Size offset)
        {
            for (int i = 0; i < m_regionsWithOrigins.Count; i++)
            {
                m_regionsWithOrigins[i].RegionStageOrigin += offset;
            }
        }

        /// <summary>
        /// Delegates straight to the derived stage, without taking m_lock.
        /// </summary>
        public void MakeCurrentPositionHome()
        {
            DoMakeCurrentPositionHome();
        }

        public void MakeCurrentZPositionNominal()
        {
            DoMakeCurrentZPositionNominal();
        }
        #endregion

        #region Motion

        /// <summary>
        /// m_lock keeps this motion from interleaving with the other locked moves and with
        /// shutdown. The log lines bracket the whole move.
        /// </summary>
        public void MoveToLoadPosition()
        {
            Log.TraceInformation("Stage: Moving to load position");
            lock (m_lock)
            {
                DoMoveToLoadPosition();
            }

            Log.TraceInformation("Stage: Finished moving to load position");
        }

        /// <summary>
        /// Same locking and logging pattern as MoveToLoadPosition.
        /// </summary>
        public void MoveToHomePosition()
        {
            Log.TraceInformation("Stage: Moving to home position");
            lock (m_lock)
            {
                DoHomeStage();
            }

            Log.TraceInformation("Stage: Finished moving to home position");
        }

        /// <summary>
        /// Selects the region first, so later user conversions refer to it. The target is the
        /// region origin plus the centre of its user limits, divided by the XY step size. Example:
        /// origin (30000,0), limits (1000,1000,20000,60000), centre (11000,31000) gives
        /// (41000,31000) µm; with a step of 0.1 that is (410000,310000) counts.
        /// </summary>
        public void MoveToRegionCenter(int regionIndex)
        {
            m_selectedRegionIndex = regionIndex;
            var stageRegionWithOrigin = m_regionsWithOrigins[regionIndex];
            var stageMicrons =
                new PointD(stageRegionWithOrigin.RegionStageOrigin + 
                           stageRegionWithOrigin.StageRegion.UserLimits.Center().ToSize());
            // The cached user position is not updated by this move.
            var counts = MapStagePositionToStageCounts(stageMicrons);
            MoveToStageCountsXY(counts);
        }

        /// <summary>
        /// The cache is set to the requested target, not a hardware read-back, and the assignment
        /// raises the position event.
        /// </summary>
        public void MoveToXYZ(PointD_3D p)
        {
            Log.TraceDebug("Moving to {0} in {1}", p, SelectedRegionName);
            lock (m_lock)
            {
                DoMoveXYZ(p);
                CachedUserPosition = p;
            }
        }

        /// <summary>
        /// Only XY moves, so the cached Z is carried over.
        /// </summary>
        public void MoveToXY(PointD p)
        {
            Log.TraceDebug("Moving to {0} in {1}", p, SelectedRegionName);
            lock (m_lock)
            {
                DoMoveXY(p);
                CachedUserPosition = new PointD_3D(p, CachedUserPosition.Z);
            }
        }

        /// <summary>
        /// Only Z moves, so the cached XY is carried over.
        /// </summary>
        public void MoveToZ(double Z)
        {
            Log.TraceDebug("Moving to Z-position {0}", Z);

            lock (m_lock)
            {
                DoMoveZ(Z);
                CachedUserPosition = new PointD_3D(CachedUserPosition.XY, Z);
            }
        }

        /// <summary>
        /// Set the desired focus microscope mechanism status directly (may result in eg. engage/park commands to motors)
        /// </summary>
        /// <param name="toZone"></param>
        public virtual void SetZMechStatus(ZMechanismStatus toZone)
        {
            // The base stage accepts only Engaged, which needs no action. Any other status throws
            // unless a derived stage overrides this.
            switch (toZone)
            {
                case ZMechanismStatus.Engaged:
                    break;
                default:
                    throw new NotSupportedException(string.Format("Stage doesn't support SetZMechStatus to {0}.", toZone));
            }
        }
        #endregion Motion

        #region Device
        /// <summary>
        /// Startup runs without m_lock.
        /// </summary>
        protected override void ConnectImpl() { DoStartUp(); }

        /// <summary>
        /// Shutdown takes m_lock, so it waits for any locked move in progress.
        /// </summary>
        protected override void DisconnectImpl() { lock (m_lock) { DoShutdown(); } }

        #endregion Device
        #region Helpers
        /// <summary>
        /// Replaces the whole configuration and copies the regions into a new list. Polling is only
        /// recorded, and nothing is validated here.
        /// </summary>
        internal void ConfigureBase(List<ComPortInfo> comPortInfos,
                                   bool polling,
                                   IEnumerable<StageRegionWithOrigin> stageRegionWithOrigins,
                                   Range<int> zLimits,
                                   PointD_3D stageSpeed,
                                   PointD_3D stageAcceleration,
                                   PointD_3D stepSize)
        {
            m_comPortInfos = comPortInfos;
            SetPollingEnabled(polling);
            ZLimits = zLimits;
            m_regionsWithOrigins = stageRegionWithOrigins.ToList();
            Speed = stageSpeed;
            Acceleration = stageAcceleration;
            StepSize = stepSize;
        }

        /// <summary>
        /// Stores the caller's list itself, so the caller's later changes to it show up in the
        /// stage.
        /// </summary>
        internal void SetRegionWithOrigins(List<StageRegionWithOrigin> origins)
        {
            this.m_regionsWithOrigins = origins;
        }

        //----------------------------------------------------------------------------------------------
        // For older .stage files, this method will coerce the old region info into the new format
        //----------------------------------------------------------------------------------------------
        protected List<StageRegionWithOrigin> RegionsFromLegacy(Point[] userOriginsInStageCoords, Rectangle userRegion)
        {
            // Builds one slide region per legacy origin, all sharing the same user rectangle.
            return userOriginsInStageCoords.Select(e =>
                    new StageRegionWithOrigin()
                    {
                        RegionStageOrigin = e,
                        StageRegion = new StageRegion() {Type = StageRegionType.Slide, UserLimits = userRegion}
                    })
                .ToList();
        }

        /// <summary>
        /// Handlers run on the thread that set the cached position, for example the polling thread.
        /// </summary>
        private void RaiseStagePositionChangedEvent(PointD_3D position)
        {
            if (StagePositionChangedImpl != null)
                StagePositionChangedImpl(position);
        }

        /// <summary>
        /// Applies the same rectangle to every region. The region is read out, changed, then
        /// written back to its entry.
        /// </summary>
        public virtual void SetUserLimitsXY(Rectangle limits)
        {
            for (int i = 0; i < m_regionsWithOrigins.Count; i++)
            {
                var region = m_regionsWithOrigins[i].StageRegion;
                region.UserLimits = limits;
                m_regionsWithOrigins[i].StageRegion = region;
            }
        }

        /// <summary>
        /// Reads hardware through CurrentPosition, so it also refreshes the cache and raises the
        /// event.
        /// </summary>
        public double GetCurrentZ()
        {
            return CurrentPosition.Z;
        }

        #endregion Helpers
        #region Unit conversions
        /// <summary>
        /// Divides microns by step size per axis. Example: 1000 µm with a step of 0.5 gives 2000
        /// counts.
        /// </summary>
        protected PointD_3D MapStagePositionToStageCounts(PointD_3D stageMicrons)
        {
            return stageMicrons / new SizeD_3D(StepSize);
        }

        protected PointD MapStagePositionToStageCounts(PointD stageMicrons)
        {
            return stageMicrons / StepSize.XY.ToSizeD;
        }

        /// <summary>
        /// Adds the selected region's origin as an XY offset before scaling. Example: user
        /// (100,200), origin (30000,0), step 0.5 gives (60200,400) counts.
        /// </summary>
        protected PointD_3D MapUserPositionToStageCounts(PointD_3D userMicrons)
        {
            return MapStagePositionToStageCounts(userMicrons + new SizeD(m_regionsWithOrigins[m_selectedRegionIndex].RegionStageOrigin));
        }

        protected PointD MapUserPositionToStageCounts(PointD userMicrons)
        {
            return MapStagePositionToStageCounts(userMicrons + new SizeD(m_regionsWithOrigins[m_selectedRegionIndex].RegionStageOrigin));
        }

        /// <summary>
        /// Inverse of the division above, with no region origin involved.
        /// </summary>
        protected PointD_3D MapStageCountsToStagePosition(PointD_3D stageCounts)
        {
            return stageCounts * new SizeD_3D(StepSize);
        }

        /// <summary>
        /// Scales to stage microns, then subtracts the selected region's origin.
        /// </summary>
        protected PointD_3D MapStageCountsToUserPosition(PointD_3D stageCounts)
        {
            var stagePosition = MapStageCountsToStagePosition(stageCounts);
            return stagePosition - new SizeD(m_regionsWithOrigins[m_selectedRegionIndex].RegionStageOrigin);
        }

        /// <summary>
        /// Z scales by step size alone, with no origin offset.
        /// </summary>
        protected double MapUserHeightToStageCounts(double zMicrons)
        {
            return zMicrons / StepSize.Z;
        }

        protected double MapStageCountsToUserHeight(double stageCounts)
        {
            return stageCounts * StepSize.Z;
        }

        #endregion Unit conversions
        #region Serialization
        /// <summary>
        /// Writes format version 4. The keys here must match the ones Deserialize reads for version
        /// 4. Orientation is not written.
        /// </summary>
        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(4, "Stage_Version");
            ser.Serialize(ComPortInfos, "_comPortInfos");
            ser.Serialize(PollingEnabled, "_polling");
            ser.Serialize(m_regionsWithOrigins, "_regionsWithOrigins");
            ser.Serialize(new SerializableRange<int>(ZLimits), "_zRange");
            ser.Serialize(Acceleration, "_stageAcceleration");
            ser.Serialize(Speed, "_stageSpeed");
            ser.Serialize(StepSize, "_stepSize");
        }

        /// <summary>
        /// Accepts versions 1 to 4 and throws on any other version. Fields missing from older
        /// versions are rebuilt from the legacy keys.
        /// </summary>
        public virtual void Deserialize(Serializer ser)
        {
            var version = ser.Deserialize<int>("Stage_Version");
            switch (version)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                    if (version >= 3)
                    {
                        m_comPortInfos = ser.Deserialize<List<ComPortInfo>>("_comPortInfos");
                    }
                    else
                    {
                        // Before version 3 a single port name was stored. It is appended to the
                        // existing list, so m_comPortInfos must already exist.
                        var name = ser.Deserialize<string>("_comPortName");
                        m_comPortInfos.Add(new ComPortInfo(name, "Stage", ComPortInfo.DeviceType.Stage,
                            ComPortInfo.ComPortType.RS232, null));
                    }

                    SetPollingEnabled(ser.Deserialize<bool>("_polling"));
                    if (version < 4)
                    {
                        // Version 1 stored one origin; versions 2 and 3 store an array. Both
                        // become slide regions sharing _userRegion.
                        var userOriginsInStageCoords = version == 1
                            ? new[] {ser.Deserialize<Point>("_userOriginInStageCoords")}
                            : ser.Deserialize<Point[]>("_userOriginsInStageCoords");
                        var userRegion = ser.Deserialize<Rectangle>("_userRegion");
                        m_regionsWithOrigins = RegionsFromLegacy(userOriginsInStageCoords, userRegion);
                    }
                    else
                    {
                        m_regionsWithOrigins = ser.Deserialize<List<StageRegionWithOrigin>>("_regionsWithOrigins");
                    }
                    ZLimits = new Range<int>(ser.Deserialize<SerializableRange<int>>("_zRange"));
                    Acceleration = ser.Deserialize<PointD_3D>("_stageAcceleration");
                    Speed = ser.Deserialize<PointD_3D>("_stageSpeed");
                    StepSize = ser.Deserialize<PointD_3D>("_stepSize");
                    break;

                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "Stage");
            }
        }
        #endregion Serialization
        #region Private helpers

        /// <summary>
        /// The stage's current position in user coordinates
        /// </summary>
        protected PointD_3D CachedUserPosition
        {
            // Each set raises the position event, even when the value is unchanged.
            get
            {
                return m_currentPosition;
            }
            set
            {
                m_currentPosition = value;
                RaiseStagePositionChangedEvent(m_currentPosition);
            }
        }

        /// <summary>
        /// Reads the current position, which updates the cached position and raises the position changed event.
        /// </summary>
        protected virtual void PollingTask()
        {
            // The value is discarded; the read is done for its side effects.
            var pos = CurrentPosition;
        }

        /// <summary>
        /// Reads hardware without taking m_lock.
        /// </summary>
        protected PointD_3D GetCurrentPositionImpl()
        {
            return DoGetXYZ();
        }

        /// <summary>
        /// Checks only the selected region's user limits and requires a positive width and height.
        /// It also rejects an empty or inverted Z range.
        /// </summary>
        protected virtual void ValidateConfiguration()
        {
            if (RegionMotionLimits.Width <= 0 || RegionMotionLimits.Height <= 0)
                throw new Exception(String.Format("User region {0} has no size", RegionMotionLimits));

            if (ZLimits.IsEmpty || ZLimits.Max < ZLimits.Min)
                throw new Exception(String.Format("ZRange {0} does not appear valid", ZLimits));
        }

        /// <summary>
        /// X and Y share one range and Z has its own. Every axis must pass, or the whole value is
        /// rejected.
        /// </summary>
        protected virtual void ValidateMotionParameters()
        {
            // Ensure speed within motion parameter limits
            if (!(m_speedLimitRangeXY.Contains(Speed.X) &&
                  m_speedLimitRangeXY.Contains(Speed.Y) &&
                  m_speedLimitRangeZ.Contains(Speed.Z)))
                throw new ArgumentOutOfRangeException("Stage Speed", string.Format("Value {0} is invalid for stage.", Speed));

            if (!(m_accelRangeXY.Contains(Acceleration.X) &&
                  m_accelRangeXY.Contains(Acceleration.Y) &&
                  m_accelRangeZ.Contains(Acceleration.Z)))
                throw new ArgumentOutOfRangeException("_stageAcceleration", string.Format("Value {0} is invalid for stage.", Acceleration));
        }

        /// <summary>
        /// z is rounded to the nearest integer before the range check. Example: 5000.4 is checked
        /// as 5000, and 5000.6 as 5001.
        /// </summary>
        protected void ValidateZPosition(double z)
        {
            var osArm = new Range<double>(ZLimits.Min, ZLimits.Max);
            if (!osArm.Contains(Math.Round(z)))
                throw new ArgumentOutOfRangeException("Z", string.Format("OS arm position {0} is out of range {1}.",
                                                                         z, osArm));
        }
        #endregion Private helpers
    }
}
