
/*
 * Bottle of type Reagents that also carries a density in grams per cubic centimeter, which can
 * only be set from within its assembly.
 */
namespace Prinera.Fluidics
{
    public class ReagentBottle : Bottle
    {
        public ReagentBottle(string name, double capacityMl, double emptyWeightGrams, string displayName)
            : base(name, capacityMl, emptyWeightGrams, BottleType.Reagents, displayName) { }

        private double _internalDensityInGramsPerCm3;

        public double DensityInGramsPerCm3 { get { return _internalDensityInGramsPerCm3; } internal set { _internalDensityInGramsPerCm3 = value; } }
    }
}
