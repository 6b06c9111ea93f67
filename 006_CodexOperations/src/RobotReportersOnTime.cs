using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Robot operation designed for the REPORTERS ON button accessible from the UI when fluidics is not loaded with a fluidics chemistry.
    /// REPORTERS ON button will draw the correct freshly diluted reporters, incubate with an appropriate heat cycle and perform a rigorous wash.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "RobotReportOnTime")]
    public partial class RobotReportersOnTime : AbstractFluidicsTask
    {
        /// <summary>
        /// Estimate only: reporters on time from the robot cycle, in seconds. The run step does
        /// nothing.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            return EstimatedTimeCalculator.AcdRnaReportersOnRobotTimeMsec() / 1000.0;
        }

        protected override void ProcessImpl()
        {
            //nothing to implement
        }
    }
}
