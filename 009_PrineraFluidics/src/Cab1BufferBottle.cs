using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public class Cab1BufferBottle : ReagentBottle
    {
        public Cab1BufferBottle()
            : base (FluidicsControlV1Config.BottleScale_CAB1Bottle, BottleUtils.Cab1BottleCapacityMl,
                BottleUtils.Cab1BottleWeightGrams, "CAB1")
        {
            // With this density, 2000 mL adds 2080 g to the bottle's 250 g tare, 2330 g in total.
            DensityInGramsPerCm3 = 1.04;    //  Dulbecco's Phosphate buffered Saline, 10x liquid concentrate, dilute to 1x
        }
    }
}
