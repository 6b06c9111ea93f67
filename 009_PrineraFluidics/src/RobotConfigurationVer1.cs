/*
 * First set of robot motion settings, in which every axis uses a trapezoidal profile. Each getter
 * builds a fresh AxisConfiguration on every read, so changing one returned object does not affect
 * later reads. Acceleration values are read from ConfigVariables at each access.
 */
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public class RobotConfigurationVer1 : IRobotConfiguration
    {
        public IAxisConfiguration XAxisConfiguration
        {
            get
            {
                // X matches Y in speeds, currents and jerk, but has a longer timeout, 30 against
                // 20.
                return new AxisConfiguration()
                {
                    MotionProfile = RobotEnums.ProfileMode.Trapezoidal,
                    StartingSpeed = 50,
                    MaxSpeed = 1000,
                    AccelDecel = ConfigVariables.RobotXYAxisAccelDecel,
                    Current = 60,
                    HoldCurrent = 10,
                    Jerk = 50000,
                    TimeOut = 30,
                };
            }
        }

        public IAxisConfiguration YAxisConfiguration
        {
            get
            {
                return new AxisConfiguration()
                {
                    MotionProfile = RobotEnums.ProfileMode.Trapezoidal,
                    StartingSpeed = 50,
                    MaxSpeed = 1000,
                    AccelDecel = ConfigVariables.RobotXYAxisAccelDecel,
                    Jerk = 50000,
                    Current = 60,
                    HoldCurrent = 10,
                    TimeOut = 20,
                };
            }
        }

        public IAxisConfiguration ZAxisConfiguration
        {
            get
            {
                // Z starts at 500 and tops out at 2000, both above X and Y, and it takes its own
                // ConfigVariables acceleration value.
                return new AxisConfiguration()
                {
                    MotionProfile = RobotEnums.ProfileMode.Trapezoidal,
                    StartingSpeed = 500,
                    MaxSpeed = 2000,
                    AccelDecel = ConfigVariables.RobotZAxisAccelDecel,
                    Current = 60,
                    HoldCurrent = 10,
                    Jerk = 50000,
                    TimeOut = 30,
                };
            }
        }
    }
}
