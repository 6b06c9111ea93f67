using System;

namespace Lego.Hardware
{
    // IDisplayLEDManager.SetState.
    public partial class DisplayLEDManager
    {
        /// <summary>
        /// Index of the billboard entry past the logo (entries 0-7), which shows the state.
        /// </summary>
        private const UInt16 c_stateLedIndex = 8;

        /// <summary>
        /// Shows a state on the billboard: the state's numeric value is the LED word of the state
        /// entry, latched with Illuminate.
        /// </summary>
        public void SetState(Enum CurrentState)
        {
            WriteToBillboardLEDs(c_stateLedIndex, Convert.ToUInt16(CurrentState));
            Illuminate();
        }
    }
}
