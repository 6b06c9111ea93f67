using FenteRia;
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    /// <summary>
	/// Some miscellaneous utilities.
	/// </summary>
	public static class InstrumentUtils
    {
        /// <summary>
        /// Time to wait for a sample dispense.
        /// </summary>
        public const int SAMPLE_DISPENSE_WAIT = 500;

        /// <summary>
        /// Time to wait for a waste dispense.
        /// </summary>
        public const int WASTE_DISPENSE_WAIT = 3000;

        /// <summary>
        /// The prefix for log messages for this device.
        /// </summary>
        public const string LOG_PREFIX = "PCF - ";

        /// <summary>
        /// Estimates the time, in milliseconds, of a pump operation.
        /// 
        /// This is used in logic to estimate the operation timeouts.
        /// </summary>
        /// <param name="ul">the number of ul to be dispensed.</param>
        /// <param name="speedCode">the speed code, used in logic to set the speed of a dispense operation.</param>
        /// <returns>the time the operation will take in milliseconds</returns>
        public static double PumpOperationTimeMsec(int ul, int speedCode)
        {
            double ulPerNSteps, timeMovePerNSteps, nMoveSteps;
            // ul is converted to ml and divided by the per-step volume, so 1000 ul gives about
            // 4800 steps; the result is a step count despite the variable name.
            ulPerNSteps = (ul / 1000.0) / CavroPump.MillilitersPerDispenseUnit;
            // SpeedFullStrokeTime is indexed directly by speedCode, so a code outside its bounds
            // throws rather than being clamped.
            timeMovePerNSteps = CavroPumpConstants.SpeedFullStrokeTime[speedCode] * 1000;
            // Dividing by 24000 expresses the move as a fraction of one full stroke, e.g. 4800
            // steps is 0.2 of a stroke.
            nMoveSteps = ulPerNSteps / CavroPumpConstants.MAX_MICROSTEP;
            // The sample dispense wait plus 62 ms is always added, so even ul = 0 yields 562 ms.
            return (nMoveSteps * timeMovePerNSteps) + SAMPLE_DISPENSE_WAIT + CavroPumpConstants.PUMP_COMMAND_SET_SPEED_TIME;
        }
    }
}
