using System;

namespace Scanner.Data
{
    /// <summary>
    /// No FTDI device of the kind the DSP board uses is attached.
    /// </summary>
    public class FTDIDeviceNotFoundException : Exception
    {
        public FTDIDeviceNotFoundException(string message) : base(message)
        {
        }
    }
}
