
/*
 * Waste bottle of type VacuumWaste whose capacity, empty weight and maximum waste volume all come
 * from BottleUtils, so every instance is built from the same values.
 */
namespace Prinera.Fluidics
{
    public class VacuumWasteBottle : Bottle
    {

        public VacuumWasteBottle()
            : base("Vacuum Waste Bottle", BottleUtils.WasteBottleCapacityMl, BottleUtils.WasteBottleWeightGrams, BottleType.VacuumWaste, "VACUUM_WASTE_BOTTLE_ID") {
            MaxWasteVolumeMl = BottleUtils.WasteBottleMaxVolumeMl;
        }

        private double _internalMaxWasteVolumeMl;

        public double MaxWasteVolumeMl { get { return _internalMaxWasteVolumeMl; } internal set { _internalMaxWasteVolumeMl = value; } }
    }
}
