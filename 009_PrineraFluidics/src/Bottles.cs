namespace Prinera.Fluidics
{
    /// <summary>
    /// First-generation buffer bottle (layout 1): 2000 mL, 284 g empty.
    /// </summary>
    public class AC1BottleV1 : BufferBottle
    {
        public AC1BottleV1() : base(BottleUtils.AC1BottleV1CapacityMl, BottleUtils.AC1BottleV1WeightGrams) { }
    }

    /// <summary>
    /// Second-generation buffer bottle (layout 2): 1000 mL, 110 g empty.
    /// </summary>
    public class AC1BottleV2 : BufferBottle
    {
        public AC1BottleV2() : base(BottleUtils.AC1BottleV2CapacityMl, BottleUtils.AC1BottleV2WeightGrams) { }
    }

    /// <summary>
    /// First-generation water bottle (layout 1): 500 mL, 69 g empty.
    /// </summary>
    public class WaterBottleV1 : WaterBottle
    {
        public WaterBottleV1() : base(BottleUtils.WaterBottleV1CapacityMl, BottleUtils.WaterBottleV1WeightGrams) { }
    }

    /// <summary>
    /// Second-generation water bottle (layout 2): 500 mL, 60 g empty.
    /// </summary>
    public class WaterBottleV2 : WaterBottle
    {
        public WaterBottleV2() : base(BottleUtils.WaterBottleV2CapacityMl, BottleUtils.WaterBottleV2WeightGrams) { }
    }

    /// <summary>
    /// ACD buffer bottle (layout 2 only, pumped but not weighed): 250 mL, 44 g empty.
    /// </summary>
    public class ACDBufferBottle : ReagentBottle
    {
        public ACDBufferBottle()
            : base("ACD Bottle", BottleUtils.ACDBottleCapacityMl, BottleUtils.ACDBottleWeightGrams, "ACD") { }
    }
}
