namespace Scanner.Hardware.Communication
{
    /// <summary>
    /// An opcode the DSP relays to a motion chip (PMDOpCode); Command addresses it by chip and axis.
    /// </summary>
    public interface IAmAPMDOpCode : IAmAnOpCode
    {
    }
}
