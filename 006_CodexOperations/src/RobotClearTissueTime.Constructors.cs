using Prinera.Fluidics;

namespace CodexOperations
{
    public partial class RobotClearTissueTime
    {
        /// <summary>A step that moves no fluid and only adds the robot's time for the cycle to the run time.</summary>
        public RobotClearTissueTime(IInstrument instrument)
            : base(instrument, "RobotClearTissueTime", "Robot time for a one pot tissue clear")
        {
        }

        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private RobotClearTissueTime() { }
    }
}
