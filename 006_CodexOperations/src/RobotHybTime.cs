using Mango.Serialization;
using System;

namespace CodexOperations
{
    /// <summary>
    /// Robot operation designed for the HYBRIDIZE button accessible from the UI when fluidics is not loaded with a fluidics chemistry.
    /// HYBRIDIZE button will draw the correct amount of hyb into the sample chamber with an appropriate heat/incubate cycle.
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "RobotHybTime")]
    public partial class RobotHybTime : AbstractFluidicsTask
    {
        protected override double CalculateEstimatedTimeSec()
        {
            double duration = 0;

            // Layout 1 and layout 2 have different hyb cycles; only these two are supported.
            if (FluidicsInstrument.LayoutVersion == 1)
            {
                duration = EstimatedTimeCalculator.CodexHybRobotTimeMsec();
            }
            else if (FluidicsInstrument.LayoutVersion == 2)
            {
                duration = EstimatedTimeCalculator.ProteinHybRobotTimeMsec();
            }
            else
            {
                // Any other layout throws, so an estimate is never made for an unsupported layout.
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
