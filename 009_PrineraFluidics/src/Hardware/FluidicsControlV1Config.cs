namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// Bottle IDs. They are also the keys of the bottles' scale channels and of their tares in the
    /// instrument file, so the water and waste keys equal the names their bottle classes use.
    /// </summary>
    public static class FluidicsControlV1Config
    {
        public const string BottleScale_WaterBottle = "Water Bottle";
        public const string BottleScale_DMSOBottle = "DMSO Bottle";
        public const string BottleScale_BufferBottle = "Buffer Bottle";
        public const string BottleScale_WasteBottle = "Vacuum Waste Bottle";
        public const string BottleScale_CAB1Bottle = "CAB1 Bottle";
        public const string BottleScale_CAB2Bottle = "CAB2 Bottle";
    }
}
