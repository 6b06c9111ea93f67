namespace Prinera.Fluidics.Hardware
{
    internal partial class AccelCtrlCommands
    {
        // Messages of the range checks; {0} is the limit that was broken.
        private const string ExceptionValueOutsideOfRange = "Value outside of its allowed range (limit {0}). ";
        private const string ExceptionAbsoluteValueOutsideOfRange = "Absolute value outside of its allowed range (limit {0}). ";
        private const string ExceptionValueOutsideOfRangeGreaterThan = "Value must be at least {0}.";
        private const string ExceptionUnrecognizedMicroStepSize = "The robot reported an unrecognized micro-step size.";
        private const string ExceptionUnrecognizedProfileMode = "The robot reported an unrecognized profile mode.";
        // {0} is the robot's error code.
        private const string ExceptionRobotParameterErrorNoData = "The robot rejected the command: {0}.";
        private const string ExceptionRobotParameterErrorWithData = "The robot rejected the query: {0}.";
        private const string TimeoutException = "The robot did not answer within its timeout.";
    }
}
