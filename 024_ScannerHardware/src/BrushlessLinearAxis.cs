using System;
using FenteRia;
using Scanner.Hardware.AtlasImpl;

namespace Scanner.Hardware
{
    /// <summary>
    /// Base class for all ITL/PMD brushless linear motor stages
    /// </summary>
    /// <remarks>
    /// Design:
    /// 
    /// Resource Allocation:
    /// There are three objects that manage resources at various levels in the class hierarchy:
    /// 
    /// 1. CommandProcessor:
    ///    - Only one instance of the CommandProcessor class is created for an instrument side.
    ///    - Creation of CommandProcessor instance creates the unit to USB Serial link.
    ///    - All ITLink/PMD commands pass through CommandProcesser instance to be serialized onto the link.
    ///    - CommandProcessor instance is passed to each IMagellanAtlasAxis constructor at zero or more axis creation.
    /// 
    /// 2. IMagellanAtlasAxis:
    ///    - One instance represents one ITL/PMD dsp hosted smart-motor-peripheral supporting up to 8 motors.
    ///    - IMagellanAtlasAxis instance is passed to each BrushlessLinearAxis constructor at zero or more axis creation.
    /// 
    /// 3. BrushlessLinearAxis:
    ///    - Represents abstract base for all of the different motor/encoder brushless linear motions supported.
    /// </remarks>
    public abstract class BrushlessLinearAxis : MotionAxis<IMagellanAtlasAxis>
    {
        /// <summary>Magnetic pitch</summary>
        protected const double MAGNETIC_PITCH_MM = 30.5;

        /// <summary>Maximum PWM</summary>
        protected const int MOTOR_LIMIT = 16384;

        /// <summary>Brushless linear commutation state</summary>
        protected bool m_commutationPerformed;

        /// <summary>Foldback parameter blocks that control current </summary>
        protected Scanner.Hardware.AtlasImpl.CurrentFoldbackPars m_foldbackPars;

        /// <summary>FOC Servo loop parameters</summary>
        protected Scanner.Hardware.AtlasImpl.ServoLoopPars m_focPars;

        /// <summary>Establishes encoder index position</summary>
        protected int m_indexPos;

        /// <summary>CountsPerMM constant derived from stage specification</summary>
        protected int m_countsPerMM;

        /// <summary>Total travel</summary>
        protected int m_totalTravelMM;

        /// <summary>Phase initialization time in samples (64us=1/15625s) </summary>
        protected ushort m_phaseInitializationTime;

        /// <summary>Parameter block that defines position servo loop gains and parameters</summary>
        protected Scanner.Hardware.AtlasImpl.PositionLoopPars m_positionServoPars;

        /// <summary>Parameter block that defines settle and track control</summary>
        protected Scanner.Hardware.AtlasImpl.TrackAndSettlePars m_trackPars;

        /// <summary>Parameter block that defines the if V2 position servo</summary>
        protected Scanner.Hardware.AtlasImpl.FeedForwardPars m_feedForwardPars;

        /// <summary>Position defined as the "Safe Position" in microns</summary>
        protected int m_safePosition;

        /// <summary>Speed limit in microns per second</summary>
        protected double m_speedLimitMicronsPerSecond;

        /// <summary>Acceleration limit in microns per second^2</summary>
        protected double m_accelLimitMicronsPerSecond2;

        /// <summary>Derived Stages need to define crds PhaseCounts for their specific encoder pitch</summary>
        protected abstract ushort PhaseCountsPeriod { get; }

        /// <summary>
        /// Derived stages need to define CommutateMotor to orchestrate commutation for stages with a granite base
        /// </summary>
        public abstract void CommutateMotor();

        /// <summary>
        /// Read actual (incremental) position where units are encoder counts.
        /// </summary>
        public int EncoderCounts => AxisController.ActualPosition;

        /// <summary>
        /// Current MicronsPerCount for reading actual (incremental) position or absolute position
        /// </summary>
        /// <remarks>
        /// Derived from m_countsPerMM
        /// </remarks>
        public double MicronsPerCount { get => 1000.0 / m_countsPerMM; internal set => m_countsPerMM = (int)(1000 / value); }

        /// <summary>
        /// Default Speed mm per second
        /// </summary>
        internal double DefaultSpeedMmPerSecond { get; set; }

        /// <summary>
        /// Default Acceleration mm per second squared
        /// </summary>
        internal double DefaultAccelMmPerSecond2 { get; set; }

        /// <summary>
        /// Constructs a motion axis controller
        /// </summary>
        protected override IMagellanAtlasAxis MakeAxisController(Scanner.Hardware.Communication.EndPoint ep, CommandProcessor cp)
            => new Scanner.Hardware.Communication.MotionAxisController(ep, cp);

