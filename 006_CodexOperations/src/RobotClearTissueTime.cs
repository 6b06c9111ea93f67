using Mango.Serialization;

namespace CodexOperations
{
    /// <summary>
    /// Robot operation designed for the CLEAR TISSUE buttons accessible from the UI when fluidics is not loaded with a fluidics chemistry.
    /// CLEAR TISSUE button will clear the HybSolution and provides a robot heat cycle to facilitate this.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "RobotClearTissueTime")]
    public partial class RobotClearTissueTime : AbstractFluidicsTask
    {
        /// <summary>
        /// Only the time estimate is given; the run itself is done by the robot cycle, so this task
        /// shows its duration.
        /// </summary>
        protected override double CalculateEstimatedTimeSec()
        {
            return EstimatedTimeCalculator.ClearTissueStandaloneRobotTimeMsec() / 1000.0;
        }

        protected override void ProcessImpl()
        {
            //nothing to implement
        }
    }
}
