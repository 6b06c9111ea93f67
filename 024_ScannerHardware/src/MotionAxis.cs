using System;
using System.Diagnostics;
using System.Threading;
using FenteRia;
using Mango.Serialization;
using Scanner.Hardware.Communication;
using Scanner.Hardware.Impl;

namespace Scanner.Hardware
{
    /// <summary>
    /// A base motion axis, which uses the "Magellan" family of controllers.
    /// </summary>
    public abstract class MotionAxis<TController>
        : IMangoSerializable, IMotionAxis, IAcceptCommandProcessor
        where TController : IMagellanAxis
    {
        /// <summary>
        /// Shared by every axis, and must be assigned through BreakpointManager before any limit
        /// move or GetBreakpoint call.
        /// </summary>
        protected static BreakpointManager m_breakpointManager;
        private IMotionTimer m_motionTimer;

        /// <summary>
        /// Timeout (ms) for most motion ops
        /// </summary>
        private const int TIMEOUT = 15000;

        /// <summary>
        /// Polling period (ms) used while waiting for a move to complete.
        /// </summary>
        internal const int POLLING_PERIOD = 5;

        private int m_motionPollingPeriodMs;

        /// <summary>
        /// Timeout after which we consider a motion to have failed,
        /// in milliseconds.
        /// </summary>
        protected int m_motionTimeoutMs = MotionAxis<TController>.TIMEOUT;

        /// <summary>
        /// Inversion mask used on this axis. Setting a bit in this mask 
        /// will invert the polarity (active high/low) of the signals on that axis.
        /// </summary>
        protected PMDSignalMask m_signalInvertMask;

        public MotionAxis()
        {
        }

        internal IMotionTimer MotionTimer
        {
            get { return m_motionTimer; }
            set { m_motionTimer = value; }
        }

        internal int MotionPollingPeriodMs
        {
            get { return m_motionPollingPeriodMs; }
            private set { m_motionPollingPeriodMs = value; }
        }

        /// <summary>
        /// A reference to the axis controller itself.
        /// </summary>
        internal TController AxisController { get; private set; }

        /// <summary>
        /// A reference to the parent DSP card controller for this controller.
        /// </summary>
        protected IDspController DspController { get; private set; }

        /// <summary>
        /// The end point on the DSP to which this axis is attached.
        /// </summary>
        internal EndPoint EndPoint { get; private set; }

        /// <summary>
        /// The axis number of the axis.
        /// </summary>
        public int AxisNumber { get; protected set; }

        /// <summary>
        /// Which DSP card the axis controller is attached to
        /// </summary>
        public int BoardNumber { get; protected set; }

        /// <summary>
        /// True if we've done the homing operation for this axis.
        /// </summary>
        public bool HomeRecorded { get; protected set; }

        /// <summary>
        /// Logical name for this axis, e.g. "X", "Y", "Z", "Rot", "Turret"
        /// etc. Used for debugging purposes.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// The default motion profile for moves on this axis.
        /// </summary>
        public MotionProfile DefaultMotionProfile { get; protected set; }

        /// <summary>
        /// The profile used to move to home (probably slower and more smoothly).
        /// </summary>
        public MotionProfile HomingProfile { get; protected set; }

        /// <summary>
        /// The valid limit range on the axis as detected during homing.
        /// Only valid when HomeRecorded is true.
        /// </summary>
        public Range<int> Limits { get; protected set; }

        public static BreakpointManager BreakpointManager
        {
            set { m_breakpointManager = value; }
        }

        protected bool InMotion
        {
            // True while the controller has not reported MotionComplete.
            get { return !PMDUtils.PMDMotionStatus(AxisController, PMDEventMask.MotionComplete); }
        }

        /// <summary>
        /// Make a new axis controller after the constructor has been called but before 
        /// any communication has happened with the DSP.
        /// </summary>
        /// <param name="dsp"></param>
        public void AttachConnection(DspController dsp)
        {
            // The axis and board numbers are cast to byte, so values above 255 wrap.
            var ep = new EndPoint {AxisID = (byte) AxisNumber, ChipID = (byte) BoardNumber};

            EndPoint = ep;
            AxisController = MakeAxisController(ep, dsp.CommandProcessor);
            DspController = dsp;
            // A NullTimer is installed so that moves can call Start and Stop before any real timer
            // is assigned.
            MotionTimer = new NullTimer();
        }

        public virtual void Reset()
        {
            HomeRecorded = false;
            Limits = new Range<int>(0, 0);
        }

        public void Home()
        {
            // The first call runs the full homing search that finds the limits. Later calls only
            // return to the recorded home.
            if (HomeRecorded)
            {
                MoveToHomeImpl();
            }
            else
            {
                PerformHomeImpl();
                // Set only after PerformHomeImpl returns, so a homing search that throws leaves
                // HomeRecorded false.
                HomeRecorded = true;
            }
        }

        /// <summary>
        /// Configure the entire axis from scratch.
        /// </summary>
        public void Configure()
        {
            Log.TraceDebug("Configuring axis controller '{0}'", Name);

            var sw = new Stopwatch();
            sw.Start();

            try
            {
                // Order matters: the motor is released before parameters and profiles are written,
                // and enabled only after all configuration succeeded. A failure part way through
                // therefore leaves the motor released.
                ReleaseMotor();
                ConfigureMotorParameters();
                ConfigureMotionProfiles();
                ConfigureAxisImpl();
                EnableMotor();
            }
            catch (Exception e)
            {
                Log.TraceError("Error configuring axis '{0}'", Name, e);
                Log.TraceError("  EventStatus: {0}", AxisController.EventStatus);
                Log.TraceError("  DriveStatus: {0}", AxisController.DriveStatus);
                // Rethrows after logging the controller status so the caller still sees the
                // configuration failure.
                throw;
            }

            Log.TraceDebug("Configuring axis '{0}' took {1}ms", Name, sw.ElapsedMilliseconds);
            sw.Stop();

            // clear fault (unknown axis)
            ClearFaults();


        }

        /// <summary>
        /// Configure the motor parameters (polarity, etc) for this axis.
        /// </summary>
        protected virtual void ConfigureMotorParameters()
        {
            AxisController.SetEventAction(PMDEventActionEvent.PositiveLimit, PMDEventAction.None);
            AxisController.SetEventAction(PMDEventActionEvent.NegativeLimit, PMDEventAction.None);

            ApplyNormalSignalPolarity();
            // The polling period is set only here. Subclasses that override this method must call
            // the base or set it themselves.
            MotionPollingPeriodMs = POLLING_PERIOD;
        }

        /// <summary>
        /// Clear any faults on the axis, possibly as a result of power being cycled.
        /// </summary>
        private void ClearFaults()
        {
            PMDEventMask eventStatus = 0;
            try
            {
                eventStatus = AxisController.EventStatus;
                Log.TraceDebug("Cleared any existing faults on {0} during config ({1}).", Name, eventStatus);

                PMDDriveStatusMask driveStatus = AxisController.DriveStatus;
                Log.TraceDebug("Drive status of {0} during config: {1}", Name, driveStatus);

                if ((eventStatus & PMDEventMask.InstructionError) == PMDEventMask.InstructionError)
                {
                    PMDInstructionError instructionError = AxisController.InstructionError;
                    PMDInstructionError error = AxisController.InstructionError;
                    Log.TraceDebug("Instruction error on {0}: {1}", Name, instructionError);
                    Log.TraceDebug("Instruction error cleared on {0}: {1}", Name, error);
                }
            }
            catch (Exception e)
            {
                Log.TraceDebug("ERROR CLEARING FAULTS {0}", e.Message);
            }
            finally
            {
                // Runs even if reading or logging failed. It resets exactly the event bits read at
                // that moment, so the axis starts configuration with a cleared status.
                AxisController.ResetEventStatus(AxisController.EventStatus);
            }

            Log.TraceDebug("Cleared possible faults on axis {0}", Name);
        }

        /// <summary>
        /// Actually configures out the motion profiles used by the motion controller
        /// This method must be provided by the deriving axis controller class
        /// </summary>
        protected abstract void ConfigureMotionProfiles();

        /// <summary>
        /// Actually perform the home operation that is controller specific.  Axis should be
        /// hard against the limit switch connected to the home flag on the controller when done.
        /// </summary>
        protected abstract void PerformHomeImpl();

        protected abstract void MoveToHomeImpl();

        protected abstract void EnableMotor();

        /// <summary>
        /// Shut down the axis
        /// </summary>
        public void Shutdown()
        {
            ReleaseMotor();
            // The motor is released before the controller connection is closed, so no further
            // commands can follow the close.
            AxisController.Close();
        }

        /// <summary>
        /// Used in automated testing: move unlimited for a number of counts.
        /// </summary>
        /// <param name="counts"></param>
        internal void MoveUnlimitedForTests(int counts)
        {
            // The limits are swapped for an empty range so the move skips the check. The finally
            // block restores them even when the move throws.
            Range<int> oldRange = Limits;
            try
            {
                Limits = new Range<int>(0, 0);
                MoveAbsolute(counts, DefaultMotionProfile);
            }
            finally
            {
                Limits = oldRange;
            }
        }

        /// <summary>
        /// Remove knowledge of our home position
        /// </summary>
        internal virtual void ClearHomeData()
        {
            HomeRecorded = false;
            Limits = new Range<int>(0, 0);
        }

        #region methods for subclasses to use

        /// <summary>
        /// Implement building of the axis controller by deferring to whatever sub-class was
        /// created.
        /// </summary>
        /// <param name="ep"></param>
        /// <param name="cp"></param>
        protected abstract TController MakeAxisController(EndPoint ep, CommandProcessor cp);

        /// <summary>
        /// Implement axis controller configuration specific to your device by over-riding this.
        /// The base function handles the generic PMD configuration.
        /// </summary>
        protected virtual void ConfigureAxisImpl()
        {
        }

        /// <summary>
        /// Implement inversion of the signal bits on the motor controller LMD DAC output up to
        /// the supplied masking bits set
        /// </summary>
        protected void ApplyNormalSignalPolarity()
        {
            InvertSignalBits(PMDSignalMask.None);
        }

        protected virtual void InvertSignalBits(PMDSignalMask signalBits)
        {
            // XOR lets a caller flip chosen signals relative to the configured inversion. For
            // example, a mask of 0b0110 with signalBits 0b0010 gives 0b0100. Passing None applies
            // the configured mask unchanged.
            AxisController.SignalSense = m_signalInvertMask ^ signalBits;
        }

        protected void DisableMotorOutput()
        {
            AxisController.SetEventAction(PMDEventActionEvent.Immediate,
                                          PMDEventAction.DisableMotorOutputAndHigherModules);
        }

        /// <summary>
        /// Move a relative number of counts
        /// </summary>
        /// <param name="counts"></param>
        protected void MoveRelative(int counts, MotionProfile mp)
        {
            int newPosition = 0;

            try
            {
                // target position is just the current commanded position plus the relative move - simple
                {
                    newPosition = AxisController.CommandedPosition + counts;
                }

                int location = newPosition;

                ValidateLocation(location);

                MotionTimer.Start();
                PMDMoveAbs(newPosition, mp, false);
                MotionTimer.Stop();
            }
            catch (Exception e)
            {
                Log.TraceError("Error during MoveRelative()", e);
                throw;
            }
        }

        /// <summary>
        /// Move to an absolute location.
        /// </summary>
        /// <param name="target"></param>
        internal void MoveAbsolute(int target, MotionProfile motionProfile, bool waitForTrigger = false)
        {
            try
            {
                ValidateLocation(target);
                ValidateMotionProfile(motionProfile);
                MotionTimer.Start();
                PMDMoveAbs(target, motionProfile, waitForTrigger);
                MotionTimer.Stop();
            }
            catch (Exception e)
            {
                Log.TraceError("Error during MoveAbsolute() of axis {0}", e, Name);
                throw;
            }
        }

        private void ValidateLocation(int target)
        {
            // An empty range turns the limit check off entirely, which is what Reset,
            // ClearHomeData and the test helper rely on when they set a (0,0) range. Otherwise the
            // target must lie inside the range.
            if (!Limits.IsEmpty && !Limits.Contains(target))
            {
                throw new MotionAxisException(string.Format(
                                                  "Home has not been recorded or target position is outside limits. " +
                                                  "(Axis: {0}, Target: {1}, Home: {2}, Not Home: {3})",
                                                  Name, target, Limits.Min, Limits.Max));
            }
        }

        protected virtual void ValidateMotionProfile(MotionProfile mp)
        {
        }

        protected int StoppingDistanceCounts(MotionProfile mp)
        {
            // Only constant-deceleration profiles fit this formula. S-curve and dual-speed
            // profiles are rejected rather than given a wrong distance.
            if (mp is SCurveMotionProfile || mp is DualSpeedProfile)
                throw new NotImplementedException(string.Format("Can't calculate stopping distance for {0} yet!",
                                                                 mp.GetType().Name));

            // The cast to double keeps the division from being integer division. For example, with
            // Velocity 1000, StartVelocity 200 and Deceleration 100 the ramp lasts 8 time units at
            // an average of 600, giving 4800 counts.
            double decelTime = ((double)mp.Velocity - mp.StartVelocity)/mp.Deceleration;
            double avgSpeed = (mp.Velocity + mp.StartVelocity)/2.0;

            return (int) (decelTime*avgSpeed);
        }

        /// <summary>
        /// Returns a breakpoint object using the object our base class has.
        /// This means we can't use "using" statements on the return value,
        /// so make sure to Dispose() it manually. Sigh.
        /// </summary>
        /// <returns></returns>
        protected IBreakpointWrapper GetBreakpoint()
        {
            // The caller owns the returned wrapper and must Dispose it to release the breakpoint.
            return m_breakpointManager.GetBreakpoint(BoardNumber);
        }

        protected bool BreakpointActive(IMagellanAxis axis, IBreakpointWrapper bp)
        {
            return GetBreakpointTrigger(axis, bp) != 0;
        }

        protected PMDBreakpointTrigger GetBreakpointTrigger(IMagellanAxis axis, IBreakpointWrapper breakpoint)
        {
            PMDAxisNumber bpAxis;
            PMDBreakpointAction bpAction;
            PMDBreakpointTrigger bpTrigger;

            AxisController.GetBreakpoint(breakpoint, out bpAxis, out bpAction, out bpTrigger);
            return bpTrigger;
        }

        protected void SetBreakpointOnSignalChanged(PMDBreakpointAction action, PMDSignalMask bits,
                                                    PMDSignalMask polarity, IBreakpointWrapper breakpoint)
        {
            AxisController.SetBreakpointUpdateMask(breakpoint, PMDBreakpointUpdateMask.TrajectoryMask);

            // Packs the breakpoint value as mask in the upper 16 bits and required level in the
            // lower 16. For example bits = 0x0004 and polarity = 0x0004 give 0x00040004, which
            // fires when bit 2 reads set; polarity 0 with the same bits gives 0x00040000, which
            // fires when bit 2 reads clear.
            var val = (ushort) bits << 16 | (ushort) polarity;
            AxisController.SetBreakpointValue(breakpoint, val);

            AxisController.SetBreakpoint(breakpoint, AxisNumber, action, PMDBreakpointTrigger.SignalStatus);
            // Reading the trigger back confirms the controller accepted the breakpoint. A zero
            // trigger means it was not armed, and moving anyway would run without a stop
            // condition.
            if (!BreakpointActive(AxisController, breakpoint))
            {
                var actual = PMDUtils.PMDSignalStatus(AxisController, bits);
                string err =
                    String.Format(
                        "Unable to set breakpoint on bits. (action = {0}, trigger = {1}, bits = {2}, polarity = {3}, axis = {4}, current value = {5})",
                        action, PMDBreakpointTrigger.SignalStatus, bits, polarity, Name, actual);
                Log.TraceError(err);
                Log.TraceDebug("ActualPosition: {0}", AxisController.ActualPosition);

                throw new MotionAxisException(err);
            }
        }

        protected void SetBreakpointOnEventChanged(PMDBreakpointAction action, PMDEventMask bits, PMDEventMask polarity,
                                                   IBreakpointWrapper breakpoint)
        {
            AxisController.SetBreakpointUpdateMask(breakpoint, PMDBreakpointUpdateMask.TrajectoryMask);

            // Same packing as for signals: event mask in the upper 16 bits, required level in the
            // lower 16.
            var val = (ushort) bits << 16 | (ushort) polarity;
            AxisController.SetBreakpointValue(breakpoint, val);

            AxisController.SetBreakpoint(breakpoint, AxisNumber, action, PMDBreakpointTrigger.EventStatus);
            if (!BreakpointActive(AxisController, breakpoint))
            {
                string err =
                    String.Format(
                        "Unable to set breakpoint on bits. (action = {0}, trigger = {1}, bits = {2}, polarity = {3})",
                        action, PMDBreakpointTrigger.SignalStatus, bits, polarity);
                Log.TraceError(err);
                throw new Exception(err);
            }
        }

        /// <summary>
        /// Wait for the motor to say that it's completed the move it's on.
        /// Should be set to run asynchronously by the controller itself.
        /// </summary>
        protected void WaitMoveComplete()
        {
            DateTime start = DateTime.UtcNow;

            while (true)
            {
                TimeSpan elapsed = DateTime.UtcNow - start;
                // The timeout is checked before each poll. A move still running after
                // m_motionTimeoutMs throws, with the commanded and actual positions in the
                // message.
                if (elapsed.TotalMilliseconds > m_motionTimeoutMs)
                {
                    string s = string.Format("Motion timeout ({0}): commanded = {1}, actual = {2}",
                                             Name,
                                             AxisController.Position,
                                             AxisController.ActualPosition);
                    throw new MotionAxisException(s, AxisController, AxisController.EventStatus);
                }

                PMDEventMask eventStatus = AxisController.EventStatus;
                bool moveComplete = (eventStatus & PMDEventMask.MotionComplete) == PMDEventMask.MotionComplete;

                // Errors are checked before the completion test, so a fault reported on the final
                // poll is still raised rather than hidden by the break.
                PMDUtils.HandleErrors(AxisController, eventStatus);

                if (moveComplete)
                    break;

                // wait a bit before polling the base to check that the position has been reached
                Thread.Sleep(MotionPollingPeriodMs);
            }
        }

        /// <summary>
        /// Cause a move in a waiting queue to trigger.
        /// </summary>
        protected void TriggerMove()
        {
            AxisController.Update();
        }

        /// <summary>
        /// Initiates a motion on a signal, and continue until the specified signal is triggered.
        /// </summary>
        /// <param name="signal"></param>
        protected void MoveIntoLimit(PMDSignalMask signal, int distance, MotionProfile profile,
                                     PMDBreakpointAction action = PMDBreakpointAction.AbruptStop)
        {
            Log.TraceDebug("INIT {0} {1} STATE: {2} POS {3} | Breakpoint at: {4}", Name, signal,
                           AxisController.SignalStatus & signal, AxisController.CommandedPosition, distance);

            // Events are cleared before arming the breakpoint and again after the move, so a stop
            // caused by the breakpoint is not left pending for the next move.
            AxisController.ResetEventStatus(PMDEventMask.All);

            // Disposing the wrapper at the end of the block hands the breakpoint back to the
            // manager.
            using (IBreakpointWrapper bp = m_breakpointManager.GetBreakpoint(BoardNumber))
            {
                // Passing the signal as its own polarity makes the breakpoint fire when the signal
                // becomes active, so the move stops on entering the limit.
                SetBreakpointOnSignalChanged(action, signal, signal, bp);
                MoveRelative(distance, profile);
            }

            AxisController.ResetEventStatus(PMDEventMask.All);

            Log.TraceDebug("INIT {0} {1} STATE: {2}", Name, signal, AxisController.SignalStatus & signal);
        }

        protected void MoveFromLimit(PMDSignalMask signal, int distance, MotionProfile profile,
                                     PMDBreakpointAction action = PMDBreakpointAction.AbruptStop)
        {
            Log.TraceDebug("RELEASE {0} {1} STATE: {2} | Breakpoint at: {3}", Name, signal,
                           AxisController.SignalStatus & signal, distance);

            AxisController.ResetEventStatus(PMDEventMask.All);

            using (IBreakpointWrapper bp = m_breakpointManager.GetBreakpoint(BoardNumber))
            {
                // A polarity of None makes the breakpoint fire when the signal drops back to its
                // inactive level, so the move stops as soon as the axis leaves the limit.
                SetBreakpointOnSignalChanged(action, signal, PMDSignalMask.None, bp);
                MoveRelative(distance, profile);
            }

            AxisController.ResetEventStatus(PMDEventMask.All);

            Log.TraceDebug("RELEASE {0} {1} STATE: {2}", Name, signal, AxisController.SignalStatus & signal);
        }

        internal virtual void ReleaseMotor()
        {
            // Writing only the enabled bit leaves the axis enabled but clears the other
            // operating-mode bits.
            AxisController.OperatingMode = PMDOperatingModeMask.AxisEnabledMask;
        }

        #endregion

        #region private methods

        private void PMDMoveAbs(int position, MotionProfile profile, bool waitForTrigger)
        {
            // Holding the controller lock covers the register writes, the update and the wait, so
            // another thread cannot change the profile between setting it and starting the move.
            lock ((object) AxisController)
            {
                AxisController.ProfileMode = profile.Mode;
                AxisController.StartVelocity = (uint) PMDUtils.PMDConvertVelocity(profile.StartVelocity);
                AxisController.Velocity = PMDUtils.PMDConvertVelocity(profile.Velocity);
                AxisController.Acceleration = PMDUtils.PMDConvertAcceleration(profile.Acceleration);
                AxisController.Deceleration = PMDUtils.PMDConvertAcceleration(profile.Deceleration);
                if (profile.Mode == PMDProfileMode.SCurve)
                    AxisController.Jerk = PMDUtils.PMDConvertJerk(((SCurveMotionProfile) profile).Jerk);

                // The target is written only after the profile registers are loaded, so the
                // following update applies both together.
                AxisController.Position = position;
                // Event status is cleared before the update so that a MotionComplete left from an
                // earlier move cannot end WaitMoveComplete at once.
                AxisController.ResetEventStatus(PMDEventMask.All);
                AxisController.ClearPositionError();
                
                MotionTimer.Start();

                // Motion starts on set position, unless profile mode is "Waiting"
                if (!waitForTrigger)
                {
                    AxisController.Update();
                    WaitMoveComplete();
                }

                MotionTimer.Stop();
            }
        }

        #endregion

        #region IMangoSerializable Members

        public virtual void Deserialize(Serializer ser)
        {
            // Only version 1 is understood. Any other version throws instead of leaving the board
            // and axis numbers unset.
            int version = ser.Deserialize<int>("Version");
            if (version == 1)
            {
                BoardNumber = ser.Deserialize<int>("BoardNumber");
                AxisNumber = ser.Deserialize<int>("AxisNumber");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, "MotionAxis::Deserialize");
            }
        }

