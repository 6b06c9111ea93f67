/*
 * Base for buffer bottles on the scale's buffer position, labelled AC1, with density fixed at 1.02
 * g/cm3.
 */
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public abstract class BufferBottle : ReagentBottle
    {
        public BufferBottle(double capacityMl, double emptyWeightGrams)
            : base(FluidicsControlV1Config.BottleScale_BufferBottle, capacityMl, emptyWeightGrams, "AC1")
        {
            DensityInGramsPerCm3 = 1.02;
        }
    }
}
