/*
 * Adds a gain to LED drive settings by bitwise OR into the low bits, rejecting any gain above 0x3F
 * so it fits in six bits.
 */
using System;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware
{
    public static class ProgressDisplayUtils
    {
        public static DisplayLEDDriveSettings SetCurrentGain(this DisplayLEDDriveSettings settings, byte curGain)
        {
            if (curGain > 0x3f)
                throw new ArgumentOutOfRangeException("curGain", "The LEDManager only supports values between 0x00 and 0x3F.");

            return (DisplayLEDDriveSettings) ((int)settings | curGain);
        }
    }
}