        /// <summary>
        /// Reads the actual position of the axis from the PMD card, in encoder counts.
        /// </summary>
        /// <returns>The actual position.</returns>
        public int ReadActualPosition() => AxisController.ActualPosition;

        /// <summary>
        /// Read captured position from the PMD card, in encoder counts.
        /// </summary>
        /// <remarks>
        /// The value returned will be relative to the location of the home
        /// sensor, not absolute with respect to ActualPosition.
        /// </remarks>
        public int ReadCapturedPosition() => AxisController.CaptureValue;

        /// <summary>
        /// Enables position capture by reading the captured position once.
        /// </summary>
        public void EnablePositionCapture()
        {
            // The read is what arms capture; the value itself is discarded, so the call must stay
            // even though nothing uses its result.
            int _ = ReadCapturedPosition();
        }

        /// <summary>
        /// Settle time is stored in the cached parameter block first so that a later
        /// ConfigureMotorParameters reapplies the same value.
        /// </summary>
        public void SetSettleTime(int ms)
        {
            m_trackPars.SettleTimeMs = ms;
            // The whole track-and-settle block is resent, so the window and other fields already
            // held in m_trackPars are written again unchanged.
            AxisController.SetTrackAndSettle(m_trackPars);
        }

        public void SetSettleWindow(double microns)
        {
            // Microns are divided by 1000 to reuse the mm conversion, then truncated to ushort;
            // with 740 counts/mm a 2 micron window gives 1 count, and anything past 65535 counts
            // wraps.
            m_trackPars.SettleWindow = (ushort)MMToCounts(microns / 1000.0);
            AxisController.SetTrackAndSettle(m_trackPars);
        }

        /// <summary>
        /// Both fields are updated before a single send, so the controller never sees the new time
        /// paired with the old window.
        /// </summary>
        public void SetSettleTimeAndWindow(double microns, int ms)
        {
            m_trackPars.SettleTimeMs = ms;
            m_trackPars.SettleWindow = (ushort)MMToCounts(microns / 1000.0);
            AxisController.SetTrackAndSettle(m_trackPars);
        }

        /// <summary>
        /// Configures the motor parameters so that the motor axis is ready for scanning.
        /// </summary>
        protected override void ConfigureMotorParameters()
        {
            // Invert the step signal. When used with the RC124, this will result in the motor
            // moving with positive counts towards the optics.
            m_signalInvertMask = PMDSignalMask.StepOutputInvertMask;

            // Call common initialization.
            AxisController.InitializeAtlas(PMDMotorType.BrushlessDC_3Phase, Name);
            // Everything before this point runs before the trace is written; the ordering of the
            // parameter blocks below follows and must not move ahead of InitializeAtlas, which
            // resets the controller state.
            Log.TraceDebug("Configuring {0}", Name);

            // Zero modulus sets the encoder as linear, with no wrap-around of the position count.
            AxisController.EncoderModulus = 0;

            // Set the encoder source to incremental.
            AxisController.EncoderSource = PMDEncoderSource.Incremental;

            // Configure the card so that MOTION_COMPLETE is reported when
            // the current position is the target position.
            AxisController.MotionCompleteMode = PMDMotionCompleteMode.ActualPosition;

            // Take no action on motion error events.
            AxisController.SetEventAction(PMDEventActionEvent.MotionError, PMDEventAction.None);

            // set the voltage limit
            AxisController.MotorLimit = MOTOR_LIMIT;

            // Set settle parameters
            AxisController.SetTrackAndSettle(m_trackPars);

            // Establish current foldback values
            AxisController.SetCurrentFoldback(m_foldbackPars);

            // Set the 1) FOC servo loop's integration and 2) commanded torque angle
            AxisController.SetFOCServoPars(m_focPars);

            // Set S-Curve, Trapezoidal, PID, and Velocity Profile Lookahead Parameters
            AxisController.SetPositionServoPars(m_positionServoPars);

            // Set Dither Parameters
            AxisController.SetFeedForwardPars(m_feedForwardPars);

            // Declutter in another method
            SetEncoderAndPhasingParameters();

            // Captures position when a transition on the home sensor is detected.
            AxisController.CaptureSource = PMDCaptureSource.Home;

            // call base to finish configuration
            base.ConfigureMotorParameters();
        }

        /// <summary>
        /// Signals the axis to enable for movement, including enabling any current
        /// control loops needed.
        /// </summary>
        protected override void EnableMotor()
        {
            // Enable the motor
            AxisController.OperatingMode = PMDOperatingModeMask.BrushlessLinearModeMask;
        }

