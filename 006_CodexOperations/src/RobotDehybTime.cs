using Mango.Serialization;
using System;

namespace CodexOperations
{
    /// <summary>
    /// Robot operation designed for the DEHYBRIDIZE button accessible from the UI when fluidics is not loaded with a fluidics chemistry.
    /// DEHYBRIDIZE button will draw the hyb solution, pulse of sample dehyb buffer and facilitate wash cycles.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "RobotDehybTime")]
    public partial class RobotDehybTime : AbstractFluidicsTask
    {
        protected override double CalculateEstimatedTimeSec()
        {
            double duration = 0;

            // The robot cycle time depends on the fluidics layout, so each supported layout
            // version picks its own timing.
            if (FluidicsInstrument.LayoutVersion == 1)
            {
                duration = EstimatedTimeCalculator.CodexDehybRobotTimeMsec();
            }
            else if (FluidicsInstrument.LayoutVersion == 2)
            {
                duration = EstimatedTimeCalculator.ProteinDehybRobotTimeMsec();
            }
            else
            {
                // Unknown layout versions throw instead of returning a zero estimate that would
                // hide the step's duration.
                throw new ArgumentException(LayoutVersionNotSupportedMsg + FluidicsInstrument.LayoutVersion + LayoutVersionNotSupportedMsg2);
            }

            return duration / 1000.0;
        }

        protected override void ProcessImpl()
        {
            //nothing to implement
        }
    }
}
