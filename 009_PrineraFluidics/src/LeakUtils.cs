using FenteRia;
using System;

namespace Prinera.Fluidics
{
    /// <summary>
    /// Utilities for reading leak sensor data.
    ///
    /// Sensor data ranges have been seen to vary and a future map can be moved to a hardware class if needed.
    /// </summary>
    internal class LeakUtils
    {
        // Data is set from config file
        private static int minLeakGoodV = ConfigVariables.LeakDetectionLeaking;
        /// <summary>
        /// Both thresholds are read once when the type is first used, so later config changes are
        /// not seen until restart.
        /// </summary>
        private static int maxLeakGoodV = ConfigVariables.LeakDetectionDry;

        /// <summary>
        /// Converts a leak sensor reading from millivolts to one of three min/mid/max values.
        ///
        /// The thresholds follow the leak sensor state circuit/firmware specification.
        /// </summary>
        /// <param name="volts">the leak sensor mv reading from the hardware.</param>
        /// <returns>the leak sensor reading in an magnitude independed value</returns>
        /// <exception cref="InvalidOperationException">if the sensor reading is out of the declared range</exception>
        public static Instrument.LeakSensorReading GetLeakSensorReading(int volts)
        {
            // Only negative readings are rejected; there is no upper bound, since any large value
            // is treated as dry.
            if (volts < 0)
            {
                throw new InvalidOperationException(String.Format("Leak sensor low value not valid. Sensor value = '{0}'.", volts));
            }
            // The <= and >= comparisons put the boundary values themselves into Low and High; only
            // strictly between them is Mid.
            if (volts <= minLeakGoodV)
            {
                return Instrument.LeakSensorReading.Low;
            }
            if (volts >= maxLeakGoodV) // Also captures magnitude of dryness without error
            {
                return Instrument.LeakSensorReading.High;
            }
            return Instrument.LeakSensorReading.Mid;
        }

        /// <summary>
        /// Gets the instrument leak sensor state for a given sensor and the existing state.
        ///
        /// For readings mapped to Mid value, the state is held as the existing state.
        /// </summary>
        /// <param name="curLeakState">The current leak state.</param>
        /// <param name="curLeakSensorReading">The leak sensor reading.</param>
        /// <returns>the leak state given the sensor reading</returns>
        public static Instrument.LeakState GetLeakSensorState(Instrument.LeakState curLeakState, Instrument.LeakSensorReading curLeakSensorReading)
        {
            // Mid keeps the previous state, giving hysteresis so a reading drifting between
            // thresholds does not toggle the state.
            switch (curLeakSensorReading)
            {
                case Instrument.LeakSensorReading.Low:
                    return Instrument.LeakState.Leaking;

                case Instrument.LeakSensorReading.Mid:
                    return curLeakState;

                case Instrument.LeakSensorReading.High:
                    return Instrument.LeakState.Dry;

                // Reached only for a value outside the three enum members, e.g. a cast integer.
                default:
                    throw new Exception(string.Format("Leak sensor reading value (min, mid, max) not as expected. Sensor value = '{0}'.", curLeakSensorReading));
            }
        }
    }
}
