/*
 * Holds the pump speeds and waits that tasks use for their pump moves, plus the microliter symbol
 * for task texts. Two speeds are read from ConfigVariables on each get, the other properties
 * return constants, and the remaining values are public static fields that can be reassigned;
 * BufferWasher copies its values when created.
 */
using Prinera.Fluidics;

namespace CodexOperations
{
 public class CavroPumpUtils
 {
    public static string MicroliterString { get { return "µl"; } }

    public static int BufferBottleDrawSpeed { get { return  ConfigVariables.BufferBottleDrawSpeed; } }
    public static int DMSOBottleDrawSpeed   { get { return 17; } }
    public static int WaterBottleDrawSpeed  { get { return 16; } }
    public static int ReservoirDrawSpeed    { get { return 17; } }
    public static int WellPlateDrawSpeed    { get { return 31; } }
    public static int SampleDrawSpeed       { get { return 31; } }
    public static int CABDrawSpeed          { get { return 17; } }
    public static int ACDDrawSpeed          { get { return 17; } }
    public static int MixingDrawSpeed       { get { return ConfigVariables.MixingDrawSpeed; } }

    /// <summary>
    /// Unlike the properties above, these fields can be reassigned at run time; the waits are in
    /// milliseconds, as BufferWasher sleeps for its copy of BufferBottleDrawWait and adds it to a
    /// millisecond estimate.
    /// </summary>
    public static int BufferBottleDrawWait  = 3000;
    public static int DMSOBottleDrawWait    = 5000;
    public static int WaterBottleDrawWait   = 3000;
    public static int ReservoirDrawWait     = 3000;
    public static int WellPlateDrawWait     = 0;
    public static int CAB1DrawWait          = 3000;
    public static int CAB2DrawWait          = 5000;
    public static int ACDDrawWait           = 3000;

    public static int MixingDrawWait        { get { return 5 * 1000 ; } }
    public static int MixingDispenseSpeed   { get { return 12; } }
    public static int MixingDispenseWait    { get { return 1 * 1000; } }

    public static int SampleDispenseSpeed   = 31;
    public static int ReservoirDispenseSpeed= 17;
    public static int WastePortDispenseSpeed= 15;

 }
}
