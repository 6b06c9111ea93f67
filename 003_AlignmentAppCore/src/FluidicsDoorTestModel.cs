/*
 * Passes instrument shutdown and peripheral initialization straight through to the fluidics
 * instrument.
 */
using Prinera.Fluidics;
namespace AlignmentApp.Core
{
    public class FluidicsDoorTestModel : BaseFluidicsModel
    {
        public FluidicsDoorTestModel(IConfigurableInstrument instrument) : base(instrument) { }

        public void ShutdownInstrument()
        {
            FluidicsInstrument.Shutdown();
        }

        public void InitializePeripherals()
        {
            FluidicsInstrument.InitializePeripherals();
        }
    }
}
