using System;

namespace Lego.Hardware
{
    /// <summary>
    /// Hardware interface for the LEGO on-Instrument display
    /// </summary>
    public interface IDisplayLEDManager
    {
        /// <summary>
        /// Sets the 'state' of the LEDs on LEGO
        /// </summary>
        /// <param name="CurrentState">an enum of supported IDisplayLEDManager platform states</param>
        void SetState(Enum CurrentState);
    }
}
