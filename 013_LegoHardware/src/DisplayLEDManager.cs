/*
 * Drives a billboard LED array through a DSP controller that AttachConnection must set before any
 * other call. Per-index data and the gain register are written straight to the controller.
 * ClearBillboard writes the off value to every index and then calls Illuminate.
 */
using Lego.Hardware.Communication;
using Scanner.Hardware;
using Scanner.Hardware.Communication;
using System;

namespace Lego.Hardware
{
    public partial class DisplayLEDManager : IDisplayLEDManager
    {
        public enum BBLEDGain : ushort
        {
            High = 0x807f,
            Low = 0x8000
        }
        #region Statics & Constants

        private static UInt16 _LEDs_Off = 0x0000;

        #endregion Statics & Constants

        protected Communication.DspController m_dspController;

        public void WriteToBillboardLEDs(UInt16 led_index, UInt16 led_data)
        {
            m_dspController.WriteBillBoardLEDarray(led_index, led_data); // write to Billboard LEDs
        }

        public void Illuminate()
        {
            m_dspController.IlluminateBillBoardLEDs();
        }

        public void SetGain(BBLEDGain gain)
        {
            m_dspController.WriteBillBoardConfigReg((ushort)gain);
        }

        public void ClearBillboard()
        {
            // Only indices 0 to 31 are cleared; any index past 31 keeps its data.
            for (UInt16 index = 0; index < 32; index++)
                WriteToBillboardLEDs(index, _LEDs_Off);

            Illuminate();
        }

        public void AttachConnection(Scanner.Hardware.Communication.DspController dsp)
        {
            // Every method goes through m_dspController, so this must run first; the cast throws
            // InvalidCastException if the controller passed in is not the Lego
            // Communication.DspController subtype.
            m_dspController = (Communication.DspController)dsp;
        }
    }
}
