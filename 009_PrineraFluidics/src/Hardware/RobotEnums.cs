/*
 * Gathers the enumerations for a three-axis motion controller and declares the per-axis command
 * interface that uses them. The nested RobotEnums types give names to readiness bits, axes, motor
 * and encoder settings, and controller error codes. The top-level State and Status enums sit
 * beside them.
 */
using System;


namespace Prinera.Fluidics.Hardware
{
    public class RobotEnums
    {
        /// <summary>
        /// Each value is a separate bit, so states combine with bitwise OR, and Connected |
        /// Configured | Homed is 0x7. NotConnected is zero and means that no bit is set. Test it
        /// with equality, because HasFlag with a zero argument always returns true.
        /// </summary>
        [Flags]
        public enum Readiness
        {
            NotConnected = 0x0,
            Connected = 0x1,
            Configured = 0x2,
            Homed = 0x4
        }

        public enum Axis
        {
            X = 0,
            Y = 1,
            Z = 2
        }

        public enum FineMoveDirection
        {
            Positive = 0,
            Negative = 1
        }

        /// <summary>
        /// The member values are the step counts themselves, so casting Large to uint gives 1000.
        /// </summary>
        public enum FineMoveStepSize
        {
            Small = 200,
            Large = 1000
        }

        public enum EncoderState
        {
            Disable = 0,
            Enable = 1
        }

        /// <summary>
        /// These values are mode codes, not step divisors. Sixteenth is 3, not 16.
        /// </summary>
        public enum MicroStepMode
        {
            Full = 0,
            Half = 1,
            Quarter = 2,
            Sixteenth = 3,
        }
        
        public enum HomeSwitchState
        {
            Open = 0,
            Closed = 1
        }
        
        /// <summary>
        /// Direction the Axis Encoder is powered on
        /// </summary>
        public enum EncoderDirectionPolarity
        {
            Positive = 0,
            Negative = 1
        }

         /// <summary>
        /// The direction to turn our motors
        /// </summary>
        public enum MotorDirection
        {
            Positive = 0,
            Negative = 1
        }

         /// <summary>
        /// The status of our motor
        /// </summary>
        public enum MotorStatus
        {
            /// <summary>
            /// Busy is 0 and Ready is 1 here, while the Status enum below uses 0x40 and 0x60 for
            /// the same words. The two enums cannot be converted by casting.
            /// </summary>
            Busy = 0,
            Ready = 1
        }
        
        public enum EncoderMonitorState
        {
            Disable = 0,
            Enable = 1
        }
        public enum ProfileMode
        {
            Trapezoidal = 0,
            SCurve = 1,
            Velocity = 2
        }

