using System.Collections.Generic;

namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// The robot's message texts, looked up by readable key. Most are format strings; the comment
    /// on each names its arguments.
    /// </summary>
    internal static class LOC
    {
        private static readonly Dictionary<string, string> s_texts = new Dictionary<string, string>
        {
            { "String_MotionRobot", "Robot" },
            { "RobotControllerConnected", "Robot controller connected." },
            { "ErrRobotAlreadyConnected", "The robot is already connected; disconnect it first." },
            // calling-method names passed to the Check* texts below
            { "RobotConfigureMotion", "ConfigureMotion" },
            { "RobotHomeAll", "HomeAll" },
            { "RobotMoveZHome", "MoveZHome" },
            { "ErrRobotCheckConnected", "{0}: the robot is not connected." },
            { "ErrRobotCheckConfigured", "{0}: the robot motion is not configured." },
            { "ErrRobotCheckHomed", "{0}: the robot is not homed." },
            { "ErrRobotHomeZInitFailed", "Homing the robot failed. " },
            { "ErrRobotHomeZInitFailedDetails", "Axis {0} did not reach its home switch." },
            // {0} tolerance
            { "RobotEncoderXYTol", " (XY encoder tolerance {0})" },
            { "RobotEncoderXYZ", " (Z encoder tolerance {0})" },
            // {0} robot, {1} destination
            { "RobotMoveToXYTrace", "{0} moving to XY {1} microns." },
            { "RobotMoveZTrace0", "{0} moving to Z {1} microns." },
            // {0} encoder position, {1} tolerance text
            { "RobotEncoderXYZTrace", " Encoder position {0}{1}." },
            // {0} robot, {1} encoder position
            { "RobotEncoderXYTrace", "{0} XY encoder position {1} microns." },
            { "RobotEncoderZTrace", "{0} Z encoder position {1} microns." },
            { "RobotEncoderToleranceErrorTrace", " Outside the tolerance of {0} microns." },
            { "RobotXYEncoderTrace", " Destination {0}." },
            { "RobotXYMissedStepsTrace", " Missed {0} microns." },
            // {0} destination Z, {1} missed distance
            { "RobotEncoderZErrorTrace", " Destination {0}, missed {1} microns." },
            // {0} robot, {1} microns lost
            { "RobotStepsLostTotal", "{0} lost {1} microns in X." },
            { "RobotStepsLostY", "{0} lost {1} microns in Y." },
            { "RobotStepsLostX", "{0} lost {1} microns in Z." },
            { "RobotMaxEncoderXYWarning", " More than the {0} microns that can be recovered." },
            // {0} axis, {1} maximum distance
            { "ErrRobot", "Axis {0} cannot move more than {1} microns." },
            // {0} maximum
            { "ErrRobotInvalidDestinationX", "X destination must be between 0 and {0} microns." },
            { "ErrRobotInvalidDestinationY", "Y destination must be between 0 and {0} microns." },
            { "ErrRobotInvalidDestinationZ", "Z destination must be between 0 and {0} microns." },
            { "ErrRobotMoveTimeout", "The robot move timed out." },
            { "ErrRobotInvalidSpeeds", "Invalid robot speeds." },
            { "ErrRobotAxis", "axis" },
            { "ErrRobotInvalidAxis", "Invalid robot axis." },
        };

        /// <summary>
        /// Returns the text for the key; an unknown key throws KeyNotFoundException.
        /// </summary>
        public static string GET(string key)
        {
            return s_texts[key];
        }
    }
}
