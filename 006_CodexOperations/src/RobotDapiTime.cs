using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Robot operation designed for the DAPI button accessible from the UI when fluidics is not loaded with a fluidics chemistry.
    /// DAPI button will draw the drain the sample chamber, draw DAPI as well as the appropriate sample dapi wash buffer and incubate with an appropriate heat cycle.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "RobotDapiTime")]
    public partial class RobotDapiTime : AbstractFluidicsTask
    {
        /// <summary>
        /// Time for the DAPI robot cycle, converted from milliseconds to seconds. No fluid is moved
        /// by this task.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            return EstimatedTimeCalculator.AcdRnaDapiRobotTimeMsec() / 1000.0;
        }

        protected override void ProcessImpl()
        {
            //nothing to implement
        }
    }
}
