using Prinera.Fluidics;

namespace CodexOperations
{
    public partial class RobotHybTime
    {
        /// <summary>A step that moves no fluid and only adds the robot's time for the cycle to the run time.</summary>
        public RobotHybTime(IInstrument instrument)
            : base(instrument, "RobotHybTime", "Robot time for hybridization")
        {
        }

        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private RobotHybTime() { }

        private const string LayoutVersionNotSupportedMsg = "Layout version ";
        private const string LayoutVersionNotSupportedMsg2 = " is not supported";
    }
}
