namespace Scanner.Hardware.Communication
{
    /// <summary>
    /// An opcode the DSP itself carries out (DspOpCode); Command builds its header and operation
    /// words the DSP way.
    /// </summary>
    public interface IAmADspOpCode : IAmAnOpCode
    {
    }
}
