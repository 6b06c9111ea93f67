
/*
 * Abstract water reagent bottle with a fixed name and ID and a density of 1.0; subclasses give
 * capacity and weight.
 */
namespace Prinera.Fluidics
{
    public abstract class WaterBottle : ReagentBottle
    {
        public WaterBottle(double capacityMl, double emptyWeightGrams)
            : base("Water Bottle", capacityMl, emptyWeightGrams, "BOTTLE_WATER_ID") {
            DensityInGramsPerCm3 = 1.0;
        }
    }
}
