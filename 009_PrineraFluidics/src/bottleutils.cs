/*
 * Holds fixed nominal capacity in millilitres and empty weight in grams for each bottle model;
 * bottle constructors read these, and the layouts store the empty weights as tare grams.
 */
using Prinera.Fluidics.Hardware;
using FenteRia;

namespace Prinera.Fluidics
{
    public class BottleUtils
    {
        public static double WaterBottleV1CapacityMl => 500.0;
        public static double WaterBottleV1WeightGrams => 69.0;

        public static double DmsoBottleCapacityMl => 1250.0;
        public static double DmsoBottleWeightGrams => 582.0;

        public static double AC1BottleV1CapacityMl => 2000.0;
        public static double AC1BottleV1WeightGrams => 284.0;

        public static double WasteBottleCapacityMl => 2000.0;
        /// <summary>
        /// The waste limit of 1700 ml sits 300 ml below its 2000 ml capacity.
        /// </summary>
        public static double WasteBottleMaxVolumeMl => 1700.0;
        public static double WasteBottleWeightGrams => 429.0;

        public static double WaterBottleV2CapacityMl => 500.0;
        public static double WaterBottleV2WeightGrams => 60.0;

        /// <summary>
        /// The V2 AC1 bottle holds half the V1 volume, 1000 ml against 2000 ml, and weighs 110 g
        /// empty.
        /// </summary>
        public static double AC1BottleV2CapacityMl => 1000.0;
        public static double AC1BottleV2WeightGrams => 110.0;

        public static double Cab1BottleCapacityMl => 2000.0;
        public static double Cab1BottleWeightGrams => 250.0;

        public static double Cab2BottleCapacityMl => 500.0;
        public static double Cab2BottleWeightGrams => 55.0;

        public static double ACDBottleCapacityMl => 250.0;
        public static double ACDBottleWeightGrams => 44.0;
    }
}