        public virtual void Serialize(Serializer ser)
        {
            // The version written here must match the one Deserialize accepts.
            ser.Serialize(1, "Version");
            ser.Serialize(BoardNumber, "BoardNumber");
            ser.Serialize(AxisNumber, "AxisNumber");
        }

        #endregion
    }

    /// <summary>
    /// Encapsulates settings for a particular motion task. This includes all the settings
    /// needed to drive a stage and, in the current incarnation, includes PMDProfileMode even
    /// though that's a bit arbitrary.
    /// </summary>
    public class MotionProfile : IMangoSerializable
    {
        /// <summary>
        /// Trapezoidal is the default mode. StoppingDistanceCounts can only handle profiles built
        /// as plain MotionProfile.
        /// </summary>
        public MotionProfile(int accel, int decel, int startvel, int velocity,
                             PMDProfileMode mode = PMDProfileMode.Trapezoidal)
        {
            this.Acceleration = accel;
            this.Deceleration = decel;
            this.StartVelocity = startvel;
            this.Velocity = velocity;
            this.Mode = mode;
        }

        public PMDProfileMode Mode { get; private set; }
        public int Acceleration { get; private set; }
        public int Deceleration { get; private set; }
        public int StartVelocity { get; private set; }
        public int Velocity { get; private set; }

        #region IMangoSerializable Members

        public void Deserialize(Serializer ser)
        {
            // Fields are read in the same order and under the same names as Serialize writes them.
            int version = ser.Deserialize<int>("Version");
            if (version == 1)
            {
                this.Mode = ser.Deserialize<PMDProfileMode>("Mode");
                this.Acceleration = ser.Deserialize<int>("Acceleration");
                this.Deceleration = ser.Deserialize<int>("Deceleration");
                this.StartVelocity = ser.Deserialize<int>("StartVelocity");
                this.Velocity = ser.Deserialize<int>("Velocity");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, "MotionProfile::Deserialize");
            }
        }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(this.Mode, "Mode");
            ser.Serialize(this.Acceleration, "Acceleration");
            ser.Serialize(this.Deceleration, "Deceleration");
            ser.Serialize(this.StartVelocity, "StartVelocity");
            ser.Serialize(this.Velocity, "Velocity");
        }

        #endregion
    }
}
