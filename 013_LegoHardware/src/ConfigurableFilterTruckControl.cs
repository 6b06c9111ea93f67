using FenteRia;
using Lego.Data;
using Lego.Hardware.Communication;
using Mango.Serialization;
using Scanner.Hardware;
using Dralaren.Acquisition;

namespace Lego.Hardware
{
    /// <summary>
    /// This is a thin facade over the filter truck mechanism. Nearly every member forwards to
    /// m_filterTruckMechanism, so they need ConfigureAxes to have run first.
    /// </summary>
    public class ConfigurableFilterTruckControl : LegoFilterTruck,
        IConfigurableFilterTruckControl
    {
        /// <summary>
        /// Gets the current position of filter truck axis
        /// </summary>
        public int GetPosition
        {
            get { return m_filterTruckMechanism.GetPosition; }
        }

        /// <summary>
        /// Gets the event status of the filter truck axis
        /// </summary>
        public string GetEventStatus
        {
            get { return m_filterTruckMechanism.GetEventStatus; }
        }
        /// <summary>
        /// Gets the status of filter truck axis motor enabled
        /// </summary>
        public bool MotorEnabled
        {
            get
            {
                // Unlike the other members this one has a null check, but it still throws when
                // there is no mechanism, because Value is read on an empty bool?.
                return (m_filterTruckMechanism?.MotorEnabled).Value;
            }
        }

        /// <summary>
        /// Gets the flag indicating whether filter truck in know position
        /// </summary>
        public bool IsInKnownPosition
        {
            get
            {
                // With no mechanism attached this reports false and does not throw, so callers can
                // ask it before the axis is configured.
                return m_filterTruckMechanism?.InKnownPosition ?? false;

            }
        }

        /// <summary>
        /// Gets the engage microsteps based in the engage mm value set
        /// </summary>
        public int EngagedMicrosteps
        {
            get { return m_filterTruckMechanism.EngagedMicrosteps; }
        }

        /// <summary>
        /// Gets the disengage microsteps based in the disengage mm value set
        /// </summary>
        public int DisengagedMicrosteps
        {
            get { return m_filterTruckMechanism.DisengagedMicrosteps; }
        }

        /// <summary>
        /// Gets the wide field of view microsteps based in the wide field of view mm value set
        /// </summary>
        public int WFOVMicrosteps
        {
            get { return m_filterTruckMechanism.WFOVMicrosteps; }
        }

        /// <summary>
        /// Gets the total travel of the filter truck axis in microsteps
        /// </summary>
        public int TotalTravelRangeCounts
        {
            get { return m_filterTruckMechanism.TravelRangeCounts; }
        }

        /// <summary>
        /// Gets the default drive current value of the filter truck axis
        /// </summary>
        public double DefaultDriveCurrent
        {
            get { return m_filterTruckMechanism.DefaultDriveCurrent; }
        }

        /// <summary>
        /// Gets the default holding current value of the filter truck axis
        /// </summary>
        public double DefaultHoldCurrent
        {
            get { return m_filterTruckMechanism.DefaultHoldCurrent; }
        }


        /// <summary>
        /// Filtertruck Mechanism ReHome
        /// </summary>
        public void ForceReHome()
        {
            //Clean Resource 
            m_filterTruckMechanism.Reset();
            //Set current position as unknown
            m_currentPosition = TunableFilterPosition.Unknown;
            //peform Dome
            m_filterTruckMechanism.Home();
            // The position table is rebuilt only after Home, because the microstep targets depend
            // on the freshly homed origin.
            m_filterTruckMechanism.MakePositionTable();
            // This logs success even though nothing above is checked. Any failure reaches the
            // caller as an exception before this line.
            Log.TraceDebug("Filter truck ReHome succeed.");
            //Move to WFOV
            SetTunableFilterPosition(TunableFilterPosition.WFOVPosition);
        }

        /// <summary>
        /// Configures filter truck mechanism
        /// </summary>
        public void Configure()
        {
            m_filterTruckMechanism.Configure();
        }

        /// <summary>
        /// Conert Microsteps To Mm
        /// </summary>
        /// <param name="microSteps"></param>
        /// <returns></returns>
        public double MicrostepsToMM(int microSteps)
        {
            return m_filterTruckMechanism.MicrostepsToMM(microSteps);
        }

        /// <summary>
        /// Sets the status of the filter truck axis opto enable (true is enabled)
        /// </summary>
        /// <param name="value"></param>
        public void SetFilterTruckOptoEnable(bool value)
        {
            m_filterTruckMechanism.SetFilterTruckOptoEnable(value);
        }

        /// <summary>
        /// Move filter truck axis to the absolute position
        /// </summary>
        /// <param name="absolutePosition">Target absolute position</param>
        public void MoveToAbsolutePosition(int absolutePosition)
        {
            // This is an absolute move with the default profile. m_currentPosition is not updated,
            // so the named position may no longer match the axis.
            m_filterTruckMechanism.SelectPosition(absolutePosition);
        }

        /// <summary>
        /// Move filter truck axis to the relative position
        /// </summary>
        /// <param name="relativePosition">Target relative position</param>
        public void MoveToRelativePosition(int relativePosition)
        {
            // A positive count moves toward home, as the mechanism's trace message says.
            m_filterTruckMechanism.MoveTruckRelativeSteps(relativePosition);
        }

        /// <summary>
        /// Move the filter truck axis into position limit
        /// </summary>
        /// <param name="distance">Distance to move</param>
        public void MoveIntoLimit(int distance)
        {
            m_filterTruckMechanism.MoveIntoLimit(distance);
        }

        /// <summary>
        /// Set drive and hold voltage
        /// </summary>
        /// <param name="runVoltage">Drive voltage</param>
        /// <param name="holdVoltage">Hold voltage</param>
        public void SetVoltages(double runVoltage, double holdVoltage)
        {
            // The parameters are named as voltages but are stored as drive and holding currents in
            // amps.
            m_filterTruckMechanism.SetDriveAndHoldCurrents(runVoltage, holdVoltage);
        }

        /// <summary>
        /// Set micro stepping mode value and enable or disable the micro stepping mode
        /// </summary>
        /// <param name="uStepsPerStep">uSteps per step</param>
        /// <param name="enabled">Enable state</param>
        public void SetMicroStepping(int uStepsPerStep, bool enabled)
        {
            m_filterTruckMechanism.SetMicroStepping(uStepsPerStep, enabled);
        }

        #region Explicit Interface Implementation

        //explicit interface implemenation, to hide methods from users. It is expected
        //that these methods only be called within scanner, and never used by the
        //various commands with the system.
        void IConfigurableFilterTruckControl.ConfigureAxes(FilterTruckMechanism truckMechanism)
        {
            base.ConfigureAxes(truckMechanism);
        }


        /// <summary>
        /// These explicit implementations keep the lifecycle calls reachable only through the
        /// interface, not through the public class surface.
        /// </summary>
        void IConfigurableFilterTruckControl.SuspendMotorControl()
        {
            base.SuspendMotorControl();
        }

        void IConfigurableFilterTruckControl.ResetAndHomeMotorControl()
        {
            base.ResetAndHomeMotorControl();
        }
        #endregion Explicit Interface Implementation
    }
}
