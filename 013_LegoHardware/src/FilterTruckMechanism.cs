/*
 * Defines a filter truck axis with fixed geometry (65 mm travel; LCTF at 60 mm, clear at 30 mm,
 * WFOV at 0 mm) and default currents, all read by the base mechanism. Those nominal positions are
 * turned into microsteps for callers. Motion, opto-sensor, current and microstepping requests are
 * forwarded to base methods or the DSP controller. Limit moves enable the opto sensor only around
 * the move itself.
 */
using FenteRia;
using Lego.Hardware.Communication;
using Mango.Serialization;
using Scanner.Acquisition;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using Dralaren.Acquisition;
using System.Threading;

namespace Lego.Hardware
{
    [MangoSerialization(SerializeAs = "FilterTruckMechanism")]
    public partial class FilterTruckMechanism : FilterTruckMechanismBase
    {
        public FilterTruckMechanism() : base() { } // required by serialization
        /// <summary>
        /// Chains to the parameterless constructor, then takes BoardNumber from the endpoint's chip
        /// ID and AxisNumber from its axis ID.
        /// </summary>
        public FilterTruckMechanism(EndPoint ep) : this()
        {
            this.BoardNumber = ep.ChipID;
            this.AxisNumber = ep.AxisID;
        }
        protected override double TotalTravelMm { get { return 65; } }

        protected internal override double DefaultDriveCurrent
        {
            get { return 0.7; }
        }

        protected internal override double DefaultHoldCurrent
        {
            get { return 0.4; }
        }

        #region Properties

        /// <summary>
        /// A new profile object is built on every read.
        /// </summary>
        protected override MotionProfile WideFovApproachProfile
        { get { return new MotionProfile(5000, 2000, 0, 500, PMDProfileMode.Trapezoidal);} }

        protected override double NominalLctfMm { get { return 60; } }

        protected override double NominalClearMm { get { return 30; } }

        protected override double NominalWfovMm { get { return 0; } }
        #endregion Properties

        /// <summary>
        /// Gets the total travel of the filter truck axis in microsteps
        /// </summary>
        public int TravelRangeCounts
        {
            get { return this.TotalTravelRangeCounts; }
        }

        #region Internal Methods

        /// <summary>
        /// Recomputed on each read from the nominal mm values: engaged from the LCTF position (60
        /// mm), disengaged from the clear position (30 mm), WFOV from 0 mm.
        /// </summary>
        internal int EngagedMicrosteps => MMToMicrosteps(this.NominalLctfMm);

        internal int DisengagedMicrosteps => MMToMicrosteps(this.NominalClearMm);

        internal int WFOVMicrosteps => MMToMicrosteps(this.NominalWfovMm);

        internal int GetPosition
        {
            get
            {
                return this.AxisController.Position;
            }
        }

        internal string GetEventStatus
        {
            get { return this.AxisController.EventStatus.ToPresentationString(); }
        }

        internal bool MotorEnabled
        {
            // Any operating mode other than Disabled counts as enabled.
            get { return this.AxisController.ActiveOperatingMode != PMDOperatingModeMask.Disabled; }
        }

        #region Methods

        public void MoveIntoLimit(int distance)
        {
            // The sensor is enabled before the move, which stops on m_homeSignalMask with a
            // SmoothStop action, and disabled afterwards; if the base move throws, the disable
            // call is not reached and the sensor stays enabled.
            SetFilterTruckOptoEnable(true);
            base.MoveIntoLimit(m_homeSignalMask, distance, this.HomingProfile, PMDBreakpointAction.SmoothStop);
            // Home profile not sufficiently decelerated, axis causes limit/ECS Fault occationally. Home profile is used
            // satisfy clear across carirage.

            SetFilterTruckOptoEnable(false);
        }

        public void SelectPosition(int absolutePostition)
        {
            // Absolute target in microsteps with the default profile; no check against the travel
            // range is made here.
            base.MoveAbsolute(absolutePostition, DefaultMotionProfile);
        }

        #endregion Methods

        protected override void ConfigureMotorParameters()
        {
            // The mask is set before the base configuration runs, so both limit signals are
            // treated as inverted when the base applies its parameters.
            m_signalInvertMask = PMDSignalMask.PositiveLimitMask | PMDSignalMask.NegativeLimitMask;
            base.ConfigureMotorParameters();
        }

        protected override void MoveToWFOVPosition()
        {
            // Moves to WFOV, re-homes, then moves to WFOV again, so the final position is reached
            // from a freshly homed reference.
            base.MoveAbsolute(m_positionTable[TunableFilterPosition.WFOVPosition], this.DefaultMotionProfile);
            PerformHomeImpl();
            base.MoveAbsolute(m_positionTable[TunableFilterPosition.WFOVPosition], this.DefaultMotionProfile);
        }

        /// <summary>
        /// Move (relative to the current position) the lctf truck
        /// </summary>
        internal void MoveTruckRelativeSteps(int clicks, MotionProfile profile = null)
        {
            // A null profile falls back to DefaultMotionProfile; per the log text, positive counts
            // move toward home.
            profile = profile != null ? profile : this.DefaultMotionProfile;
            Log.TraceDebug(string.Format("move truck relative:{0} steps (+ == toward home)", clicks));
            base.MoveRelative(clicks, profile);
        }

        /// <summary>
        /// Enables or disables the lctf truck opto sensor
        /// </summary>
        internal void SetFilterTruckOptoEnable(bool enable)
        {
            // gpio = 1 if interrupt is enabled, 0 otherwise
            ((Communication.DspController)DspController).SetFilterTruckOptoEnable((ushort)(enable ? 1 : 0));

            // Only enabling pauses; disabling returns at once.
            if (enable)
            {
                // wait one millisecond for the enchoders to sample the flag interrupt again.
                Thread.Sleep(1);
            }
        }

        internal void SetDriveAndHoldCurrents(double runVoltage, double holdVoltage)
        {
            // Both values must be stored in m_driveCurrentPars before the parameterless overload
            // runs, because that overload applies what is stored there.
            m_driveCurrentPars.DriveCurrentAmps = runVoltage;
            m_driveCurrentPars.HoldingCurrentAmps = holdVoltage;
            this.SetDriveAndHoldCurrents();
            Log.TraceDebug($"SetRunVoltage:{runVoltage}");
            Log.TraceDebug($"SetHoldVoltage: {holdVoltage}");
        }

        internal void SetMicroStepping(int uStepsPerStep, bool enabled)
        {
            // The ratio is stored first because SetMicrostepping applies the stored
            // m_ustepsPerStep.
            m_ustepsPerStep = uStepsPerStep;
            this.SetMicrostepping();
        }
        #endregion Internal Methods
    }
}
