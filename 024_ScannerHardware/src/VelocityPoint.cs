/*
 * Holds a pair of doubles in VelocityPoint, and defines an abstract base for an XY stage axis
 * built on BrushlessLinearAxis. The constructor caps speed at 80,000 microns per second and
 * acceleration at 400,000 microns per second squared, and ConfigureMotorParameters sets servo,
 * settle and foldback values before calling the base. Homing commutates the motor, checks the
 * commutation, then moves to the subclass's HomeIndex. CommutateMotor may succeed only once per
 * instance. Serialize and Deserialize handle a version number, the base data and the home
 * commutation phase, in that order.
 */
using System;

namespace Scanner.Hardware
{
    public class VelocityPoint
    {
        private double tx;
        private double ty;

        public VelocityPoint(double vel, double pos)
        {
            tx = vel;
            ty = pos;
        }
    }
}

namespace Scanner.Hardware
{
    using System;
    using Scanner.Hardware.AtlasImpl;
    using Mango.Serialization;
    using FenteRia;

    [MangoSerializationAttribute(SerializeAs = "XYAxis")]
    public abstract class XYAxis : BrushlessLinearAxis
    {
        public static double SpeedLimitMicronsPerSecond => 80.0E+3;
        public static double AccelLimitMicronsPerSecond2 => 400.0E+3;
        /// <summary>
        /// Copies the class-wide limits into the base's fields, so every derived axis starts with
        /// the same caps.
        /// </summary>
        protected XYAxis()
        {
            m_accelLimitMicronsPerSecond2 = XYAxis.AccelLimitMicronsPerSecond2;
            m_speedLimitMicronsPerSecond = XYAxis.SpeedLimitMicronsPerSecond;
        }

        protected int m_loadPosition;
        protected int m_limitSwitchBufferCounts;
        protected ushort m_homeCommutationPhase;
        protected int m_fakeNegativeLimit;
        protected bool m_canReachNegativeLimit = true;

        protected PMDSignalMask NegativeLimitMask => PMDSignalMask.NegativeLimitMask;
        protected PMDSignalMask PositiveLimitMask => PMDSignalMask.PositiveLimitMask;
        /// <summary>
        /// Read from the controller's signal status on each access, not cached.
        /// </summary>
        protected bool AtNegativeLimit => PMDUtils.PMDSignalStatus(this.AxisController, this.NegativeLimitMask);
        protected bool AtPositiveLimit => PMDUtils.PMDSignalStatus(this.AxisController, this.PositiveLimitMask);
        protected override void ConfigureMotorParameters()
        {
            this.m_trackPars.SettleTimeMs = 12;
            this.m_trackPars.SettleWindow = 250;
            this.m_trackPars.TrackingWindow = 50000;
            this.m_trackPars.PositionErrorLimit = int.MaxValue;
            this.m_phaseInitializationTime = 5859;
            this.m_foldbackPars.ContinuousCurrentLimit = 2.8;
            this.m_foldbackPars.EnergyLimit = 281.0;
            // Half a millimetre converted through MMToCounts, so the buffer follows the axis's
            // counts per millimetre.
            this.m_limitSwitchBufferCounts = this.MMToCounts(0.5);
            // The fields above are set before the base call, so they are already in place when it
            // runs.
            base.ConfigureMotorParameters();
        }

        protected override void PerformHomeImpl()
        {
            // The order matters: ValidateCommutation checks the result of CommutateMotor, and the
            // home move runs only after both.
            this.CommutateMotor();
            this.ValidateCommutation();
            this.MoveToHomeImpl();
        }

        protected enum Direction
        {
            Positive,
            Negative
        }

        protected abstract int HomeIndex
        {
            get;
        }

        public enum SpecialLocations
        {
            Safe,
            Load
        }

        public void MoveToSpecialPosition(SpecialLocations location)
        {
            this.ValidateCommutation();
            int desiredPosition = 0;
            // Safe returns right after the home move; only Load reaches the MoveAbsolute call
            // below.
            switch (location)
            {
                case SpecialLocations.Safe:
                    MoveToHomeImpl(); // move axis to its home position, which is considered safe
                    return;
                case SpecialLocations.Load:
                    // Stays zero unless RecordSpecialPosition(Load) or a subclass has set it; this
                    // class's Serialize does not save it.
                    desiredPosition = m_loadPosition;
                    break;
                default:
                    throw (EnumUtils.UnrecognizedException(location, "location"));
            }

            this.MoveAbsolute(desiredPosition, DefaultMotionProfile, false);
        }

