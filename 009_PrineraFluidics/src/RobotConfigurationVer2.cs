/*
 * Second set of robot motion settings: X and Y switch to S-curve motion with much lower speeds and
 * jerk than version one, while Z stays trapezoidal. Each getter returns a new AxisConfiguration on
 * every read. Acceleration comes from ConfigVariables entries specific to this version.
 */
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public class RobotConfigurationVer2 : IRobotConfiguration
    {
        public IAxisConfiguration XAxisConfiguration
        {
            get
            {
                // X and Y differ only in acceleration source and timeout, 60 for X and 40 for Y.
                return new AxisConfiguration()
                {
                    MotionProfile = RobotEnums.ProfileMode.SCurve,
                    StartingSpeed = 25,
                    MaxSpeed = 50,
                    AccelDecel = ConfigVariables.RobotV2XAccelDecel,
                    Current = 60,
                    HoldCurrent = 10,
                    Jerk = 250,
                    TimeOut = 60
                };
            }
        }

        public IAxisConfiguration YAxisConfiguration
        {
            get
            {
                return new AxisConfiguration()
                {
                    MotionProfile = RobotEnums.ProfileMode.SCurve,
                    StartingSpeed = 25,
                    MaxSpeed = 50,
                    AccelDecel = ConfigVariables.RobotV2YAccelDecel,
                    Current = 60,
                    HoldCurrent = 10,
                    Jerk = 250,
                    TimeOut = 40
                };
            }
        }

        public IAxisConfiguration ZAxisConfiguration
        {
            get
            {
                // Z keeps version one's speeds and currents but lowers jerk from 50000 to 1000.
                return new AxisConfiguration()
                {
                    MotionProfile = RobotEnums.ProfileMode.Trapezoidal,
                    StartingSpeed = 500,
                    MaxSpeed = 2000,
                    AccelDecel = ConfigVariables.RobotV2ZAccelDecel,
                    Current = 60,
                    HoldCurrent = 10,
                    Jerk = 1000,
                    TimeOut = 30,
                };
            }
        }
    }
}
