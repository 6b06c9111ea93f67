using Lego.Data;
using Scanner.Hardware;

namespace Lego.Hardware
{
    /// <summary>
    /// Interface to limit access to configurable Filter Truck methods
    /// </summary>
    public interface IConfigurableFilterTruckControl : ILegoTunableFilterTruckControl
    {
        /// <summary>
        /// is Filter Truck in known position or not. 
        /// </summary>
        bool IsInKnownPosition
        {
            // When false, the stored positions cannot be relied on until ForceReHome or
            // ResetAndHomeMotorControl runs.
            get;
        }

        /// <summary>
        /// is Filter Truck Motor enabled or not.
        /// </summary>
        bool MotorEnabled
        {
            get;
        }

        /// <summary>
        /// Gets the present posiion of the Filter Truck.
        /// </summary>
        int GetPosition
        {
            // In microsteps, the same unit as the engaged, disengaged and WFOV values.
            get;
        }

        /// <summary>
        /// Microsteps for engaged position
        /// </summary>
        int EngagedMicrosteps
        {
            get;
        }

        /// <summary>
        /// Microsteps for disengaged position
        /// </summary>
        int DisengagedMicrosteps
        {
            get;
        }

        /// <summary>
        /// Microsteps for WFOV position
        /// </summary>
        int WFOVMicrosteps
        {
            get;
        } 

        /// <summary>
        /// Gets the total allowed travel range microsteps per one full clockwise and counterclockwise rotation.
        /// </summary>
        int TotalTravelRangeCounts
        {
            // Use this as the bound for MoveIntoLimit and relative moves.
            get;
        }  

        /// <summary>
        /// the normal operating current for the stepper motor.
        /// </summary>    
        double DefaultDriveCurrent
        {
            get;
        }

        /// <summary>
        /// the current to apply to the stepper motor when the filter table is not moving.
        /// </summary>
        double DefaultHoldCurrent
        {
            get;
        }

        /// <summary>
        /// To convert the count value ( microsteps) back to mm unit.
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        double MicrostepsToMM(int count);

        /// <summary>
        /// To configure Filter Truck
        /// </summary>
        void Configure();
        
        /// <summary>
        /// Forces the Filter Truck to re-establish its knowledge of where the truck is by moving the filter truck to the home position.
        /// </summary>
        void ForceReHome();

        /// <summary>
        /// Set the drive and hold voltage for stepper motor.
        /// </summary>
        void SetVoltages(double runVoltage, double holdVoltage);

        /// <summary>
        /// Relative move of the truck to reach the sensing location. Direction can be specified.
        /// negative value move towards soft limit, positive value move towards hard limit.
        /// </summary>
        void MoveToRelativePosition(int relativePosition);
        
        /// <summary>
        /// To enable/disable filter truck soft limit sensor
        /// </summary>
        void SetFilterTruckOptoEnable(bool value);

        /// <summary>
        /// Move the truck toward the hard stop over the specified distance,
        /// then back off from the stop in the opposite direction.
        /// </summary>
        void MoveIntoLimit(int distance);

        /// <summary>
        /// Move to absolute position
        /// </summary>
        void MoveToAbsolutePosition(int absPosition);

        /// <summary>
        /// To configure the number of microsteps in  each full quarter rotation of filter truck
        /// </summary>
        void SetMicroStepping(int ustepsPerStep, bool enabled);
        
        /// <summary>
        /// To configure Filters Axes
        /// </summary>
        void ConfigureAxes(FilterTruckMechanism truckMechanism);

        /// <summary>
        /// To Suspend Filter Truck movement
        /// </summary>
        void SuspendMotorControl();
        /// <summary>
        /// To Resume Filter Truck movement
        /// </summary>
        void ResetAndHomeMotorControl();
    }
                
}
