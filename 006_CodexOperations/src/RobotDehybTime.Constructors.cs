using Prinera.Fluidics;

namespace CodexOperations
{
    public partial class RobotDehybTime
    {
        /// <summary>A step that moves no fluid and only adds the robot's time for the cycle to the run time.</summary>
        public RobotDehybTime(IInstrument instrument)
            : base(instrument, "RobotDehybTime", "Robot time for dehybridization")
        {
        }

        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private RobotDehybTime() { }

        private const string LayoutVersionNotSupportedMsg = "Layout version ";
        private const string LayoutVersionNotSupportedMsg2 = " is not supported";
    }
}
