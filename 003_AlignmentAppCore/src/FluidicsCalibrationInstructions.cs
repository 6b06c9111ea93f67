/*
 * Holds fixed instruction strings for fluidics calibration steps. The two well instructions start
 * with a shared prefix that sets leaveChamberFilled to false; the waste port, reservoir and start
 * instructions are plain names.
 */
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using CommunityToolkit.Mvvm.ComponentModel;
using Dralaren.Acquisition;
using Mango.Data;
using Dralaren;

namespace AlignmentApp.Core
{
    static class FluidicsCalibrationInstructions
    {
        public static string START_CALIBRATION = "START_CALIBRATION";
        public static string START_CALIBRATION_VER2 = "START_CALIBRATION_VER2";

        /// <summary>
        /// Private and applied only when the two well fields are initialised, so changing it alters
        /// both well strings.
        /// </summary>
        static string FCW_PRIME_PREFIX = "leaveChamberFilled=false,";
        public static string CALIBRATE_WELL = FCW_PRIME_PREFIX + "CALIBRATE_WELL1";
        public static string CALIBRATE_WELL_H12 = FCW_PRIME_PREFIX + "CALIBRATE_WELL12";
        public static string CALIBRATE_WASTEPORT = "CALIBRATE_WASTEPORT";
        public static string CALIBRATE_LEFT_RESERVOIR1 = "CALIBRATE_LEFT_RESERVOIR1";
        public static string CALIBRATE_LEFT_RESERVOIR2 = "CALIBRATE_LEFT_RESERVOIR2";
        public static string CALIBRATE_LEFT_RESERVOIR4 = "CALIBRATE_LEFT_RESERVOIR4";
        public static string CALIBRATE_RIGHT_RESERVOIR1 = "CALIBRATE_RIGHT_RESERVOIR1";
    }
}
