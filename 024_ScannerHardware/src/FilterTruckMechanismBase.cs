using System;
using System.Collections.Generic;

using FenteRia;
using Mango.Serialization;
using Dralaren.Acquisition;

namespace Scanner.Hardware
{
    /// <summary>
    /// This abstract base implements the LCTF filter tuning element,
    /// which is a PMD-based Stepper linear axis that uses a U-Step on 
    /// custom firmware implementing U-Variant control.
    /// </summary>
    public abstract class FilterTruckMechanismBase : SteppedLinearAxis, IMangoSerializable
    {
    
    /// <summary>
    /// This dictionary is keyed by TunableFilterPosition and valued
    /// by the filter truck axis position in encoder counts.
    /// </summary>
    protected Dictionary<TunableFilterPosition, int> m_positionTable;

    /// <summary>
    /// Offset in microsteps added to the nominal wide-field position; set only by
    /// ApplyWideFOVOffsets, so it must run before MakePositionTable to take effect.
    /// </summary>
    private int _WFOVOffsetUsteps = 0;

    # region Various Hardware and Configuration Properties and Member Vars
        protected internal abstract double DefaultDriveCurrent { get; }
        protected internal abstract double DefaultHoldCurrent { get; }
        protected abstract MotionProfile WideFovApproachProfile { get; }

        protected abstract double NominalLctfMm { get; }
        protected abstract double NominalClearMm { get; }
        protected abstract double NominalWfovMm { get; }

        private double _calibratedWFOVMm = 0.0;
        #endregion
    #region Constructor

        /// <summary>
        /// This abstract base implements the LCTF filter tuning element,
        /// which is a PMD-based Stepper linear axis that uses a U-Step on 
        /// custom firmware implementing U-Variant control.
        /// </summary>
        protected FilterTruckMechanismBase()
        {
            this.Name = "FilterTruck";
            // Starts at zero so a fresh instance applies no wide-field offset until a calibrated
            // value is assigned.
            CalibratedWFOVMm = 0.0;
        }
        #endregion

        internal double CalibratedWFOVMm
        {
            get { return _calibratedWFOVMm; }       
            set { _calibratedWFOVMm = value; }
        }

        internal bool IsAtTablePosition()
        {
            // Exact match in encoder counts only; a position even one count away from a table
            // entry reports false.
            return m_positionTable.ContainsValue(AxisController.Position);
        }
        #region Methods
        /// <summary>
        /// Permitted calibrated wide-field offset in mm; ApplyWideFOVOffsets rejects values outside
        /// -3..3.
        /// </summary>
        internal static Range<double> OvershootRange { get { return new Range<double>(-3, 3); } }

        protected abstract void MoveToWFOVPosition();

        /// <summary>
        /// Distance in mm of the waypoint short of the wide-field target, so the final move arrives
        /// from one direction at the approach profile.
        /// </summary>
        protected internal static double WideFovApproachMm { get { return 1; } }

        /// <summary>
        /// Gets the usable length, in mm.
        /// </summary>
        /// <value>Returned value is the total travel in mm.</value>
        internal override double UsableTravelMm
        {
            get { return TotalTravelMm; }
        }

        /// <summary>
        /// Limit switch safety margin. This can be a small positive distance to account for the lag time it
        /// takes between the PMD chip issuing the "limit switch asserted" signal, to the time it takes
        /// for the motor to actually stop moving. 
        /// </summary>
        /// <value>The limit margin.</value>
        protected override double LimitMarginMm
        {
            get { return 0; }
        }

        internal void ApplyWideFOVOffsets()
        {
            // Validates before converting, so an out-of-range calibration throws and leaves the
            // previous microstep offset unchanged.
            if (!OvershootRange.Contains(CalibratedWFOVMm))
            {
                String fmt = "WideFOV value {0} is outside the permissible range ({1}..{2})";
                string message = String.Format(fmt, CalibratedWFOVMm, OvershootRange.Min, OvershootRange.Max);
                Log.TraceError(message);
                throw new ArgumentException(message);
            }

            // With 16 microsteps per step and 6.3662 steps per mm, 1 mm is about 102 microsteps,
            // so the full 3 mm limit is about 306.
            _WFOVOffsetUsteps = MMToMicrosteps(CalibratedWFOVMm);
        }

        /// <summary>
        /// Moves the axis to the commanded LCTF filter position.
        /// </summary>
        /// <param name="position">The LCTF, Clear or WideFov position.</param>
        /// <exception cref="System.ArgumentException">Given position is not a valid type.</exception>
        public void SelectPosition(TunableFilterPosition position)
        {
            // Only positions present in the table are accepted; the table must have been built by
            // MakePositionTable first, or this dereferences a null table.
            if (!m_positionTable.ContainsKey(position))
                throw new ArgumentException(String.Format("Position {0} is not a valid LCTF position type.", position));

            AxisController.ResetEventStatus(PMDEventMask.All);

            // Wide field is handled by the derived class rather than a plain absolute move.
            if (position==TunableFilterPosition.WideFov)
            {
                MoveToWFOVPosition();
                return;
            }
        
             MoveAbsolute(m_positionTable[position], DefaultMotionProfile);
        }

