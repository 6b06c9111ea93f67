using System.Collections.Generic;

namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// Cavro Pump Constants and Hard Coded Speed Settings
    /// </summary>
    public static class CavroPumpConstants
    {
        /// <summary>
        /// Max No of Microsteps
        /// </summary>
        public const double MAX_MICROSTEP = 24000;
        /// <summary>
        /// Wait after the pump's set speed command, to ensure it has executed properly
        /// </summary>
        public const double PUMP_COMMAND_SET_SPEED_TIME = 62;
        /// <summary>
        /// Wait to allow pump commands to process
        /// </summary>
        public const double PUMP_COMMAND_RUN_DELAY_TIME = 500;

        /// <summary>
        /// Full stroke time for each syringe speed setting
        /// </summary>
        public static Dictionary<int, double> SpeedFullStrokeTime = new Dictionary<int, double>
        {
            {0, 1.25},
            {1, 1.3},
            {2, 1.39},
            {3, 1.52},
            {4, 1.71},
            {5, 1.97},
            {6, 2.37},
            {7, 2.77},
            {8, 3.03},
            {9, 3.36},
            {10, 3.77},
            {11, 4.3},
            {12, 5},
            {13, 6},
            {14, 7.5},
            {15, 10},
            {16, 15},
            {17, 30},
            {18, 31.58},
            {19, 33.33},
            {20, 35.29},
            {21, 37.5},
            {22, 40},
            {23, 42.86},
            {24, 46.15},
            {25, 50},
            {26, 54.55},
            {27, 60},
            {28, 66.67},
            {29, 75},
            {30, 85.71},
            {31, 100},
            {32, 120},
            {33, 150},
            {34, 200},
            {35, 300},
            {36, 333.33},
            {37, 375},
            {38, 428.57},
            {39, 500},
            {40, 600}
        };
    }
}