        /// <summary>
        /// The codes run without gaps from 0x00 to 0x13. CavroErrorCode uses the same numbers with
        /// different meanings in places: 0x0A is ValveOverload there and EncoderMonitorFail here.
        /// </summary>
        public enum ErrorCode
        {
            NoError = 0x00,
            InitializationError = 0x01,
            BadCommand = 0x02,
            BadCommandOperand = 0x03,
            LimitSwitchActivated = 0x04,
            CommError = 0x05,
            InternalError = 0x06,
            NotInitialized = 0x07,
            MotorHomeRoutineTimeout = 0x08,
            OverloadError = 0x09,
            EncoderMonitorFail = 0x0A,
            MoveNotAllowed = 0x0B,
            MotorInUnknownState = 0x0C,
            PMDMotorCtrlChipInstructionError = 0x0D,
            KillSwitchActivated = 0x0E,
            CommandOverflow = 0x0F,
            EncoderUnknownBadState = 0x10,
            EncoderUnresponsive = 0x11,
            ChecksumError = 0x12,
            ADCReadError = 0x13
        }
    }
    /// <summary>
    /// Every motion, setting and query member takes an Axis, so each axis is configured and read on
    /// its own. Because the interface extends IDisposable, an implementation is released through
    /// Dispose.
    /// </summary>
    public interface IAccelCtrlCommands:IDisposable
    {
        void Connect(string portName);
        void Disconnect();
        /// <summary>
        /// The target is unsigned, so a negative absolute position cannot be passed.
        /// </summary>
        void MoveAbsolute(RobotEnums.Axis axis, uint steps);
        void MotorHome(RobotEnums.Axis axis, uint moveLimitSteps);
        void SetMotorDirection(RobotEnums.Axis axis, RobotEnums.MotorDirection direction);
        void SetMotorPositionNoMove(RobotEnums.Axis axis, uint position);
        void SetMicroStepMode(RobotEnums.Axis axis, RobotEnums.MicroStepMode stepMode);
        void SetMotorHomeTimeout(RobotEnums.Axis axis, uint timeoutValue);
        void SetEncoderState(RobotEnums.Axis axis, RobotEnums.EncoderState state);
        void SetEncoderDirPolarity(RobotEnums.Axis axis, RobotEnums.EncoderDirectionPolarity direction);
        void SetEncoderMonitorState(RobotEnums.Axis axis, RobotEnums.EncoderMonitorState state);
        void SetEncoderMonitorTimer(RobotEnums.Axis axis, uint timerInterval);
        void SetEncoderMonitorMinChangePulses(RobotEnums.Axis axis, uint minChangePulses);
        void SetEncoderMonitorErrorCounts(RobotEnums.Axis axis, uint errorCounts);
        void SetMoveCurrent(RobotEnums.Axis axis, uint moveCurrent);
        void SetHoldCurent(RobotEnums.Axis axis, uint holdCurrent);
        void SetProfileMode(RobotEnums.Axis axis, RobotEnums.ProfileMode profileMode);
        void SetStartingSpeed(RobotEnums.Axis axis, uint startingSpeed);
        void SetMaxSpeed(RobotEnums.Axis axis, uint maxSpeed);
        void SetAcceleration(RobotEnums.Axis axis, uint acceleration);
        void SetDeceleration(RobotEnums.Axis axis, uint deceleration);
        void SetJerk(RobotEnums.Axis axis, uint jerk);

        uint GetMotorPosition(RobotEnums.Axis axis);
        RobotEnums.MicroStepMode GetMicroStepMode(RobotEnums.Axis axis);
        int GetNumberOfMissedSteps(RobotEnums.Axis axis);
        uint GetMoveCurrent(RobotEnums.Axis axis);
        RobotEnums.HomeSwitchState GetHomeSwitchState(RobotEnums.Axis axis);
        RobotEnums.MotorStatus GetMotorStatus(RobotEnums.Axis axis);
        /// <summary>
        /// This returns a signed int, while GetMotorPosition returns a uint. A comparison between
        /// the two needs a signed type to handle negative encoder counts.
        /// </summary>
        int GetEncoderPosition(RobotEnums.Axis axis);
        uint GetHoldCurrent(RobotEnums.Axis axis);
        RobotEnums.ProfileMode GetProfileMode(RobotEnums.Axis axis);
        uint GetStartingSpeed(RobotEnums.Axis axis);
        uint GetMaxSpeed(RobotEnums.Axis axis);
        uint GetAcceleration(RobotEnums.Axis axis);
        uint GetDeceleration(RobotEnums.Axis axis);
        uint GetJerk(RobotEnums.Axis axis);
        uint GetHomeTimeout(RobotEnums.Axis axis);
        RobotEnums.EncoderState GetEncoderState(RobotEnums.Axis axis);
        bool IsPositiveLimitActive(RobotEnums.Axis axis);
        bool IsNegativeLimitActive(RobotEnums.Axis axis);
    }

    public enum State
    {
        Inactive = 0,
        Active = 1
    }

    public enum Status
    {
        /// <summary>
        /// Ready (0x60) differs from Busy (0x40) only in the 0x20 bit.
        /// </summary>
        Busy = 0x40,
        Ready = 0x60,
    }
}