        /// <summary>
        /// Phase counts, commutation mode and initialisation settings are sent together here and
        /// must precede enabling the motor, since commutation depends on them.
        /// </summary>
        protected void SetEncoderAndPhasingParameters()
        {
            // Here's a table
            //--------------------+----------------------+---------------------
            // Atlas Device       | Encoder Pitch        | Magnetic Pitch
            //--------------------+----------------------+---------------------
            //                    | PhaseCounts = 37152  | 30.5 nm (per pitch)
            //    Griffin v116    | Counts = 30075        -
            //                    | 740.8541322 cts/mm   -
            //--------------------+----------------------+---------------------                                    
            //    Titan v104      | (Not supplied)       | 30.5 nm (per pitch)
            //--------------------+----------------------+---------------------
            AxisController.PhaseCounts = PhaseCountsPeriod;

            // Configure thrust castle for sinusoidal commutation
            AxisController.CommutationMode = PMDCommutationMode.Sinusoidal;

            // have algorithm to estimate the phase and magnitude of the sine amplitudes (fundamental and harmonic i.e. 3rd sine)
            AxisController.PhaseInitializeMode = PMDPhaseInitializeMode.Algorithmic;

            // we don't want to allow phase correction to happen automatically which is based on when back-EMF change polarity.
            AxisController.PhaseCorrectionMode = PMDPhaseCorrectionMode.Disable;

            // Time is in 64 microsecond samples, so 15625 equals one second of phase
            // initialisation.
            AxisController.PhaseInitializeTime = m_phaseInitializationTime;
            // The prescale is set after the initialise time so both take effect with the same
            // phasing configuration.
            AxisController.PhasePrescale = PMDPhasePrescaleMode.Prescale64;
        }

        /// <summary>
        /// Resets the motor to a standard configuration, uninitialized, and
        /// turns off the motor.
        /// </summary>
        public override void Reset()
        {
            // Base reset turns the motor off, so the commutation made before is no longer valid
            // and must be redone after the next enable.
            base.Reset();
            m_commutationPerformed = false;
        }

        /// <summary>
        /// Verifies that the commutation procedure has been performed.
        /// </summary>
        protected void ValidateCommutation()
        {
            // Moves that depend on commutation call this first; it fails until CommutateMotor has
            // set the flag.
            if (!m_commutationPerformed)
                throw new InvalidOperationException("The motor has not been commutated.");
        }

        /// <summary>
        /// Converts mm to motor controller counts, which are encoder counts or nm.
        /// </summary>
        /// <param name="mm">The distance to convert, in mm</param>
        /// <returns>The distance in encoder counts.</returns>
        protected virtual int MMToCounts(double mm)
            => (int)((m_countsPerMM) * mm);

        /// <summary>
        /// Converts encoder counts to mm.
        /// </summary>
        /// <param name="counts">The counts to convert</param>
        /// <returns>The distance in mm.</returns>
        protected virtual double CountsToMM(int counts)
            => (double)counts / m_countsPerMM;

        /// <summary>
        /// Inverts and guarantees the StepOutputInvertMask be set for brushless linear axis
        /// No other signal polarities are handled here or by our WLSes.
        /// </summary>
        protected override void InvertSignalBits(PMDSignalMask signalBits)
        {
            // If we need our output logic reversed, invert the output bits.
            AxisController.SignalSense = m_signalInvertMask ^ signalBits
                                         | PMDSignalMask.StepOutputInvertMask;
        }

        /// <summary>
        /// Limits are held in microns and converted to counts per second here, so a change to
        /// m_countsPerMM changes what passes.
        /// </summary>
        protected override void ValidateMotionProfile(MotionProfile mp)
        {
            // Base checks run first, so their exceptions take precedence over the speed and
            // acceleration limits below.
            base.ValidateMotionProfile(mp);

            // Additional validation for brushless axis.
            // Only check the maximum speed and acceleration. Ignore the
            // jerk because it isn't used with our mode of operation.
            if (mp.Acceleration > MMToCounts(m_accelLimitMicronsPerSecond2 / 1000.0) ||
                mp.Deceleration > MMToCounts(m_accelLimitMicronsPerSecond2 / 1000.0) ||
                mp.Velocity > MMToCounts(m_speedLimitMicronsPerSecond / 1000.0))
            {
                // A value equal to the limit passes; only strictly greater values are rejected.
                throw new ArgumentOutOfRangeException("The requested speed or acceleration " +
                    "exceeds the speed or acceleration setting.");
            }
        }
    }
}
