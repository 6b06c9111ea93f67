using System;
using System.Diagnostics.CodeAnalysis;
using System.IO.Ports;
using FenteRia;
using Dralaren.Acquisition;

namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// Class <c>Peripherals</c> is a dynamically linked library of the Peripherals class used by the pcr
    /// instrument to connect to and control the Peripherals board.
    /// </summary>
    internal partial class Peripherals : CommandBase, IFluidicsDevice, IDisposable
    {
        private SerialPort _socket;
        /// <summary>
        /// Static lock, so every Peripherals instance shares it, including instances on different
        /// ports.
        /// </summary>
        private static readonly object Syncroot = new object();

        /// <summary>
        /// Indexed as [output channel, state]; SelectChannel uses it to map each state to an output
        /// level.
        /// </summary>
        private readonly OutputLevel[,] _levels;

        /// <summary>
        /// Connect to the Peripherals board
        /// </summary>
        /// <param name="port">Serial port for talking to the peripherals board</param>
        public void Connect(string port)
        {
            // 115200 baud with 1-second timeouts, much shorter than the pump's 5 seconds.
            _socket = new SerialPort(port, 115200)
            {
                NewLine = NewLine,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One,
                Handshake = Handshake.None,
                WriteTimeout = 1000,
                ReadTimeout = 1000
            };
            SerialPortHelpers.OpenSafely(_socket);
            Log.TraceInformation("Successfully connected to CYVIREL digital interface");
        }

        /// <summary>
        /// Initialize the CYVIREL Peripherals board
        /// </summary>
        public void Initialize()
        {
            // Set averaging time of 32ms, allowing us to poll at ~30Hz over serial
            SetAveraging(Averaging.Average32Ms);
        }

        /// <summary>
        /// called when illumination system is shutting down
        /// </summary>
        public void Shutdown()
        {
        }

        /// <summary>
        /// Disconnect from the Peripherals board
        /// </summary>
        public void Disconnect()
        {
            var socket = _socket;
            // Does nothing when never connected; the port object is kept until Dispose.
            if (socket == null) return;
            SerialPortHelpers.CloseSafely(socket);
        }

        /// <summary>
        /// Return the firmware version running on the CYVIREL Hyperspectral Digital Interface
        /// </summary>
        public string GetFirmwareVersion()
        {
            return SendQuery(PeripheralCommands.FirmwareRevision);
        }

        /// <summary>
        /// Read the supplied Analog Input channel (0-7)
        /// </summary>
        /// <param name="channel">Analog Input channel</param>
        /// <returns>Analog Input channel value</returns>
        public ushort ReadSignal(AnalogInputChannel channel)
        {
            // Reads all eight lines, then parses one. A non-numeric line or a value above 65535
            // throws.
            return ushort.Parse(ReadAllAnalogInputSignals()[(int)channel]);
        }

        /// <summary>
        /// Read the supplied Digital Input channel (0-5)
        /// </summary>
        /// <param name="channel">Digital Input channel</param>
        /// <returns>Digital Input state</returns>
        public DigitalInputState GetDigitalInput(DigitalInputChannel channel)
        {
            const DigitalInputState high = DigitalInputState.High;
            const DigitalInputState low = DigitalInputState.Low;
            // Channels 0 through 5 are valid; the check runs before the board is queried.
            if ((int)channel >= 6)
                throw new Exception("The digital input for the given index doesn't exist.");

            var result = SendQuery(PeripheralCommands.DigitalIn);

            // Any set bit counts as High. A reply that cannot be parsed gives 0 from
            // GetChannelFromByte, so it reads as Low.
            return GetChannelFromByte(result, (int)channel) > 0 ? high : low;
        }

        public int GetLeakSensorState()
        {
            return ReadLeakSensor();
        }

        /// <summary>
        /// Select or deselect a digital output channel (Valve2-5, LED1)
        /// </summary>
        public void SelectChannel(DigitalOutputChannel channel, State chStatus)
        {
            // Throws IndexOutOfRangeException when the channel or state is outside the bounds of
            // _levels.
            SetOutput((byte) channel, _levels[(int)channel, (int)chStatus]);
        }

        /// <summary>
        /// Set the board's averaging time for inputs. Minimum averaging time is 16ms.
        /// </summary>
        public void SetAveraging(Averaging avgTime)
        {
            SendCommand(CreateCommand(PeripheralCommands.Averaging, (int)avgTime));
        }

        /// <summary>
        /// Disposes of the serial port
        /// </summary>
        public void Dispose()
        {
            if (_socket == null) return;
            _socket.Dispose();
            _socket = null;
        }

        internal void SendCommand(string command)
        {
            lock (Syncroot)
            {
                // Write does not add NewLine, so command strings must carry their own terminator.
                _socket.Write(command);
            }
        }

        internal string SendQuery(string query)
        {
            lock (Syncroot)
            {
                // Write and ReadLine happen under the same lock, so concurrent callers cannot take
                // each other's replies.
                _socket.Write(query);
                return _socket.ReadLine();
            }
        }

        /// <summary>
        /// Get the board's current leak sensor counts
        /// </summary>
        /// <returns>Number representing leak level</returns>
        // Making this a property is semantically incorrect 
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Performance", "CA1024:Use properties where appropriate")]
        private int ReadLeakSensor()
        {
            int counts;
            var reply = SendQuery(PeripheralCommands.LeakSensorIn);

            // A non-numeric reply throws instead of returning a misleading count.
            if (!int.TryParse(reply, out counts))
                throw new Exception("Leak sensor read failure.");

            return counts;
        }

        private void SetOutput(byte channel, OutputLevel level)
        {
            // Channels 0 through 5 are valid; higher values throw before anything is sent.
            if (channel >= 6)
                throw new Exception("The valve associated with the controller doesn't exist.");

            if (level == OutputLevel.High)
            {
                SendCommand(CreateCommand(PeripheralCommands.DigitalOut, channel, 1));
            }
            else
            {
                SendCommand(CreateCommand(PeripheralCommands.DigitalOut, channel, 0));
            }
        }

        /// <summary>
        /// Helper function to get byte from response of supplied digital input channel
        /// </summary>
        /// <param name="response">response to the digital input request</param>
        /// <param name="channel">digital input channel number</param>
        /// <returns></returns>
        [SuppressMessage("ReSharper", "NotResolvedInText")]
        private byte GetChannelFromByte(string response, int channel)
        {
            try
            {
                // Only the first token before a carriage return or space is treated as the bit
                // mask.
                var resp = response.Split(new[] { '\r', ' ' });

                // pull out digit value
                return (byte)(int.Parse(resp[0]) & (1 << channel));
            }
            catch (Exception)
            {
                return 0;
            }
        }

        private string[] ReadAllAnalogInputSignals()
        {
            var aidata = new string[8];

            lock (Syncroot)
            {
                //write read period,read unfiltered A/D values
                _socket.Write(PeripheralCommands.AnalogIn);
                for (var i = 0; i < 8; i++)
                    aidata[i] = _socket.ReadLine();
            }

            return aidata;
        }
    }
}
