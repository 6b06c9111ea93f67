/*
 * Builds controller command and query strings from the RobotCommands codes and decodes the
 * integer-array replies. Both kinds of string start with the axis letter from GetMotorNumber, and
 * the enum helpers turn settings into the value text that follows a command code. A reply is read
 * in two parts. The element at ResStatusIndex is split by the masks here into an error code, a
 * ready bit and two limit-switch bits. The elements from ResDataStartIndex onward are read as
 * character codes that form a number.
 */
using FenteRia;

namespace Prinera.Fluidics.Hardware
{
    public static class RobotHelpers
    {
        /// <summary>
        /// The low five bits hold the error code, 0 to 31; a status of 0xA3 gives error code 3,
        /// ready set (0x20), positive limit set (0x80) and negative limit clear.
        /// </summary>
        public static byte ErrorMask
        {
            get
            {
                return 0x1f;
            }
        }
        public static byte MotorReadyMask
        {
            get
            {
                return 0x20;
            }
        }
        public static byte NegativeLimitMask
        {
            get
            {
                return 0x40;
            }
        }
        public static byte PositiveLimitMask
        {
            get
            {
                return 0x80; 
            }
        }
       /// <summary>
       /// Given in microns, so 5000 is 5 mm.
       /// </summary>
       public static int MAX_ENCODER_ERROR_MICRONS
        {
            get
            {
                return 5000;
            }
        }


        /// <summary>
        /// Joins the axis letter, command code, value and RunCmd with no separators; an empty value
        /// for homing X gives "XHP". An unknown axis makes GetMotorNumber throw before anything is
        /// built.
        /// </summary>
        public static string CreateCommand(RobotEnums.Axis axis, string cmdString, string value)
        {
            //return cmd operand value end string
            string cmd = string.Empty;
            cmd += GetMotorNumber(axis);
            cmd += cmdString;
            cmd += value;
            cmd += RobotCommands.RunCmd;
            return cmd;
        }
        public static string CreateQuery(RobotEnums.Axis axis, string queryOperand)
        {
            //return cmd operand value end string
            string cmd = string.Empty;
            cmd += GetMotorNumber(axis);
            //because of motor status, we do not need a query in this case but we  need this one app specific
            if (queryOperand == RobotCommands.MotorStatusQuery)
            {
                cmd += queryOperand;
            }
            else
            {
                cmd += RobotCommands.QueryStr;
                cmd += queryOperand;
            }
            return cmd;
        }

        /// <summary>
        /// Only X, Y and Z map to letters; any other Axis value, including an out-of-range cast
        /// integer, reaches the throw.
        /// </summary>
        public static string GetMotorNumber(RobotEnums.Axis axis)
        {
            switch (axis)
            {
                case RobotEnums.Axis.X:
                    return "X";

                case RobotEnums.Axis.Y:
                    return "Y";

                case RobotEnums.Axis.Z:
                    return RobotCommands.ZMotor;
            }
            throw EnumUtils.UnrecognizedException(axis, "Axis");
        }
        /// <summary>
        /// Sends the enum's underlying number as decimal text, so renumbering a member changes what
        /// reaches the controller; the encoder, polarity and profile-mode helpers below work the
        /// same way.
        /// </summary>
        public static string GetMotorStepModeValue(RobotEnums.MicroStepMode stepMode)
        {
            return ((int)stepMode).ToString();
        }
        public static string GetMotorDirectionValue(RobotEnums.MotorDirection direction)
        {
            // Every direction other than Positive is sent as "N".
            if (direction == RobotEnums.MotorDirection.Positive)
            {
                return "P";
            }
            return "N";
        }
        public static string GetEncoderStateValue(RobotEnums.EncoderState state)
        {
            return ((int)state).ToString();
        }
        public static string GetEncoderMonitorStateValue(RobotEnums.EncoderMonitorState monState)
        {
            return ((int)monState).ToString();
        }
        public static string GetEncoderDirPolarityValue(RobotEnums.EncoderDirectionPolarity direction)
        {
            return ((int)direction).ToString();
        }
        public static string GetProfileModeValue(RobotEnums.ProfileMode profileMode)
        {
            return ((int)profileMode).ToString();
        }


        /// <summary>
        /// Masks off the ready and limit bits and casts the rest; the cast succeeds even when the
        /// value is not a named ErrorCode member.
        /// </summary>
        public static RobotEnums.ErrorCode ParseErrorCode(int[] cmdResponse)
        {
            return (RobotEnums.ErrorCode)(cmdResponse[RobotCommands.ResStatusIndex] & RobotHelpers.ErrorMask);
        }
        public static RobotEnums.MotorStatus ParseMotorStatus(int[] cmdResponse)
        {
            // The ready bit set means Ready, clear means Busy.
            return (cmdResponse[RobotCommands.ResStatusIndex] & RobotHelpers.MotorReadyMask) != 0 ? RobotEnums.MotorStatus.Ready : RobotEnums.MotorStatus.Busy;
        }
        public static bool ParsePositiveLimitActive(int[] cmdResponse)
        {
            return (cmdResponse[RobotCommands.ResStatusIndex] & RobotHelpers.PositiveLimitMask) != 0;
        }
        public static bool ParseNegativeLimitActive(int[] cmdResponse)
        {
            return (cmdResponse[RobotCommands.ResStatusIndex] & RobotHelpers.NegativeLimitMask) != 0;
        }
        /// <summary>
        /// Treats each element from ResDataStartIndex on as a character code (low 16 bits) and
        /// parses the joined text with int.Parse under the current culture, so {_, _, status, 45,
        /// 49, 50} becomes "-12" and then -12. With no data elements the string is empty and a
        /// FormatException results; non-digit characters also throw FormatException, and text
        /// beyond the Int32 range throws OverflowException.
        /// </summary>
        public static int ParseData(int[] response)
        {
            string data = string.Empty;
            for (int i = RobotCommands.ResDataStartIndex; i < response.Length; i++)
            {
                data += ((char)(ushort)response[i]).ToString();
            }
            return int.Parse(data);
        }
    }
}
