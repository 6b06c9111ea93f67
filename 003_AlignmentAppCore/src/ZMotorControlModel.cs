/*
 * Jogs the Z axis in fine steps through the base model's instrument and reports the Z position,
 * dividing the instrument's micron reading by 1000 to give millimetres.
 */
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;

namespace AlignmentApp.Core
{
    public class ZMotorControlModel : BaseFluidicsModel
    {
        public ZMotorControlModel(IConfigurableInstrument instrument) : base(instrument) { }

        public void FineMoveZ(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            FluidicsInstrument.FineMoveZ(direction, stepSize);
        }

        public double GetMotorZPositionInMillimeters()
        {
            return FluidicsInstrument.GetMotorZPositionInMicrons() / 1000.0; 
        }
    }
}
