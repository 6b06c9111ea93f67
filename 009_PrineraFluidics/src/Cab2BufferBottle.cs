/*
 * CAB2 bottle taking its 500 ml capacity and 55 g empty weight from BottleUtils, at 1.11 g/cm3.
 */
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public class Cab2BufferBottle : ReagentBottle
    {
        public Cab2BufferBottle()

            : base (FluidicsControlV1Config.BottleScale_CAB2Bottle, BottleUtils.Cab2BottleCapacityMl,
                BottleUtils.Cab2BottleWeightGrams, "CAB2" )
        {
            DensityInGramsPerCm3 = 1.11;
        }
    }
}
