/*
 * Carries one robot axis's motion settings as plain read-write properties with no defaults or
 * checks, so each value stays zero or as last assigned.
 */
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public class AxisConfiguration : IAxisConfiguration
    {
        #region Implementation of IAxisConfiguration

        public RobotEnums.ProfileMode MotionProfile { get; set; }

        public uint StartingSpeed { get; set; }

        public uint MaxSpeed { get; set; }

        public uint AccelDecel { get; set; }

        public uint Current { get; set; }

        public uint HoldCurrent { get; set; }

        public uint Jerk { get; set; }

        public uint TimeOut { get; set; }

        #endregion
    }
}
