/*
 * Exposes tuning values, each read through ConfigUtils.Get with the property's own name as key and
 * a built-in default. Because the properties are expression-bodied, every access queries again, so
 * a changed setting shows on the next read. Renaming a property changes the key it looks up.
 */
using FenteRia;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics
{
    public static class ConfigVariables
    {
        /// <summary>
        /// Leak detection stays on unless the setting is stored as false.
        /// </summary>
        public static bool LeakDetectionEnabled => ConfigUtils.Get(nameof(LeakDetectionEnabled), true);

        /// <summary>
        /// The leak thresholds default to 520 and 600 and use separate keys, so changing one leaves
        /// the other at its own value.
        /// </summary>
        public static int LeakDetectionLeaking => ConfigUtils.Get(nameof(LeakDetectionLeaking), 520);
        public static int LeakDetectionDry => ConfigUtils.Get(nameof(LeakDetectionDry), 600);


        public static double WellPlateScaleTolerance => ConfigUtils.Get(nameof(WellPlateScaleTolerance), 0.015);
        public static double WellPlateSkewTolerance => ConfigUtils.Get(nameof(WellPlateSkewTolerance), 0.030);
		public static int WellPlateZRangeMax => ConfigUtils.Get(nameof(WellPlateZRangeMax), 3000);
        public static int WellPlateZMaxV2 => ConfigUtils.Get(nameof(WellPlateZMaxV2), 62000);

        public static int WellPlateZRangeWarning => ConfigUtils.Get(nameof(WellPlateZRangeWarning), 1500);

        public static int BufferBottleDrawSpeed => ConfigUtils.Get(nameof(BufferBottleDrawSpeed), 17);
        public static int MixingDrawSpeed => ConfigUtils.Get(nameof(MixingDrawSpeed), 17);

        /// <summary>
        /// Tolerance in encoder units (1/1000 of a step)
        /// </summary>
        public static int RobotEncoderXYTolerance => ConfigUtils.Get(nameof(RobotEncoderXYTolerance), 1000);

        /// <summary>
        /// Tolerance in encoder units (1/1000 of a step)
        /// </summary>
        public static int RobotEncoderZTolerance => ConfigUtils.Get(nameof(RobotEncoderZTolerance), 100);

        /// <summary>
        /// Current pump operating point in microsteps per second.
        /// </summary>
        public static int PumpOperatingPointMicrosteps => ConfigUtils.Get(nameof(PumpOperatingPointMicrosteps), 400);

        /// <summary>
        /// Read as int and cast to uint, the type of AxisConfiguration.AccelDecel; V1 XY defaults
        /// to 2000 and Z to 5000.
        /// </summary>
        public static uint RobotXYAxisAccelDecel => (uint)ConfigUtils.Get(nameof(RobotXYAxisAccelDecel), 2000);

        public static uint RobotZAxisAccelDecel => (uint)ConfigUtils.Get(nameof(RobotZAxisAccelDecel), 5000);
        


        /// <summary>
        /// V2 axes have their own keys: X and Y default to 100, while Z keeps 5000 as in V1.
        /// </summary>
        public static uint RobotV2XAccelDecel => (uint)ConfigUtils.Get(nameof(RobotV2XAccelDecel), 100);
        public static uint RobotV2YAccelDecel => (uint)ConfigUtils.Get(nameof(RobotV2YAccelDecel), 100);
        public static uint RobotV2ZAccelDecel => (uint)ConfigUtils.Get(nameof(RobotV2ZAccelDecel), 5000);
    }
}