        public void RecordSpecialPosition(SpecialLocations location)
        {
            switch (location)
            {
                case SpecialLocations.Safe:
                    throw (new InvalidOperationException("Cannot record position of the safe position"));
                case SpecialLocations.Load:
                    // Captures the controller's actual position in counts, so a later
                    // MoveToSpecialPosition(Load) returns to this point.
                    m_loadPosition = this.AxisController.ActualPosition;
                    return;
                default:
                    throw (EnumUtils.UnrecognizedException(location, "location"));
            }
        }

        protected override void MoveToHomeImpl()
        {
            // HomeIndex comes from each subclass in counts; the move uses the default profile and
            // does not wait for a trigger.
            this.MoveAbsolute(this.HomeIndex, this.DefaultMotionProfile, false);
        }

        public void MoveAtVelocity(int position, double velocityMicronsPerSec, bool waitForTrigger)
        {
            // MMToCounts(0.001) gives counts per micron. For example, if 1 mm were 1000 counts,
            // 5000 microns/s would become 5000 counts/s. Abs drops the sign, so the direction
            // comes only from the target position.
            double desiredVelocity = Math.Abs(velocityMicronsPerSec * MMToCounts(0.001));
            // Only the velocity differs from the default profile; the int cast truncates
            // fractional counts per second.
            MotionProfile mp = new MotionProfile(
                DefaultMotionProfile.Acceleration,
                DefaultMotionProfile.Deceleration,
                DefaultMotionProfile.StartVelocity,
                (int)desiredVelocity,
                DefaultMotionProfile.Mode);
            Log.TraceDebug("MoveAtVelocity to {0} (set {1}) microns/sec ", position, desiredVelocity, velocityMicronsPerSec);
            this.MoveAbsolute(position, mp, waitForTrigger);
        }

        public void WaitForSettling()
        {
            WaitMoveComplete();
        }

        internal void TriggerPendingMove() => TriggerMove();

        internal void WriteMotorPositionServoPars()
            => this.AxisController.SetPositionServoPars(this.m_positionServoPars);

        /// <summary>
        /// Replaces only the three gains. Derivative time, integral limit and output gain are
        /// copied from the stored parameters, and m_positionServoPars itself is left unchanged.
        /// </summary>
        internal void RWriteMotorPositionServoPars(int kp, int ki, int kd)
        {
            var pars = new PositionLoopPars()
            {
                ProportionalGain = kp,
                IntegralGain = ki,
                DerivativeGain = kd,
            };
            pars.DerivativeTime = this.m_positionServoPars.DerivativeTime;
            pars.IntegralSumLimit = this.m_positionServoPars.IntegralSumLimit;
            pars.OutputGain = this.m_positionServoPars.OutputGain;
            this.AxisController.SetPositionServoPars(pars);
        }

        public override void CommutateMotor()
        {
            // A second call throws, so commutation runs at most once for each instance.
            if (m_commutationPerformed) throw new InvalidOperationException();
            CommutateImpl();
            Log.TraceDebug("Axis {0} commutated. Limits: {1}", this.Name, this.Limits);
            // The flag is set only after CommutateImpl returns, so if it throws, a later call may
            // try again.
            m_commutationPerformed = true;
        }

        protected abstract void CommutateImpl();

        public override void Deserialize(Serializer ser)
        {
            const int thisVersion = 1;
            int version = ser.Deserialize<int>("Version");
            // The version is read before the base data, matching the order in which Serialize
            // writes them.
            base.Deserialize(ser);
            if (version == thisVersion)
            {
                // Stored as an int and narrowed to ushort; in the default unchecked context,
                // values outside 0–65535 wrap.
                m_homeCommutationPhase = (ushort)ser.Deserialize<int>("HomeCommutationPhase");
            }
            else throw SerializerUtilities.MakeBadVersionException(this, version, "XYAxis.Deserialize");
        }

        public override void Serialize(Serializer ser)
        {
            const int thisVersion = 1;
            ser.Serialize(thisVersion, "Version");
            base.Serialize(ser);
            // Widened to int for storage; Deserialize narrows it back.
            ser.Serialize((int)m_homeCommutationPhase, "HomeCommutationPhase");
        }

    }
}
