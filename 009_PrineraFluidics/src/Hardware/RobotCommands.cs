/*
 * Defines the single-character codes of a motion controller protocol for axes, commands and
 * queries, and where the status and data fields sit in a reply. RobotHelpers.CreateCommand builds
 * a command from the axis letter, the command code, the value and the RunCmd terminator.
 * CreateQuery builds the axis letter, QueryStr and the query code. So each letter here gets its
 * meaning only from where it lands in that string. Several codes share a letter (for example "P",
 * "M", "a" and "d"), and command and query codes are told apart by position and by the QueryStr
 * prefix.
 */
namespace Prinera.Fluidics.Hardware
{
    class RobotCommands
    {
        /// <summary>
        /// The carriage-return character as a one-character string; neither CreateCommand nor
        /// CreateQuery appends it to the strings they build.
        /// </summary>
        public static string CarriageReturn
        {
            get
            {
                return "\r";
            }
        }


        /// <summary>
        /// Zero-based index of the status element in a reply array; the RobotHelpers parsers mask
        /// this element, so a reply shorter than three elements makes them throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static int ResStatusIndex
        {
            get
            {
                return 2;
            }
        }
        /// <summary>
        /// Index of the first data character in a reply; ParseData reads from here to the end of
        /// the array, so lowering it to ResStatusIndex would pull the status element into the
        /// parsed number.
        /// </summary>
        public static int ResDataStartIndex
        {
            get
            {
                return 3;
            }
        }



        /// <summary>
        /// Terminator that CreateCommand puts after every value, so setting the X max speed to 500
        /// reads "Xm500P".
        /// </summary>
        public static string RunCmd
        {
            get
            {
                return "P";
            }
        }
        /// <summary>
        /// Prefix that CreateQuery puts between the axis letter and the query code, so the Y
        /// position query becomes "YQP"; MotorStatusQuery is the one code sent without it.
        /// </summary>
        public static string QueryStr
        {
            get
            {
                return "Q";
            }
        }
        /// <summary>
        /// Axis letter for Z, returned by GetMotorNumber, which writes the X and Y letters
        /// directly.
        /// </summary>
        public static string ZMotor
        {
            get
            {
                return "Z";
            }
        }

        /// <summary>
        /// Its value comes from GetMotorDirectionValue, so a negative direction for X is sent as
        /// "XDNP".
        /// </summary>
        public static string MotorDirectionCmd
        {
            get
            {
                return "D";
            }
        }
        public static string MotorSetPositionNoMove
        {
            get
            {
                return "S";
            }
        }
        public static string MotorStepModeCmd
        {
            get
            {
                return "A";
            }
        }
        public static string MotorMoveCurrentCmd
        {
            get
            {
                return "c";
            }
        }
        public static string MotorHoldCurrentCmd
        {
            get
            {
                return "h";
            }
        }
        public static string MotorProfileModeCmd
        {
            get
            {
                return "b";
            }
        }
        public static string MotorStartingSpeedCmd
        {
            get
            {
                return "g";
            }
        }
        public static string MotorMaxSpeedCmd
        {
            get
            {
                return "m";
            }
        }
        public static string MotorAccelerationCmd
        {
            get
            {
                return "a";
            }
        }
        public static string MotorDecelerationCmd
        {
            get
            {
                return "d";
            }
        }

        public static string MotorJerkCmd
        {
            get
            {
                return "j";
            }
        }
        public static string MotorHomeTimeoutCmd
        {
            get
            {
                return "e";
            }
        }
        public static string MotorHomeCmd
        {
            get
            {
                return "H";
            }
        }

        public static string MotorEncoderStateCmd
        {
            get
            {
                return "E";
            }
        }
        public static string MotorEncoderDirPolarityCmd
        {
            get
            {
                return "B";
            }
        }
        public static string MotorEncoderMonitorStateCmd
        {
            get
            {
                return "R";
            }
        }
        public static string MotorEncoderMonitorTimerCmd
        {
            get
            {
                return "T";
            }
        }
        //this flag controls waiting how many encoder error steps we are allowed to see before
        //stopping motor motion
        public static string MotorEncoderMonitorErrorCountsCmd
        {
            get
            {
                // Same letter as RunCmd, so with a value of 5 for X CreateCommand yields "XP5P",
                // where the first P is this code and the last is the terminator.
                return "P";
            }
        }
        public static string MotorEncoderMonitorMinChangePulseCmd
        {
            get
            {
                return "M";
            }
        }

        /// <summary>
        /// Shares "M" with MotorEncoderMonitorMinChangePulseCmd and MotorJerkQuery; as a command it
        /// goes out without QueryStr, so moving Z to 1200 gives "ZM1200P".
        /// </summary>
        public static string MotorMoveAbsolute
        {
            get
            {
                return "M";
            }
        }
        /// <summary>
        /// Through CreateQuery this becomes the axis letter, "Q" and "P" (for example "XQP");
        /// MotorEncoderPositionQuery produces the identical string.
        /// </summary>
        public static string MotorPositionQuery
        {
            get
            {
                return "P";
            }
        }
        public static string MotorStartSpeedQuery
        {
            get
            {
                return "s";
            }
        }
        public static string MotorMaxSpeedQuery
        {
            get
            {
                return "m";
            }
        }
        public static string HomeSwitchQuery
        {
            get
            {
                return "l";
            }
        }
        public static string MotorAccelerationQuery
        {
            get
            {
                return "a";
            }
        }
        public static string MotorDecelerationQuery
        {
            get
            {
                return "d";
            }
        }
        public static string MotorJerkQuery
        {
            get
            {
                return "M";
            }
        }
        public static string MotorProfileModeQuery
        {
            get
            {
                return "b";
            }
        }
        public static string MicroStepQuery
        {
            get
            {
                return "A";
            }
        }
        public static string NumberOfMissingStepsQuery
        {
            get
            {
                return "X";
            }
        }
        public static string MotorMoveCurrentQuery
        {
            get
            {
                return "c";
            }
        }
        /// <summary>
        /// Hold current is set with "h" but queried with "o", and start speed and encoder state
        /// also use different letters for set and query, so a query code cannot be taken from its
        /// command counterpart.
        /// </summary>
        public static string MotorHoldCurrentQuery
        {
            get
            {
                return "o";
            }
        }
        public static string MotorHomeTimeoutQuery
        {
            get
            {
                return "e";
            }
        }
        public static string MotorEncoderStateQuery
        {
            get
            {
                return "f";
            }
        }
        public static string MotorEncoderPositionQuery
        {
            get
            {
                return "P";
            }
        }
        /// <summary>
        /// CreateQuery compares its operand with this value and, on a match, leaves out QueryStr,
        /// so the X status query is just "XL".
        /// </summary>
        public static string MotorStatusQuery
        {
            get
            {
                return "L";
            }
        }
    }
}
