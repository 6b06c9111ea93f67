using Prinera.Fluidics;

namespace CodexOperations
{
    public partial class RobotReportersOnTime
    {
        /// <summary>A step that moves no fluid and only adds the robot's time for the cycle to the run time.</summary>
        public RobotReportersOnTime(IInstrument instrument)
            : base(instrument, "RobotReportersOnTime", "Robot time for putting reporters on")
        {
        }

        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private RobotReportersOnTime() { }
    }
}
