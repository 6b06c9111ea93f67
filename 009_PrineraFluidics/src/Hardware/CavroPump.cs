using Dralaren.Acquisition;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Prinera.Fluidics.Hardware;
using Prinera.Fluidics.Layout;
using FenteRia;

namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// A class to control a Tecan Cavro Centris set to UART protocol. Assumes
    /// Tecan syringe on end (600 nl).
    /// </summary>
    internal partial class CavroPump : CommandBase, IFluidicsDevice, IDisposable
    {
        /// <summary>
        /// Flags enum: Connected and Initialized are tested as separate bits, so a pump can be
        /// Connected without Initialized but Initialized is only ever added on top of Connected.
        /// </summary>
        [Flags]
        public enum Readiness
        {
            NotConnected = 0,
            Connected = 1,
            Initialized = 2
        }
        /// <summary>
        /// Starts as NotConnected; Disconnect resets it to NotConnected, which also drops
        /// Initialized, so Initialize must run again after every reconnect.
        /// </summary>
        private Readiness _readiness;
        private string _lastCommand;
        /// <summary>
        /// Operating point of the Cavro pump in microsteps
        /// </summary>
        private readonly int _operatingPoint = ConfigVariables.PumpOperatingPointMicrosteps;

        private readonly PhenocyclerPumpLayout _pumplayout;

        [SuppressMessage("Reliability", "CA2213:Disposable fields should be disposed", Justification = "The socket are handled through the specialized socket class")]
        private SerialPort _socket;

        /// <summary>
        /// Null until the first SelectPort, which SelectPort treats as access-order index 0 when
        /// choosing the valve direction.
        /// </summary>
        private int? _activePort;
        //lock object for Query
        private object _querylock = new object();

        /// <summary>
        /// Milliliters per dispense unit = 0.0002083375
        /// </summary>
        public const double MillilitersPerDispenseUnit = 0.0002083375;

        //firmware version set on connection to the pump
        private string _firmwareVersion;

        /// <summary>
        /// creates a new IPump object
        /// </summary>
        public CavroPump(PhenocyclerPumpLayout layout)
        {
            _readiness = Readiness.NotConnected;
            _pumplayout = layout;
        }

        /// <summary>
        /// Num Channels: 8 and 1 for removing bubbles
        /// </summary>
        public int ChannelCount => 9;

        /// <summary>
        /// Return a list of available syringe ports, as reported by serial port names.
        /// </summary>
        [SuppressMessage("Performance", "CA1024:Use properties where appropriate")]
        public Dictionary<string, PumpChannel> AvailablePorts
        {
            get
            {
                return _pumplayout.AvailablePortNames;
            }
        }

        /// <summary>
        ///  for testing purposes only
        /// </summary>
        internal string LastCommandForTest
        {
            get
            {
                return _lastCommand;
            }
        }

        /// <summary>
        /// The firmware version of the pump
        /// </summary>
        public string FirmwareVersion
        {
            get { return _firmwareVersion; }
        }

        private void SetFirmwareVersion(string firmwareVersion)
        {
            _firmwareVersion = firmwareVersion;
        }

        /// <summary>
        /// Connect to the pump
        /// </summary>
        /// <param name="port">Serial port for talking to the pump</param>
        public void Connect(string port)
        {
            // Only the Connected bit is checked, so a second Connect without Disconnect throws
            // instead of opening a second serial port on the same object.
            if ((_readiness & Readiness.Connected) == Readiness.Connected)
                throw new InvalidOperationException("Peripherals board already connected, disconnect() first");

            try
            {
                // 9600 baud with 8 data bits, no parity, one stop bit and no handshake; reads and
                // writes give up after 5 seconds.
                var serial = new SerialPort(
                    port,
                    9600
                )
                {
                    NewLine = NewLine,
                    WriteTimeout = 5000,
                    ReadTimeout = 5000,
                    Handshake = Handshake.None,
                    StopBits = StopBits.One,
                    DataBits = 8,
                    Parity = Parity.None
                };
                // The field is set before opening so that Disconnect in the catch block can close
                // a partially opened port.
                _socket = serial;
                SerialPortHelpers.OpenSafely(serial);
                // Connected must be set before the version query, because later calls check this
                // flag.
                _readiness = Readiness.Connected;

                //sanity check  to ensure that we are talking to a working pump
                _lastCommand = string.Empty;
                // Sanity check: if no pump answers, ReadLine times out or the status byte carries
                // an error, and the catch block disconnects.
                var firmwareversion = Query(CreateCommand(PUMP_COMMAND_QUERY_VERSION, 1));
                Log.TraceInformation("The cavro pump firmware version is = " + firmwareversion);
                SetFirmwareVersion(firmwareversion);
            }
            catch (Exception)
            {
                // Resets readiness and closes the port, then rethrows the original exception so
                // the caller sees why Connect failed.
                Disconnect();
                throw;
            }
        }

        /// <summary>
        /// Disconnect from the pump
        /// </summary>
        public void Disconnect()
        {
            // Only closes when connected; the serial port object is kept until Dispose so a later
            // Connect replaces it.
            if ((_readiness & Readiness.Connected) == Readiness.Connected)
            {
                var socket = _socket;
                if (socket != null)
                    SerialPortHelpers.CloseSafely(socket);
                //  very specialized socket, we don't need to dispose it
                //do not dispose _socket here, Dispose needs to be explicitely called. 
            }

            _readiness = Readiness.NotConnected;
        }

        /// <summary>
        /// Initialize the pump - sets backlash and valve travel speeds
        /// </summary>
        public void Initialize()
        {
            Log.TraceDebug("CavroPump: Initializing");

            // Only needs a connection; CheckConnectedAndInitialized would refuse because
            // Initialized is set at the end of this method.
            CheckConnected($"{nameof(Initialize)}()");

            // Order matters: the pump is initialized first, then speeds and the valve are set, and
            // the syringe goes to the operating point last.
            SendCommandWait(CreateCommand(PUMP_COMMAND_INITIALIZE_FAST_CAM_UP, 1, 1));
            SendCommandWait(CreateCommand(PUMP_COMMAND_SET_START_VELOCITY, 1, 20));

            //don't know how it could be set to nonzero at this point since it needs to initialize, but set to 0 just in case
            MovePort(PumpChannel.Cannula, 0);

            SendCommandWait(CreateCommand(PUMP_COMMAND_START_VELOCITY_FAST_CAM_DOWN_INTO_SYRINGE, 1, 17));

            //move the syringe to the operating point
            SendCommandWait(CreateCommand(PUMP_COMMAND_MOVE_TO_ABSOLUTE_POSITION, 1, _operatingPoint));
            //set the pump as initialized
            _readiness |= Readiness.Initialized;
        }

        /// <summary>
        /// Move the pump valve to the specified port to aspirate or deliver fluid to
        /// </summary>
        /// <param name="channel">channel whose port to access</param>
        /// <param name="pumpSpeed">syringe aspiration speed</param>
        private void MovePort(PumpChannel channel, int pumpSpeed)
        {
            Log.TraceDebug($"CavroPump: Moving port");
            // Validation runs before any command is sent, so a bad port or speed never reaches the
            // pump.
            ValidateMovePortArguments(channel, pumpSpeed);

            var port = _pumplayout.GetPortForChannel(channel);
            SendCommandWait(CreateCommand(PUMP_COMMAND_MOVE_VALVE_TO_PORT, 1, pumpSpeed, port));
        }

        /// <summary>
        /// Selects the syringe port to use. This needs to occur before aspirating or delivering fluids
        /// </summary>
        public void SelectPort(PumpChannel channel)
        {
            Log.TraceDebug($"{nameof(CavroPump)}: SelectPort({channel})");

            CheckConnectedAndInitialized(nameof(SelectPort));

            //need to validate all arguments before sending the command -- we check the port and speeds, ensuring that the pump
            //valve isn't going to be stressed or damaged
            var port = _pumplayout.GetPortForChannel(channel);
            var portsInAccessOrder = _pumplayout.PortsInAccessOrder;
            // Only ports listed in PortsInAccessOrder can be selected; others throw before the
            // valve moves.
            if (!portsInAccessOrder.Contains(port))
            {
                throw new InvalidOperationException($"The port associated with channel {channel} is not available as an access port");
            }

            var newPortIndex = portsInAccessOrder.IndexOf(port);
            var currentPortIndex = _activePort.HasValue ? portsInAccessOrder.IndexOf(_activePort.Value) : 0;
            // Direction comes from the relative order of the ports. Moving to the same port counts
            // as not higher, so it uses the down offset.
            var portOffset = newPortIndex > currentPortIndex ? PUMP_COMMAND_VALVE_OFFSET_UP : PUMP_COMMAND_VALVE_OFFSET_DOWN;

            SendCommandWait(CreateCommand(portOffset, 1, port));
            // Updated only after the pump reports the move done; if SendCommandWait throws, the
            // old port stays recorded.
            _activePort = port;
        }

        /// <summary>
        /// Withdraws the given amount of solution (microliters) from the selected
        /// syringe port
        /// </summary>
        /// <param name="microliters">The amount of fluids (microliters) to aspirate</param>
        /// <param name="speed">speed setting for fluid aspiration</param>
        public void Withdraw(int microliters, int speed)
        {
            Log.TraceDebug($"{nameof(CavroPump)}: Withdraw({microliters} microliters, {nameof(speed)} {speed})");

            CheckConnectedAndInitialized(nameof(Withdraw));

            SendCommandWait(CreateCommand(PUMP_COMMAND_START_VELOCITY_FAST_CAM_DOWN_INTO_SYRINGE, 1, speed));

            // Truncates toward zero. For example, 100 µL is 0.1 / 0.0002083375 = 479.98, which is
            // sent as 479 steps.
            var steps = (int)(microliters / 1000.0 / MillilitersPerDispenseUnit);

            SendCommandWait(CreateCommand(PUMP_COMMAND_UP_VOLUME_NO_CAM_RETURN, 1, steps));
        }

        /// <summary>
        /// Dispenses the given amount of microliters from the selected syringe port
        /// </summary>
        /// <param name="microliters">The amount of fluids (microliters) to dispense</param>
        /// <param name="speed">speed setting for the dispensing step</param>
        public void Dispense(int microliters, int speed)
        {
            Log.TraceDebug($"{nameof(CavroPump)}: Dispense({microliters} microliters, {nameof(speed)} {speed})");

            CheckConnectedAndInitialized(nameof(Dispense));

            SendCommandWait(CreateCommand(PUMP_COMMAND_START_VELOCITY_FAST_CAM_DOWN_INTO_SYRINGE,
                1, speed));

            // Same conversion and truncation as Withdraw, so equal volumes give equal step counts.
            var steps = (int)(microliters / 1000.0 / MillilitersPerDispenseUnit);

            SendCommandWait(CreateCommand(PUMP_COMMAND_DOWN_VOLUME_NO_CAM, 1, steps));
        }

        /* ----------------------------------------------------------------------
      ------                   INITIALIZATION / SHUTDOWN              ---------
      ---------------------------------------------------------------------- */

        /// <summary>
        /// Called when the fluidics system is shutting down
        /// </summary>
        public void Shutdown()
        {
            Log.TraceDebug($"CavroPump: Starting shutdown");
        }

        /// <summary>
        /// Disposes of the serial port used for commands and queries
        /// </summary>
        public void Dispose()
        {
            // Safe to call twice because the field is nulled afterwards.
            _socket?.Dispose();
            _socket = null;
        }

        /// <summary>
        /// Zero's the cavro pump so its where the pump thinks its supposed to be
        /// </summary>
        /// <param name="sourcePort">The port where the source reservoir is located</param>
        /// <param name="flushPort">the port where the flush buffer is located</param>
        /// <param name="pumpSpeed">the speed that the syringe is set to</param>
        public void ZeroPump(PumpChannel sourcePort, PumpChannel flushPort, int pumpSpeed)
        {
            Log.TraceDebug($"{nameof(CavroPump)}: Starting {nameof(ZeroPump)}");

            CheckConnectedAndInitialized(nameof(ZeroPump));

            //Validation is all over this device
            ValidateMovePortArguments(sourcePort, pumpSpeed);
            ValidateMovePortArguments(flushPort, pumpSpeed);

            //Move the valve to the bottom port and then back to top position which is the zero position for the pump.
            MoveValvePosition(sourcePort, 0, pumpSpeed);
            MoveValvePosition(flushPort, _operatingPoint, pumpSpeed);
        }


        //gets the current position in microsteps
        internal int GetPumpAbsolutePositionForTest()
        {
            // Doesn't need the pump to be initialized
            return int.Parse(Query(CreateCommand(PUMP_COMMAND_GET_ABSOLUTE_POSITION, 1)).Trim('\u0003'));
        }

        //gets the pump's operating point
        internal int GetOperatingPointForTest()
        {
            return _operatingPoint;
        }

        private void CheckConnected([CallerMemberName] string memberName = "")
        {
            if ((_readiness & Readiness.Connected) != Readiness.Connected)
                throw new InvalidOperationException($"Member {memberName} called on non-connected pump object");
        }

        private void CheckConnectedAndInitialized([CallerMemberName]string memberName = "")
        {
            CheckConnected(memberName);

            if ((_readiness & Readiness.Initialized) != Readiness.Initialized)
                throw new InvalidOperationException($"Member {memberName} called on pump that hasn't been initialized");
        }

        /// <summary>
        /// Moves the valve to the port of the channel and then moves the syringe to the given absolute position.
        /// </summary>
        /// <param name="channel">the channel whose port the valve moves to</param>
        /// <param name="port">the absolute syringe position</param>
        /// <param name="speed">speed setting of the syringe</param>
        private void MoveValvePosition(PumpChannel channel, int port, int speed)
        {
            var portnum = _pumplayout.GetPortForChannel(channel);

            // Always uses the up offset, unlike SelectPort, and does not update _activePort.
            SendCommandWait(CreateCommand(PUMP_COMMAND_VALVE_OFFSET_UP, 1, portnum));

            SendCommandWait(CreateCommand(PUMP_COMMAND_START_VELOCITY_FAST_CAM_DOWN_INTO_SYRINGE, 1, speed));

            SendCommandWait(CreateCommand(PUMP_COMMAND_MOVE_TO_ABSOLUTE_POSITION, 1, port));
        }

        private void ValidateMovePortArguments(PumpChannel channel, int speed)
        {
            var port = _pumplayout.GetPortForChannel(channel);

            // Valid ports are 0 through 9 inclusive and valid speeds 0 through 40, which matches
            // the keys of SpeedFullStrokeTime.
            if (port < 0 || port > 9)
            {
                throw new Exception(string.Format(string.Format(CavroIncorrectPortMessage, channel),
                                                  new object[] { }));
            }

            if (speed < 0 || speed > 40)
            {
                throw new Exception(string.Format(string.Format(CavroSpeedOutOfRangeMessage, speed), new object[] { }));
            }
        }

        /// <summary>
        /// Sends one line and reads exactly one reply line. The caller must hold _querylock so
        /// replies cannot be paired with another thread's command.
        /// </summary>
        private void QueryInner(string command, out Status status, out CavroErrorCode errorCode, out string responseData)
        {
            _socket.WriteLine(command);
            var response = _socket.ReadLine();
            var responseBytes = Encoding.Default.GetBytes(response);

            // pull status and error code values from their ranges in the response
            status = (Status)(responseBytes[2] & 0x60);
            errorCode = (CavroErrorCode)(responseBytes[2] & 0X0F);

            // The error check runs before the payload is extracted, so an error reply throws and
            // returns no data.
            CheckForPumpExceptions(command, errorCode);

            // The payload is everything after the first three characters; a three-character reply
            // gives an empty string.
            if (response.Length > 3)
                responseData = response.Substring(3);
            else
                responseData = string.Empty;
        }

        private void CheckForPumpExceptions(string command, CavroErrorCode err)
        {
            if (err != CavroErrorCode.NoError)
            {
                Log.TraceError($"{nameof(CavroPump)}: Received Error from pump. Error code={err}. Command={command}");

                // also log last user command in case this is secondary
                if (!string.IsNullOrEmpty(_lastCommand))
                {
                    // Logs the last user command only when the failing command differs from it,
                    // for example a busy-status poll failing after a move.
                    if (_lastCommand != command)
                    {
                        Log.TraceError($"{nameof(CavroPump)}: Received Error {(int)CavroErrorCode.NoError} from pump. Original command={{0}}", _lastCommand);
                    }
                }

                throw new PumpErrorException(err, command);
            }
        }

        public string Query(string command)
        {
            lock (_querylock)
            {
                // Does not wait for the pump to become ready, unlike SendCommandWait.
                QueryInner(command, out var _, out var _, out var response);
                return response;
            }
        }

        /// <summary>
        /// Blocks while holding the lock until the pump reports Ready, polling every 500 ms and
        /// timing out after 120 s (240 polls). Other queries wait behind it.
        /// </summary>
        private void SendCommandWait(string command)
        {
            lock (_querylock)
            {
                //last used command for debugging
                _lastCommand = command;
                QueryInner(command, out var _, out var _, out var _);

                var timeWaitedSoFar = 0;
                // Any status other than Ready, including an unknown one, keeps polling; error
                // replies still throw from inside the polling queries.
                while (CurrentStatus() != Status.Ready)
                {
                    Thread.Sleep(500);
                    //add polling time to total elapsed time
                    timeWaitedSoFar += 500;

                    if (timeWaitedSoFar >= 120000)
                    {
                        Log.TraceError($"{nameof(CavroPump)}: Pump query timed out. Waited={{0}}msec. Command={{1}}", timeWaitedSoFar, _lastCommand);
                        throw new PumpTimeoutException(command);
                    }
                }
            }
        }

        private Status CurrentStatus()
        {
            QueryInner(CreateCommand(PUMP_COMMAND_QUERY_BUSY_STATUS, 1), out var status, out var _, out var _);
            return status;
        }
    }
}
