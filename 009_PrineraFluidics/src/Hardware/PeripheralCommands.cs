/*
 * Names the peripheral board's digital, analog and pump channels and their levels, and holds that
 * board's text commands. Each command ends in a carriage return, and the two that carry operands
 * are composite format strings.
 */
namespace Prinera.Fluidics.Hardware
{
    public enum DigitalInputChannel
    {
        Door = 1,
    }

    public enum DigitalOutputChannel
    {
        SampleValve = 0,
        VacuumPump = 1,
        Door = 2,
        WasteValve = 4,
    }

    public enum AnalogInputChannel
    {
        ReturnLinePressureSensor = 0,
        RearLeftBottle = 1,
        FrontLeftBottle = 2,
        FrontRightBottle = 3,
        RearRightBottle = 4,
        PumpPressureSensor = 5,
        TwentyFourVoltSupply = 6,
        FiveVoltSupply = 7,
    }

    public enum PumpChannel
    {
        Cannula = 0,
        DmsoBottle = 1,
        AC1BufferBottle = 2,
        WaterBottle = 3,
        SampleChamber1 = 4,
        ACDBufferBottle = 5,
        CAB1Bottle = 6,
        CAB2Bottle = 7,
        SampleChamber2 = 8
    }

    public enum LostStepsAxisType
    {
        XY,
        Z
    }

    public enum DigitalInputState
    {
        Low = 0,
        High = 1
    }

    public enum OutputLevel
    {
        Low = 0,
        High = 1
    }

    /// <summary>
    /// No explicit values are given, so the ordinals run from 0 for Average1Ms to 5 for
    /// Average32Ms, and each step doubles the time.
    /// </summary>
    public enum Averaging
    {
        Average1Ms, Average2Ms, Average4Ms, Average8Ms, Average16Ms, Average32Ms
    }

    public class PeripheralCommands
    {
        public const string EOL = "\r";
        public const string AnalogIn = "A?" + EOL;
        public const string DigitalIn = "D?" + EOL;
        public const string LeakSensorIn = "L?" + EOL;
        /// <summary>
        /// Takes two operands separated by a space. For example, formatting it with 4 and 1 gives
        /// "O4 1\r".
        /// </summary>
        public const string DigitalOut = "O{0} {1}" + EOL;
        public const string FirmwareRevision = "V?" + EOL;
        public const string Averaging = "M{0}" + EOL;
    }
}
