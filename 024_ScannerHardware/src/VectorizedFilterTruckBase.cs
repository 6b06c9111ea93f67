/*
 * Wraps a filter truck mechanism of type T as a Device. The mechanism comes from ConfigureAxes or
 * Deserialize, and every motion and connection call is forwarded to it. The last position chosen
 * through SetTunableFilterPosition is cached in m_currentPosition. Any other move (homing, WFOV
 * approach, overshoot recalibration, initialization) resets that cache to Unknown, so the next
 * SetTunableFilterPosition call always reaches the mechanism. The mechanism must be set before any
 * forwarding method or lifecycle step runs, because each one dereferences m_filterTruckMechanism.
 */
using System;
using Mango.Serialization;
using Dralaren.Acquisition;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware
{
    /// <summary>
    /// Filter truck whose positions are selected through a filter truck mechanism.
    /// </summary>
    [MangoSerialization(SerializeAs = "FilterTruck")]
    public abstract class VectorizedFilterTruckBase<T> : Device, IAcceptCommandProcessor, ITunableFilterTruckControl, ITunableFilterTruck, IMangoSerializable
        where T : FilterTruckMechanismBase
    {
        protected VectorizedFilterTruckBase()
        {
            Name = "EArm/InvertedHMD System Filter Truck";
            // Starts as Unknown, so the first SetTunableFilterPosition call always moves the
            // mechanism instead of being skipped.
            this.m_currentPosition = TunableFilterPosition.Unknown;
        }

        public TunableFilterPosition TunableFilterPosition =>
            this.m_currentPosition;

        /// <summary>
        /// Stores the mechanism used by every other member, replacing any one set earlier or
        /// deserialized.
        /// </summary>
        public void ConfigureAxes(T truckMechanism)
        {
            this.m_filterTruckMechanism = truckMechanism;
        }

        public void SuspendMotorControl()
        {
            this.m_filterTruckMechanism.SuspendMotorControl();
        }

        public void ResetAndHomeMotorControl()
        {
            this.m_filterTruckMechanism.ResetAndHomeMotorControl();
            // Homing leaves the truck off any named position, so the cached position must be
            // cleared.
            UndefineCurrentPositionForSetup();
        }

        internal void SelectWFOVWithConfigurableOffset(double offset)
        {
            this.m_filterTruckMechanism.WFOVApproach(offset);
            // The WFOV approach moves the truck outside the position table, so the cache is
            // cleared as after homing.
            UndefineCurrentPositionForSetup();
        }

        protected void UndefineCurrentPositionForSetup()
        {
            this.m_currentPosition = TunableFilterPosition.Unknown;
        }

        public void SetTunableFilterPosition(TunableFilterPosition pos)
        {
            // Skips the move when the cache already matches, so selecting the same position twice
            // moves the truck once. This relies on every non-position move clearing the cache.
            if (pos == TunableFilterPosition)
                return;
            if (pos == TunableFilterPosition.Unknown)
                throw new ArgumentException("Cannot set position to 'Unknown'.");
            // The mechanism moves first, and the cache is updated only after SelectPosition
            // returns, so an exception leaves the old position recorded.
            this.m_filterTruckMechanism.SelectPosition(pos);
            FenteRia.Log.TraceDebug("Position set from " + this.m_currentPosition + " to " + pos);
            this.m_currentPosition = pos;
        }

        internal void SetOvershoot(double overshoot)
        {
            // Rejects out-of-range values before any mechanism state is changed.
            if (!FilterTruckMechanismBase.OvershootRange.Contains(overshoot))
            {
                throw new ArgumentOutOfRangeException(
                    string.Format(
                        "{0} is not valid. Overshoot must be in approximate mechanical range [{1},{2}].",
                        overshoot, FilterTruckMechanismBase.OvershootRange.Min, FilterTruckMechanismBase.OvershootRange.Max));
            }
            // The order matters: store the new WFOV value, drop the old home data, home again,
            // apply the wide-FOV offsets, then rebuild the position table from the fresh home and
            // offsets.
            this.m_filterTruckMechanism.CalibratedWFOVMm = overshoot;
            this.m_filterTruckMechanism.ClearHomeData();
            this.m_filterTruckMechanism.Home();
            this.m_filterTruckMechanism.ApplyWideFOVOffsets();
            this.m_filterTruckMechanism.MakePositionTable();
            UndefineCurrentPositionForSetup();
        }

        public void AttachConnection(DspController dsp)
        {
            this.m_filterTruckMechanism.AttachConnection(dsp);
        }

        #region Device override

        protected override void ConnectImpl()
        {
            this.m_filterTruckMechanism.Configure();
        }

        protected override void MakeSafeToInitializeImpl()
        { }

        protected override void InitializeAfterConnectImpl()
        {
            // Homes and builds the position table, but the truck stays Unknown until a position is
            // explicitly selected.
            this.m_filterTruckMechanism.Home();
            this.m_filterTruckMechanism.MakePositionTable();
            UndefineCurrentPositionForSetup();
        }

        protected override void ShutdownBeforeDisconnectImpl()
        { }

        protected override void DisconnectImpl()
        {
            this.m_filterTruckMechanism.Shutdown();
        }

        #endregion

        #region IMangoSerializable implementation

        public void Serialize(Serializer ser)
        {
            // Writes version 1 first, and Deserialize rejects any other number.
            ser.Serialize(1, "Version");
            ser.Serialize(this.m_filterTruckMechanism, "Mechanism");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            switch (version)
            {
                case 1:
                    this.m_filterTruckMechanism = ser.Deserialize<T>("Mechanism");
                    break;

                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "of class for deserialization");
            }
        }
        #endregion

        protected TunableFilterPosition m_currentPosition;
        protected T m_filterTruckMechanism;
    }
}
