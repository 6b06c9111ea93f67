/*
 * Forwards fine X and Y jog requests to the base model's instrument and reads back its XY
 * position, converting the instrument's micron values to millimetres by dividing by 1000.
 */
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;

namespace AlignmentApp.Core
{
    public class XYMotorControlModel : BaseFluidicsModel
    {
        public XYMotorControlModel(IConfigurableInstrument instrument) : base(instrument) { }

        public void FineMoveY(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            FluidicsInstrument.FineMoveY(direction, stepSize);
        }

        public void FineMoveX(RobotEnums.FineMoveDirection direction, RobotEnums.FineMoveStepSize stepSize)
        {
            FluidicsInstrument.FineMoveX(direction, stepSize);
        }

        public double GetMotorXPositionInMillimeters()
        {
            // Each getter makes its own position query and keeps one axis, so reading X and then Y
            // calls the instrument twice; for example, 12500 microns returns 12.5.
            return FluidicsInstrument.GetMotorXYPositionInMicrons().X / 1000.0;
        }

        public double GetMotorYPositionInMillimeters()
        {
            return FluidicsInstrument.GetMotorXYPositionInMicrons().Y / 1000.0;
        }
    }
}
