namespace Lego.Hardware.Communication
{
    // The base opcodes sent through the Lego controller (the site and Z lookup tables).
    public partial class DspOpCode
    {
        public DspOpCode(DspOpCodes dspOpCode) : base(dspOpCode)
        {
        }
    }
}
