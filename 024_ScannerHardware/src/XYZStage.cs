/*
 * Drives a three-axis XYZ stage through the base Stage interface by holding one X, one Y and one Z
 * axis object and sending each stage operation to them. The axes must be supplied by ConfigureAxes
 * or by deserialization, then given a DspController by AttachConnection, before any other member
 * is used. Moves validate user coordinates, map them to stage counts, and run on the axes in
 * parallel: X with Y, and Z alongside XY. Z is always commanded and read relative to the nominal
 * focus the Z axis records. Serialization writes version 2, and deserialization copies the base
 * speed and acceleration back onto the axes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using FenteRia;
using Mango.Serialization;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware
{
    /// <summary>
    /// <para>
    /// This class aggregates three independent MotionAxis objects to control a triple-axis XYZ stage.
    /// </para>
    ///
    /// <para>
    /// XYZStage converts between the user-space coordinate system and the stage axis coordinate systems.
    /// All client code should operate almost exclusively in the user-space coordinate system, converting
    /// to axis coordinates only to cope with sensors that report axis coordinates.
    /// </para>
    ///
    /// </summary>
    public abstract class XYZStage : Dralaren.Acquisition.Stage, Dralaren.Acquisition.IStageInfo, IAcceptCommandProcessor
    {
        /// <summary>
        /// The three axis fields stay null until ConfigureAxes or DeserializeImpl assigns them, and
        /// nearly every member dereferences them unchecked.
        /// </summary>
        protected XYAxis m_xStage;
        protected XYAxis m_yStage;
        protected ZAxis m_zStage;

        /// <summary>
        /// Passes the absolute motion limits and a landscape slide orientation to the base stage.
        /// </summary>
        protected XYZStage() : base(MotionProfileAbsoluteLimits, Dralaren.Acquisition.SlideOrientation.Landscape)
        {
        }

        abstract public void ConfigureXServoForStrip();

        public event Action<Dralaren.Acquisition.ZMechanismStatus> ZMechanismStatusChangedEvent;

        protected abstract bool InUserSlideRegion();

        #region Access helpers

        /// <summary>
        /// Builds a new array on each call, in the order Z, X, Y. Startup, shutdown, homing and
        /// AttachConnection iterate it.
        /// </summary>
        private MotionAxis<IMagellanAtlasAxis>[] Axes()
        {
            // Although this may look inefficient, it's actually very fast, and prevents any client 
            // perturbation of the axes collection.
            //
            return new MotionAxis<IMagellanAtlasAxis>[] { m_zStage, m_xStage, m_yStage };
        }

        public override Dralaren.Acquisition.ZMechanismStatus CurrentZMechStatus { get { return m_zStage.ZMechanismStatus; } }

        public override int? SelectedSlideIndex
        {
            get
            {
                // Outside the user slide region there is no slide index. Inside it the region
                // index is reduced modulo 4, so region 6 gives slide 2.
                if (InUserSlideRegion())
                    return SelectedRegionIndex % 4;
                else
                    return null;
            }
        }


        /// <summary>
        /// The number of Z axis encoder counts per micron
        /// </summary>
        internal double ZCountsPerMicron
        {
            get
            {
                // StepSize.Z is microns per count, so its reciprocal is counts per micron. With
                // the pre-v2 default of -0.020 this gives -50.
                return (1.0 / this.StepSize.Z);
            }
        }

        public override bool JoystickEnabled
        {
            get { return false; }
            set { }     // no effect for stages
        }

        #endregion

        #region ICameraInfo


        internal double NominalFocusMmFromIndex { get { return m_zStage.NominalFocusMmFromIndex; } }

        protected static Dralaren.Acquisition.MotionParameterLimits MotionProfileAbsoluteLimits
        {
            get
            {
                // Each limit range starts at zero. X and Y share the XY speed and acceleration
                // ceilings, while Z has its own.
                return new Dralaren.Acquisition.MotionParameterLimits(new Range<double>(0, XYAxis.SpeedLimitMicronsPerSecond),
                new Range<double>(0, ZAxis.SpeedLimitMicronsPerSecond),
                new Range<double>(0, XYAxis.AccelLimitMicronsPerSecond2),
                new Range<double>(0, ZAxis.AccelLimitMicronsPerSecond2));
            }
        }


        #endregion

        /// <summary>
        /// This performs no null checks and replaces any axes that deserialization already
        /// restored.
        /// </summary>
        public void ConfigureAxes(Scanner.Hardware.XYAxis x, Scanner.Hardware.XYAxis y, Scanner.Hardware.ZAxis z)
        {
            m_xStage = x;
            m_yStage = y;
            m_zStage = z;
        }

        public void AttachConnection(Scanner.Hardware.Communication.DspController dsp)
        {
            // The same controller connection is shared by all three axes.
            foreach (MotionAxis<IMagellanAtlasAxis> axis in this.Axes())
                axis.AttachConnection(dsp);
        }

        public void SetXYMotionPrecision(double windowMicrons, int timeMs)
        {
            // X and Y always receive an identical settle window and time. Z is set through two
            // separate calls in SetZMotionPrecision.
            m_xStage.SetSettleTimeAndWindow(windowMicrons, timeMs);
            m_yStage.SetSettleTimeAndWindow(windowMicrons, timeMs);
        }

        public void SetZMotionPrecision(double windowMicrons, int timeMs)
        {
            m_zStage.SetSettleTime(timeMs);
            m_zStage.SetSettleWindow(windowMicrons);
        }

        public virtual void MakeSafeForObjectiveChange()
        {
            // Virtual, so derived stages can add more steps before an objective change. Here it
            // only sets the Z status to AtHome.
            m_zStage.ZMechanismStatus = Dralaren.Acquisition.ZMechanismStatus.AtHome;
        }

        /// <summary>
        /// Set the status of the Z mechanism
        /// </summary>
        public override void SetZMechStatus(Dralaren.Acquisition.ZMechanismStatus mechanismStatus)
        {
            m_zStage.ZMechanismStatus = mechanismStatus;
        }

        public void RestoreXServo()
        {
            m_xStage.WriteMotorPositionServoPars();
        }

        public void MoveToXAtVelocity(double xUserMicrons, double micronsPerSec, bool waitForTrigger)
        {
            Log.TraceDebug("Scanner.Hardware.XYZStage.MoveToXAtVelocity({0},{1})", xUserMicrons, micronsPerSec);

            // Only the X coordinate matters: Y is passed as 0 and its mapped count is discarded.
            PointD stagePos = MapUserPositionToStageCounts(new PointD(xUserMicrons, 0));
            Point p = stagePos.ToPoint;
            // This pairs with TriggerPendingXZMoves when waitForTrigger is set.
            m_xStage.MoveAtVelocity(p.X, micronsPerSec, waitForTrigger);
        }

        public void WaitForXMotionComplete()
        {
            m_xStage.WaitForSettling();
        }

        public void WaitForZMotionComplete()
        {
            m_zStage.WaitForSettling();
        }

        public void TriggerPendingXZMoves()
        {
            // Z is triggered before X.
            m_zStage.TriggerZMove();
            m_xStage.TriggerPendingMove();
        }

        #region MAP_COUNTS_TEST_HOOKS
        internal IEnumerable<Pair<int, int>> GetXZCounts(IEnumerable<Pair<double, double>> xz_coordinates)
        {
            // Select is lazy, so the mapping runs when the caller enumerates the result and uses
            // the step size current at that moment.
            return xz_coordinates.Select(a => new Pair<int, int>(
                MapUserPositionToStageCounts(new PointD(a.First, 0)).ToPoint.X,
                 GetZCounts(a.Second)
                ));
        }

        internal IEnumerable<Pair<int, int>> GetYZCounts(IEnumerable<Pair<double, double>> yz_coordinates)
        {
            return yz_coordinates.Select(a => new Pair<int, int>(
                MapUserPositionToStageCounts(new PointD(0, a.First)).ToPoint.Y,
                GetZCounts(a.Second)
                ));
        }

        /// <summary>
        /// Convert Z microns to stage counts.
        /// </summary>
        internal int GetZCounts(double z_microns)
        {
            // User Z is relative to nominal focus, so the counts at nominal focus are added to
            // produce an absolute count. For example, 75000 counts at focus plus 100 for the
            // height gives 75100. The int cast truncates toward zero.
            double zOrigin = ZCountsAtNominalFocus();
            return (int)(MapUserHeightToStageCounts(z_microns) + zOrigin);
        }

        protected virtual double ZCountsAtNominalFocus()
        {
            // The nominal focus is held in millimetres, so it is multiplied by 1000 to convert it
            // to microns before mapping.
            return MapUserHeightToStageCounts(m_zStage.NominalFocusMmFromIndex*1000);
        }

        #endregion


        #region StageImplementation

        protected override void DoStartUp()
        {
            // Parallel.ForEach blocks until every axis is configured, and it wraps any axis
            // failures in an AggregateException.
            Parallel.ForEach(this.Axes(), (axis) => axis.Configure());
        }

        protected override void DoShutdown()
        {
            Parallel.ForEach(this.Axes(), (axis) => axis.Shutdown());
        }

        protected override PointD_3D DoGetXYZ()
        {
            // Reads raw counts, with Z relative to nominal focus, and maps them back into user
            // space.
            PointD_3D ptUserXYZ = MapStageCountsToUserPosition(GetCurrentPositionInStageCounts());

            return ptUserXYZ;
        }

        protected override void DoHomeStage()
        {
            Parallel.ForEach(this.Axes(), (axis) => axis.Home());
        }

        protected override void DoMakeCurrentZPositionNominal()
        {
            // All later DoMoveZ targets and Z position readings are measured from the position
            // recorded here.
            m_zStage.RecordNominalZ();
        }

        protected override void DoMoveXY(PointD XY)
        {
            // Validation happens before any mapping or axis motion.
            ValidateXYPosition(XY);
            PointD XYcounts = MapUserPositionToStageCounts(XY);
            MoveToStageCountsXY(XYcounts);
        }

        protected override void DoMoveXYZ(PointD_3D p)
        {
            // Initiate the Z move so that it can buffer during the XY move.
            //
            Task ztask = Task.Run(() => this.DoMoveZ(p.Z));
            // The XY move runs on the calling thread while Z runs on a pool thread. Wait blocks
            // until both have finished and rethrows any Z failure wrapped in an
            // AggregateException.
            this.DoMoveXY(p.XY);
            ztask.Wait();
        }

        protected override void DoMoveZ(double Z)
        {
            ValidateZPosition(Z);
            // The cast truncates fractional counts toward zero.
            int zcounts = (int)MapUserHeightToStageCounts(Z);
            // The target is relative to nominal focus, which matches the relative Z reading in
            // GetCurrentPositionInStageCounts.
            m_zStage.MoveRelativeToNominalFocus(zcounts);
        }

        protected override PointD_3D GetCurrentPositionInStageCounts()
        {
            double X = m_xStage.EncoderCounts;
            double Y = m_yStage.EncoderCounts;
            double Z = m_zStage.EncoderCountsRelativeToNominalFocus;
            return new PointD_3D(X, Y, Z);
        }

        protected override void MoveToStageCountsXY(PointD counts)
        {
            // Both axes use the default profile that ChangeMotionParameters sets. WaitAll returns
            // only once both X and Y moves complete.
            Task mx_task = Task.Run(() => m_xStage.MoveAbsolute((int)counts.X, m_xStage.DefaultMotionProfile));
            Task my_task = Task.Run(() => m_yStage.MoveAbsolute((int)counts.Y, m_yStage.DefaultMotionProfile));
            Task.WaitAll(mx_task, my_task);
        }

        internal PointD_3D GetCurrentPositionInCountsForTest() { return GetCurrentPositionInStageCounts(); }

        #endregion

        #region Version String
        public string GetMagellanVersions()
        {
            string magellan_x_version = m_xStage.AxisController.GetVersionString();
            string magellan_y_version = m_yStage.AxisController.GetVersionString();
            string magellan_z_version = m_zStage.AxisController.GetVersionString();

            return "X:" + magellan_x_version + magellan_y_version + magellan_z_version;
        }

        #endregion

        #region Event Dispatch
        /// <summary>
        /// Called when a slide insert or eject command is issued.
        /// Dispatch the event back to the UI.
        /// </summary>
        protected void OnZMechanismStatusChanged(Dralaren.Acquisition.ZMechanismStatus status)
        {
            // The null check means raising the event with no subscribers does nothing.
            if (ZMechanismStatusChangedEvent != null)
                ZMechanismStatusChangedEvent(status);
        }


        #endregion

        public override void Serialize(Serializer ser)
        {
            // The version number is written first and the base data second, which is the order
            // Deserialize reads them back.
            ser.Serialize(2, "Version");
            base.Serialize(ser);
            ser.Serialize(m_xStage, "XAxis");
            ser.Serialize(m_yStage, "YAxis");
            ser.Serialize(m_zStage, "ZAxis");
        }

        public override void Deserialize(Serializer ser)
        {
            var ver = ser.Deserialize<int>("Version");
            DeserializeImpl(ser, ver);
        }

        protected void DeserializeImpl(Serializer ser, int ver)
        {
            base.Deserialize(ser);
            // Versions 1 and 2 share a layout. Version 1 carries no step size, so a default is
            // applied, and any other version throws.
            switch (ver)
            {
                case 1:
                case 2:
                    m_xStage = ser.Deserialize<XYAxis>("XAxis");
                    m_yStage = ser.Deserialize<XYAxis>("YAxis");
                    m_zStage = ser.Deserialize<ZAxis>("ZAxis");
                    if (ver < 2)
                    {
                        // Default step size for pre-v2
                        this.StepSize = new PointD_3D(-0.020, 0.020, -0.020);
                    }
                    break;
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, ver, "Scanner.Hardware.XYZStage");
            }

            // Validation runs only after the axes are restored, because ChangeMotionParameters
            // writes the base speed and acceleration onto them.
            ValidateMotionParameters();
            ChangeMotionParameters();
        }

        private void ChangeMotionParameters()
        {
            // Base speeds are in microns per second and the axes take millimetres, so 5000 µm/s
            // becomes 5 mm/s. Acceleration is converted the same way.
            m_xStage.DefaultSpeedMmPerSecond = this.Speed.X / 1000;
            m_yStage.DefaultSpeedMmPerSecond = this.Speed.Y / 1000;
            m_zStage.DefaultSpeedMmPerSecond = this.Speed.Z / 1000;

            m_xStage.DefaultAccelMmPerSecond2 = this.Acceleration.X / 1000;
            m_yStage.DefaultAccelMmPerSecond2 = this.Acceleration.Y / 1000;
            m_zStage.DefaultAccelMmPerSecond2 = this.Acceleration.Z / 1000;
        }
    }
}
