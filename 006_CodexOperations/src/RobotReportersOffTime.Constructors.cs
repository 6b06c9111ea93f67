using Prinera.Fluidics;

namespace CodexOperations
{
    public partial class RobotReportersOffTime
    {
        /// <summary>A step that moves no fluid and only adds the robot's time for the cycle to the run time.</summary>
        public RobotReportersOffTime(IInstrument instrument)
            : base(instrument, "RobotReportersOffTime", "Robot time for taking reporters off")
        {
        }

        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private RobotReportersOffTime() { }
    }
}
