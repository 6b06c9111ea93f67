using Prinera.Fluidics;

namespace CodexOperations
{
    public partial class RobotDapiTime
    {
        /// <summary>A step that moves no fluid and only adds the robot's time for the cycle to the run time.</summary>
        public RobotDapiTime(IInstrument instrument)
            : base(instrument, "RobotDapiTime", "Robot time for the DAPI cycle")
        {
        }

        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private RobotDapiTime() { }
    }
}
