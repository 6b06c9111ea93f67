using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    /// <summary>
    ///     DmsoBottle contains a DMSO-dimethyl sulfoxide ampule (see https://en.wikipedia.org/wiki/Ampoule)
    ///     that included two ports, unlike the V1 water bottle. They stipulated design changes as follows:
    ///     (1) Add a new port to the V1 bottle. One port is based on the legacy V1 water bottle (port A), and one
    ///     based on a the V2 water bottle (port B). (2) Do not relocate port A. (3) Do not expand the thread +
    ///     height. A minor internal tweak was done to match blow molding constraints.
    /// </summary>
    public class DmsoBottle : ReagentBottle
    {
        /// <summary>
        /// ID and tare come from the DMSO scale name and BottleUtils, 1250 mL and 582 g.
        /// </summary>
        public DmsoBottle()
            : base(FluidicsControlV1Config.BottleScale_DMSOBottle, BottleUtils.DmsoBottleCapacityMl,
                BottleUtils.DmsoBottleWeightGrams, "DMSO")
        {
            // A full 1250 mL bottle holds about 1375 g of liquid at this density, in addition to
            // the 582 g tare.
            DensityInGramsPerCm3 = 1.100; //At room temperature
        }
    }
}
