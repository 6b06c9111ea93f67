using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Robot operation designed for the REPORTERS OFF button accessible from the UI when fluidics is not loaded with a fluidics chemistry.
    /// REPORTERS OFF button will draw the stripping buffer to drain reporters, provide an appropriate heat cycle and minimal wash cycle.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "RobotReportOffTime")]
    public partial class RobotReportersOffTime : AbstractFluidicsTask
    {
        /// <summary>
        /// Estimate only: reporters off time from the robot cycle, in seconds. The run step does
        /// nothing.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            return EstimatedTimeCalculator.AcdRnaReportersOffRobotTimeMsec() / 1000.0;
        }

        protected override void ProcessImpl()
        {
            //nothing to implement
        }
    }
}
