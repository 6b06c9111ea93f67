/*
 * Drives a stage controller over a serial port by writing ASCII command lines and reading replies
 * that end in CR LF. Each public setter checks its argument against the range constants, builds a
 * command with RobotHelpers.CreateCommand and passes it to ExecuteCommand. Each getter builds a
 * query with RobotHelpers.CreateQuery and reads one reply through ExecuteQuery or
 * ExecuteStatusQuery. These three private paths hold m_lock across one write and one full read, so
 * concurrent callers cannot interleave requests and pick up each other's replies. Connect must run
 * before any command, because every send and read uses m_serialPort; an error code other than
 * NoError becomes an InvalidOperationException, and about 1.2 seconds with no incoming bytes
 * becomes a TimeoutException.
 */
using System;
using FenteRia;
using System.IO.Ports;
using Dralaren.Acquisition;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// Robot stage commands and queries
    /// </summary>
    internal partial class AccelCtrlCommands : IAccelCtrlCommands, IDisposable
    {
        #region Constants

        /// <summary>
        /// Motor Move Current range limits
        /// </summary>
        internal const uint MAX_MOVE_CURRENT = 100;

        /// <summary>
        /// Motor Hold Current range limits
        /// </summary>
        internal const uint MAX_HOLD_CURRENT = 50;

        /// <summary>
        /// Motor Start Speed range limits
        /// </summary>
        internal const uint MAX_START_SPEED = 10000;
        /// <summary>
        /// SetStartingSpeed checks both bounds, so 0 and anything above 10000 are rejected before a
        /// command is built.
        /// </summary>
        internal const uint MIN_START_SPEED = 1;

        /// <summary>
        /// Motor Max Speed range limits
        /// </summary>
        internal const uint MAX_MAX_SPEED = 100000;
        internal const uint MIN_MAX_SPEED = 1;

        /// <summary>
        /// Motor Acceleration range limits in pps^2
        /// </summary>
        internal const uint MAX_ACCELERATION = 150000;
        /// <summary>
        /// SetAcceleration and SetDeceleration check their windows independently, so the two ramps
        /// can be given different values.
        /// </summary>
        internal const uint MIN_ACCELERATION = 1;

        /// <summary>
        /// Motor Deceleration range limits in pps^2
        /// </summary>
        internal const uint MAX_DECELERATION = 150000;
        internal const uint MIN_DECELERATION = 1;

        /// <summary>
        /// Motor Jerk range limits
        /// </summary>
        internal const uint MAX_JERK = 1500000;
        internal const uint MIN_JERK = 1;

        /// <summary>
        /// Timeout for motor 1 homing envelope limits
        /// </summary>
        internal const uint MIN_HOME_TIMEOUT = 1;
        /// <summary>
        /// SetMotorHomeTimeout uses this pair; MotorHome uses the move limit pair below instead.
        /// </summary>
        internal const uint MAX_HOME_TIMEOUT = 6000;

        /// <summary>
        /// Bounds to limit the movement to home limit sensor before erroring
        /// </summary>
        internal const uint MIN_HOME_MOVE_LIMIT = 1;
        /// <summary>
        /// This ceiling is the same value as MAX_MICRO_STEPS, 134217727, which equals 2^27 − 1.
        /// </summary>
        internal const uint MAX_HOME_MOVE_LIMIT = 134217727;

        /// <summary>
        /// Target maximum microsteps for a Robot Motor
        /// </summary>
        internal const uint MAX_MICRO_STEPS = 134217727;

        /// <summary>
        /// Minimum number of milliseconds for motor monitor timer
        /// </summary>
        internal const uint MIN_MONITOR_TIMER = 10;

        /// <summary>
        /// Minimum number of movement errors required to generate hardware alert for a motor
        /// </summary>
        internal const uint MIN_MONITOR_ERROR_COUNTS = 1;
        #endregion

        /// <summary>
        /// Port used to communicate to accelerator controller
        /// </summary>
        private SerialPort m_serialPort;

        /// <summary>
        /// Command lock
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Constructor
        /// </summary>
        public AccelCtrlCommands()
        {
        }

        /// <summary>
        /// No read or write timeout is set on the port. Waiting for replies is handled by the
        /// polling loop in WaitForResponseToArrive.
        /// </summary>
        public void Connect(string portName)
        {
            m_serialPort = new SerialPort(portName)
            {
                // Serial Port settings for high speed
                BaudRate = 115200,
                Handshake = Handshake.RequestToSend,
                DataBits = 8,
                StopBits = StopBits.One,
                Parity = Parity.None,
                // Device timeout set in soft code, rather than baked into this SerialPort driver.
            };
            // The port must open successfully before any command or query is issued, because
            // SendCommandAsync writes to it directly.
            SerialPortHelpers.OpenSafely(m_serialPort);
        }

        /// <summary>
        /// Closes the port but keeps the instance, so Dispose can still follow. Returns quietly if
        /// Connect was never called or Dispose has already cleared the field.
        /// </summary>
        public void Disconnect()
        {
            if (m_serialPort == null)
            {
                return;
            }

            SerialPortHelpers.CloseSafely(m_serialPort);
        }

        /// <summary>
        /// Releases the port and sets the field to null. After this, Disconnect does nothing, and
        /// any command or query hits a null m_serialPort until Connect creates a new port.
        /// </summary>
        public void Dispose()
        {
            m_serialPort?.Dispose();
            m_serialPort = null;
        }

        #region Commands

        /// <summary>
        /// Targets above 134217727 are rejected before sending, and 0 is accepted because the
        /// parameter is unsigned. The position goes to CreateCommand as decimal text, so 5000
        /// becomes "5000".
        /// </summary>
        public void MoveAbsolute(RobotEnums.Axis axis, uint position)
        {
            if (position > MAX_MICRO_STEPS)
            {
                throw new ArgumentException(string.Format(ExceptionValueOutsideOfRange, MAX_MICRO_STEPS));
            }

            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorMoveAbsolute, position.ToString());

            ExecuteCommand(command);
        }

        /// <summary>
        /// The limit must lie in 1..134217727 inclusive. A limit of 0 throws ArgumentException, and
        /// nothing is written to the port.
        /// </summary>
        public void MotorHome(RobotEnums.Axis axis, uint limit)
        {
            if (limit < MIN_HOME_MOVE_LIMIT || limit > MAX_HOME_MOVE_LIMIT)
            {
                throw new ArgumentException(string.Format(ExceptionValueOutsideOfRange, MIN_HOME_MOVE_LIMIT, MAX_HOME_MOVE_LIMIT));
            }

            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorHomeCmd, limit.ToString());

            ExecuteCommand(command);
        }

        /// <summary>
        /// The direction, step mode, encoder and profile setters have no range check. A
        /// RobotHelpers lookup turns the enum value into the argument text.
        /// </summary>
        public void SetMotorDirection(RobotEnums.Axis axis, RobotEnums.MotorDirection direction)
        {
            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorDirectionCmd, RobotHelpers.GetMotorDirectionValue(direction));

            ExecuteCommand(command);
        }

        /// <summary>
        /// Unlike MoveAbsolute, this method checks no upper bound, so any uint is sent as its
        /// decimal text.
        /// </summary>
        public void SetMotorPositionNoMove(RobotEnums.Axis axis, uint position)
        {
            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorSetPositionNoMove, position.ToString());

            ExecuteCommand(command);
        }

        public void SetMicroStepMode(RobotEnums.Axis axis, RobotEnums.MicroStepMode microSteppingMode)
        {
            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorStepModeCmd, RobotHelpers.GetMotorStepModeValue(microSteppingMode));

            ExecuteCommand(command);
        }

        /// <summary>
        /// Accepts 1..6000 inclusive, so 6000 passes and 6001 throws.
        /// </summary>
        public void SetMotorHomeTimeout(
            RobotEnums.Axis axis,
            uint motorHomeTimeout)
        {
            if (motorHomeTimeout < MIN_HOME_TIMEOUT || motorHomeTimeout > MAX_HOME_TIMEOUT)
            {
                throw new ArgumentException(string.Format(ExceptionValueOutsideOfRange, MIN_HOME_TIMEOUT, MAX_HOME_TIMEOUT));
            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorHomeTimeoutCmd, motorHomeTimeout.ToString());
            ExecuteCommand(command);
        }

        public void SetEncoderState(RobotEnums.Axis axis, RobotEnums.EncoderState encoderState)
        {
            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorEncoderStateCmd, RobotHelpers.GetEncoderStateValue(encoderState));
            ExecuteCommand(command);
        }

        public void SetEncoderDirPolarity(RobotEnums.Axis axis, RobotEnums.EncoderDirectionPolarity encoderDirPolarity)
        {
            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorEncoderDirPolarityCmd, RobotHelpers.GetEncoderDirPolarityValue(encoderDirPolarity));
            ExecuteCommand(command);
        }

        public void SetEncoderMonitorState(RobotEnums.Axis axis, RobotEnums.EncoderMonitorState encoderMonitorState)
        {
            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorEncoderMonitorStateCmd, RobotHelpers.GetEncoderMonitorStateValue(encoderMonitorState));
            ExecuteCommand(command);
        }

        public void SetEncoderMonitorTimer(
            RobotEnums.Axis axis, uint monitorTimerMs)
        {
            // Only a lower bound applies: 10 and above are sent, while 9 or less throws before the
            // lock is taken.
            if (monitorTimerMs < MIN_MONITOR_TIMER)
            {
                throw new ArgumentException(string.Format(ExceptionValueOutsideOfRange, MIN_MONITOR_TIMER));

            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorEncoderMonitorTimerCmd, monitorTimerMs.ToString());
            ExecuteCommand(command);
        }
        /// <summary>
        /// No bound is checked here, so 0 is forwarded to the controller as "0".
        /// </summary>
        public void SetEncoderMonitorMinChangePulses(RobotEnums.Axis axis, uint minChangePulses)
        {
            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorEncoderMonitorMinChangePulseCmd, minChangePulses.ToString());
            ExecuteCommand(command);
        }

        public void SetEncoderMonitorErrorCounts(RobotEnums.Axis axis, uint errorCounts)
        {
            // At least one error count is required, so 0 is the only rejected value.
            if (errorCounts < MIN_MONITOR_ERROR_COUNTS)
            {
                throw new ArgumentException(string.Format(ExceptionValueOutsideOfRangeGreaterThan, MIN_MONITOR_ERROR_COUNTS));

            }
            string command = RobotHelpers.CreateCommand(axis, RobotCommands.MotorEncoderMonitorErrorCountsCmd, errorCounts.ToString());
            ExecuteCommand(command);
        }

        public void SetMoveCurrent(
            RobotEnums.Axis axis, uint moveCurrent)
        {
            // Values 0 through 100 are accepted; the unsigned type makes 0 the lower bound without
            // a separate check.
            if (moveCurrent > MAX_MOVE_CURRENT)
            {
                throw new ArgumentException(string.Format(
                    ExceptionValueOutsideOfRange, MAX_MOVE_CURRENT));
            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorMoveCurrentCmd, moveCurrent.ToString());
            ExecuteCommand(command);
        }

        public void SetHoldCurent(
            RobotEnums.Axis axis, uint holdCurrent)
        {
            // Follows the same pattern as SetMoveCurrent, with a lower ceiling of 50.
            if (holdCurrent > MAX_HOLD_CURRENT)
            {
                throw new ArgumentException(string.Format(
                    ExceptionValueOutsideOfRange, MAX_HOLD_CURRENT));
            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorHoldCurrentCmd, holdCurrent.ToString());
            ExecuteCommand(command);
        }

        public void SetProfileMode(RobotEnums.Axis axis, RobotEnums.ProfileMode profileMode)
        {
            var command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorProfileModeCmd, RobotHelpers.GetProfileModeValue(profileMode));
            ExecuteCommand(command);
        }

        public void SetStartingSpeed(
            RobotEnums.Axis axis, uint startSpeed)
        {
            // Both bounds are tested in one condition. The message joins two formatted parts, one
            // naming the minimum and one the maximum.
            if (startSpeed < MIN_START_SPEED || startSpeed > MAX_START_SPEED)
            {
                throw new ArgumentException(
                    string.Format(ExceptionValueOutsideOfRange, MIN_START_SPEED)
                    + string.Format(ExceptionAbsoluteValueOutsideOfRange, MAX_START_SPEED));
            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorStartingSpeedCmd, startSpeed.ToString());
            ExecuteCommand(command);
        }

        public void SetMaxSpeed(
            RobotEnums.Axis axis, uint maxSpeed)
        {
            if (maxSpeed < MIN_MAX_SPEED || maxSpeed > MAX_MAX_SPEED)
            {
                throw new ArgumentException(
                    string.Format(ExceptionValueOutsideOfRange, MIN_MAX_SPEED)
                    + string.Format(ExceptionAbsoluteValueOutsideOfRange, MAX_MAX_SPEED));
            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorMaxSpeedCmd, maxSpeed.ToString());
            ExecuteCommand(command);
        }

        public void SetAcceleration(
            RobotEnums.Axis axis, uint accel)
        {
            if (accel < MIN_ACCELERATION || accel > MAX_ACCELERATION)
            {
                throw new ArgumentException(
                    string.Format(ExceptionValueOutsideOfRange, MIN_ACCELERATION)
                    + string.Format(ExceptionAbsoluteValueOutsideOfRange, MAX_ACCELERATION));
            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorAccelerationCmd, accel.ToString());
            ExecuteCommand(command);
        }

        public void SetDeceleration(
            RobotEnums.Axis axis, uint decel)
        {
            if (decel < MIN_DECELERATION || decel > MAX_DECELERATION)
            {
                throw new ArgumentException(
                    string.Format(ExceptionValueOutsideOfRange, MIN_DECELERATION)
                    + string.Format(ExceptionAbsoluteValueOutsideOfRange, MAX_DECELERATION));
            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorDecelerationCmd, decel.ToString());
            ExecuteCommand(command);
        }

        public void SetJerk(
            RobotEnums.Axis axis, uint jerk)
        {
            // Jerk may go up to 1500000, ten times the acceleration ceiling, and must be at least
            // 1.
            if (jerk < MIN_JERK || jerk > MAX_JERK)
            {
                throw new ArgumentException(
                    string.Format(ExceptionValueOutsideOfRange, MIN_JERK, MAX_JERK));
            }
            string command = RobotHelpers.CreateCommand(
                axis, RobotCommands.MotorJerkCmd, jerk.ToString());
            ExecuteCommand(command);
        }
        #endregion

        #region Queries
        /// <summary>
        /// Each getter sends one query and waits for its reply under m_lock. The integer from
        /// RobotHelpers.ParseData is cast to the return type.
        /// </summary>
        public uint GetMotorPosition(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorPositionQuery);
        }

        public RobotEnums.MicroStepMode GetMicroStepMode(RobotEnums.Axis axis)
        {
            // Maps reply codes 0 to 3 onto step modes. Any other code, such as 4, falls through to
            // the throw rather than being treated as a default mode.
            switch (ExecuteQuery(axis, RobotCommands.MicroStepQuery))
            {
                case 0: return RobotEnums.MicroStepMode.Full;
                case 1: return RobotEnums.MicroStepMode.Half;
                case 2: return RobotEnums.MicroStepMode.Quarter;
                case 3: return RobotEnums.MicroStepMode.Sixteenth;
            }
            throw new InvalidOperationException(ExceptionUnrecognizedMicroStepSize);
        }

        /// <summary>
        /// Returns the parsed reply as a signed int, without a cast.
        /// </summary>
        public int GetNumberOfMissedSteps(RobotEnums.Axis axis)
        {
            return ExecuteQuery(axis, RobotCommands.NumberOfMissingStepsQuery);
        }

        public uint GetMoveCurrent(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorMoveCurrentQuery);
        }

        public uint GetHoldCurrent(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorHoldCurrentQuery);
        }

        public RobotEnums.ProfileMode GetProfileMode(RobotEnums.Axis axis)
        {
            // Codes 0, 1 and 2 map to Trapezoidal, SCurve and Velocity; any other code throws.
            switch (ExecuteQuery(axis, RobotCommands.MotorProfileModeQuery))
            {
                case 0: return RobotEnums.ProfileMode.Trapezoidal;
                case 1: return RobotEnums.ProfileMode.SCurve;
                case 2: return RobotEnums.ProfileMode.Velocity;
            }
            throw new InvalidOperationException(ExceptionUnrecognizedProfileMode);
        }

        public uint GetStartingSpeed(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorStartSpeedQuery);
        }

        public uint GetMaxSpeed(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorMaxSpeedQuery);
        }

        public RobotEnums.HomeSwitchState GetHomeSwitchState(RobotEnums.Axis axis)
        {
            // Any nonzero reply counts as Closed, so 1 and 255 both give Closed and only 0 gives
            // Open.
            return ExecuteQuery(axis, RobotCommands.HomeSwitchQuery) != 0
                ? RobotEnums.HomeSwitchState.Closed
                : RobotEnums.HomeSwitchState.Open;
        }
        public uint GetAcceleration(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorAccelerationQuery);
        }

        public uint GetDeceleration(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorDecelerationQuery);
        }

        public uint GetJerk(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorJerkQuery);
        }

        public uint GetHomeTimeout(RobotEnums.Axis axis)
        {
            return (uint)ExecuteQuery(axis, RobotCommands.MotorHomeTimeoutQuery);
        }
        public RobotEnums.EncoderState GetEncoderState(RobotEnums.Axis axis)
        {
            // Uses the same nonzero test as GetHomeSwitchState, with nonzero meaning Enable.
            return ExecuteQuery(axis, RobotCommands.MotorEncoderStateQuery) != 0
                ? RobotEnums.EncoderState.Enable
                : RobotEnums.EncoderState.Disable;
        }

        /// <summary>
        /// The value stays signed, unlike GetMotorPosition, so the parsed int is returned
        /// unchanged.
        /// </summary>
        public int GetEncoderPosition(RobotEnums.Axis axis)
        {
            return ExecuteQuery(axis, RobotCommands.MotorEncoderPositionQuery);
        }

        /// <summary>
        /// GetMotorStatus and the two limit checks each send their own status query. Reading all
        /// three costs three round trips, and the values may come from different moments.
        /// </summary>
        public RobotEnums.MotorStatus GetMotorStatus(RobotEnums.Axis axis)
        {
            return RobotHelpers.ParseMotorStatus(ExecuteStatusQuery(axis));
        }

        public bool IsPositiveLimitActive(RobotEnums.Axis axis)
        {
            return RobotHelpers.ParsePositiveLimitActive(ExecuteStatusQuery(axis));
        }

        public bool IsNegativeLimitActive(RobotEnums.Axis axis)
        {
            return RobotHelpers.ParseNegativeLimitActive(ExecuteStatusQuery(axis));
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Executes a status query command
        /// </summary>
        /// <param name="axis"></param>
        /// <returns>array of data bytes of response</returns>
        private int[] ExecuteStatusQuery(RobotEnums.Axis axis)
        {
            // The lock covers the send, the read and the error check, so no other thread can write
            // a command between this query and its reply.
            lock (m_lock)
            {
                string command = RobotHelpers.CreateQuery(axis, RobotCommands.MotorStatusQuery);
                SendCommandAsync(command);
                // The whole reply, minus its CR LF, is returned rather than one parsed number,
                // because each status parser in RobotHelpers reads its own part of it.
                int[] response = ReceiveData();
                // Any code other than NoError aborts the call with the code in the message, and
                // the reply's contents are discarded.
                var error = RobotHelpers.ParseErrorCode(response);
                if (error != RobotEnums.ErrorCode.NoError)
                {
                    throw new InvalidOperationException(
                        string.Format(ExceptionRobotParameterErrorNoData, error));
                }
                return response;
            }
        }

        /// <summary>
        /// Executes a query command
        /// </summary>
        /// <param name="axis"></param>
        /// <param name="commandType"></param>
        /// <returns>data of the response</returns>
        private int ExecuteQuery(RobotEnums.Axis axis, string commandType)
        {
            // GetResponseData runs inside this lock, so the reply it reads always belongs to the
            // query just sent.
            lock (m_lock)
            {
                string command = RobotHelpers.CreateQuery(axis, commandType);
                SendCommandAsync(command);
                return GetResponseData();
            }
        }


        /// <summary>
        /// Gets response from device. Performs validation and exception handling.
        /// </summary>
        /// <returns>data sent in the response</returns>
        private int GetResponseData()
        {
            // Blocks until a full reply ending in CR LF has been read, or until
            // WaitForResponseToArrive throws.
            var rawResponse = ReceiveData();

            var errorResponse = RobotHelpers.ParseErrorCode(rawResponse);

            if (errorResponse != RobotEnums.ErrorCode.NoError)
            {
                throw new InvalidOperationException(
                   string.Format(ExceptionRobotParameterErrorWithData, errorResponse));
            }

            // This line is reached only when the error code is NoError; the number is extracted by
            // RobotHelpers.ParseData.
            return RobotHelpers.ParseData(rawResponse);

        }

        /// <summary>
        /// Executes a command
        /// </summary>
        /// <param name="command"></param>
        private void ExecuteCommand(string command)
        {
            // A command's reply carries only an error code. The reply is read and checked even on
            // success, so it does not stay in the input buffer and get mistaken for the reply to
            // the next request.
            lock (m_lock)
            {
                SendCommandAsync(command);
                var errorResponse = RobotHelpers.ParseErrorCode(ReceiveData());
                if (errorResponse != RobotEnums.ErrorCode.NoError)
                {
                    throw new InvalidOperationException(
                        string.Format(ExceptionRobotParameterErrorNoData, errorResponse));
                }
            }
        }

        /// <summary>
        /// Sends command to stage
        /// </summary>
        /// <param name="command"></param>
        internal void SendCommandAsync(string command)
        {
            // The carriage return terminates the command line. This method takes no lock, so the
            // callers in this class hold m_lock around it and around the read that follows.
            command += RobotCommands.CarriageReturn;

            // Under ASCII encoding, any character outside that range is written as '?'.
            byte[] data = System.Text.Encoding.ASCII.GetBytes(command);
            m_serialPort.Write(data, 0, data.Length);
        }

        /// <summary>
        /// Collects data received from the robot
        /// </summary>
        /// <returns></returns>
        private int[] ReceiveData()
        {
            // Each entry holds one byte value from ReadByte, from 0 to 255, stored as an int.
            List<int> receivedDataList
                = new List<int>();

            // Each pass waits for at least one byte, then drains whatever has arrived. The loop
            // ends only when IsResponseComplete sees at least five entries ending in CR LF.
            while (IsResponseComplete(receivedDataList: receivedDataList) == false)
            {
                // wait until we see something
                WaitForResponseToArrive();

                // ensure if we see new data while collecting this response, we keep reading until finished
                int availableData = m_serialPort.BytesToRead;
                // The count is taken before reading, so the loop reads only bytes already buffered
                // and ReadByte does not block.
                for (int readIndex = 0; readIndex < availableData; ++readIndex)
                {
                    receivedDataList.Add(m_serialPort.ReadByte());
                }
            }

            // remove ending CR and LF array entries; if this response completion strategy changes, we EXPECT THIS TO IMPACT THIS LOGIC
            for (int removeIndex = 0; removeIndex < 2; ++removeIndex)
            {
                // IsResponseComplete has already ensured at least five entries, so these two
                // removals leave at least three for error and data parsing.
                receivedDataList.Remove(receivedDataList.Last());
            }

            // return the received data array for further processing
            return receivedDataList.ToArray();
        }

        /// <summary>
        /// A reply is complete when it has five or more entries and the last two are CR then LF.
        /// For example, "ABC\r\n" (5 entries) is complete, while a reply ending only in LF, or one
        /// shorter than five entries, keeps ReceiveData reading.
        /// </summary>
        internal bool IsResponseComplete(List<int> receivedDataList)
        {
            // The five-entry minimum also keeps the index lastRead - 1 valid.
            if (receivedDataList.Count < 5)
            { return false; }

            var lastRead = receivedDataList.Count - 1;
            var CR = (int)'\r';
            if (false == ((receivedDataList[lastRead] == '\n') && (receivedDataList[lastRead - 1] == CR)))
            { return false; }
            return true;
        }

        /// <summary>
        /// Waits about 1 second for response to begin arriving, before timing out
        /// </summary>
        /// <exception cref="System.TimeoutException">Exception thrown when timeout reached</exception>
        private void WaitForResponseToArrive()
        {
            // Returns as soon as any byte is buffered. Otherwise it sleeps in 100 ms steps and
            // compares the counter before incrementing it, so the throw comes on the twelfth pass,
            // after about 1.2 seconds of sleeping.
            int timeoutCounter = 0;
            while (m_serialPort.BytesToRead == 0)
            {
                Thread.Sleep(100);
                if (timeoutCounter++ > 10)
                {
                    const string error = TimeoutException;
                    // The error is logged before the throw, so the timeout is recorded even if a
                    // caller catches the exception.
                    Log.TraceError(error);
                    throw new TimeoutException(error);
                }
            }
        }

        /// <summary>
        /// Reads one reply without sending anything and without taking m_lock, so it returns
        /// whatever reply is already arriving on the port.
        /// </summary>
        internal int[] GetAckForTests()
        {
            return ReceiveData();
        }
        #endregion

    }
}