        internal void WFOVApproach(double distance)
        {
            // The calibrated offset is already included in the table's wide-field entry, so it is
            // subtracted here to make distance relative to the nominal position.
            int microsteps = MMToMicrosteps(distance) - MMToMicrosteps(CalibratedWFOVMm);
            int finalPosition = m_positionTable[TunableFilterPosition.WideFov] + microsteps;

            AxisController.ResetEventStatus(PMDEventMask.All);
            // Coming from above Clear the truck moves straight to the target; from at or below
            // Clear it first stops WideFovApproachMm short and then finishes at the approach
            // profile.
            bool fromHigherPosition = AxisController.Position > m_positionTable[TunableFilterPosition.Clear];
            if (fromHigherPosition)
            {
                MoveAbsolute(finalPosition, WideFovApproachProfile);
            }
            else
            {
                int waypoint = m_positionTable[TunableFilterPosition.WideFov] + microsteps - MMToMicrosteps(WideFovApproachMm);
                MoveAbsolute(waypoint, DefaultMotionProfile);
                // A zero approach distance puts the waypoint on the target, so the second move is
                // skipped.
                if (finalPosition != waypoint)
                    MoveAbsolute(finalPosition, WideFovApproachProfile);
            }
        }

        protected override void ConfigureMotionProfiles()
        {
            DefaultMotionProfile = new MotionProfile(5000, 5000, 2500, 5000, PMDProfileMode.Trapezoidal);
            HomingProfile = new MotionProfile(5000, 5000, 1700, 1700, PMDProfileMode.Trapezoidal);
        }

        protected override void ConfigureMotorParameters()
        {
            m_ustepsPerStep = 16;
            m_stepsPerMotorRev = 200;
            m_stepsPerMM = 6.3662;
            m_driveCurrentPars.DriveCurrentAmps = DefaultDriveCurrent;
            m_driveCurrentPars.HoldingCurrentAmps = DefaultHoldCurrent;
            m_driveCurrentPars.HoldingDelayMs = 10;
            m_homeSignalMask = PMDSignalMask.NegativeLimitMask;

            // Must run before the base configuration so the offset is in microsteps for the motor
            // parameters just set; throws if the calibration is out of range.
            ApplyWideFOVOffsets();
            base.ConfigureMotorParameters();
        }

        /// <summary>
        /// Moves the filter truck to idle, also called "home" position. The filter truck moves towards the HAII 
        /// and its wheels ride up over the UV filter, which comes to reside between the LCTF module and the objectives.
        /// </summary>
        /// <remarks>The distance traveled depends upon the parked position of the filter truck and whether the
        /// instrument has W filters installed (TL) or not (no TL).</remarks>
        protected override void MoveToHomeImpl()
        {
            AxisController.ResetEventStatus(PMDEventMask.All);
            MoveAbsolute(0, DefaultMotionProfile);
        }

        protected override void PerformHomeImpl()
        {
            // If already on the home signal, back off 10 mm first so the limit search has travel
            // to find the switch edge again.
            if (AtHome)
            {
                var step = MMToMicrosteps(10);
                MoveRelative(step, DefaultMotionProfile);
            }

            MoveIntoLimit(m_homeSignalMask, -TotalTravelRangeCounts, HomingProfile, PMDBreakpointAction.SmoothStop);   
            // The negative limit defines zero; all table positions are measured from here.
            AxisController.ActualPosition = 0;
        }

        internal void MakePositionTable()
        {
            m_positionTable = new Dictionary<TunableFilterPosition, int>();

            // Table values are microsteps from the homed zero; wide field alone carries the
            // calibrated offset.
            m_positionTable[TunableFilterPosition.Lctf] = (MMToMicrosteps(NominalLctfMm));
            m_positionTable[TunableFilterPosition.Clear] = (MMToMicrosteps(NominalClearMm));
            m_positionTable[TunableFilterPosition.WideFov] = ( MMToMicrosteps(NominalWfovMm) + _WFOVOffsetUsteps);
        }

        internal void SuspendMotorControl()
        {
            ReleaseMotor();
            // allow user to move the filter truck if necessary
            Log.TraceDebug("Filter Truck motor suspended");
        }

        internal void ResetAndHomeMotorControl()
        {
            EnableMotor();
            Reset();
            Home();
            Log.TraceDebug("Homed filter truck");
        }
        #endregion
    #region Serialization
        public override void Serialize(Serializer ser)
        {
            // Version 1 is written before the base data; Deserialize reads it in the same order
            // and rejects any other value after reading the base.
            ser.Serialize(1, "__version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int baseClassVersion = ser.Deserialize<int>("__version");

            base.Deserialize(ser);

            if (baseClassVersion != 1)
                throw SerializerUtilities.MakeBadVersionException(this, baseClassVersion, "__version");
        }
        #endregion
    }
}
