/*
 * Read-only motion settings for one robot axis: a profile mode plus unsigned speed, acceleration,
 * current, jerk and timeout values.
 */
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public interface IAxisConfiguration
    {
        RobotEnums.ProfileMode MotionProfile { get; }
        uint StartingSpeed { get; }
        uint MaxSpeed { get; }
        uint AccelDecel { get; }
        uint Current { get; }
        uint HoldCurrent { get; }
        uint Jerk { get; }
        uint TimeOut { get; }
    }
}
