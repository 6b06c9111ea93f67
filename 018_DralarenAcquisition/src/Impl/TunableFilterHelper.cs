using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.IO.Ports;
using FenteRia;
using Mango.Data;

namespace Dralaren.Acquisition.Impl
{
    /// <summary>
    /// Provides helper methods for tunable filters
    /// </summary>
    public static class TunableFilterHelper
    {
        /// <summary>
        /// Baud rates for reading and all filter models except CYVIREL
        /// </summary>
        /// <remarks>Because these models always come from factory with baud rate 115200.</remarks>
        static int[] BaudRates4Wave = { 115200, 9600 };

        /// <summary>
        /// Try order for port discovery: the first rate that yields a readable busy reply wins, so
        /// 115200 is probed before 9600.
        /// </summary>
        public static IEnumerable<int> BaudRates { get { return BaudRates4Wave; } }

        #region CreateSerialPort

        /// <summary>
        /// Creates a port for a tunable filter device. 
        /// Sets read-timeout, write-timeout, new line character, parity check flag, number of data bits, number of stop bits, and data handshake protocol. 
        /// </summary>
        /// <param name="portName">Port name</param>
        /// <returns>A SerialPort object ready for initializing Baud Rate and opening communications</returns>
        public static SerialPort CreateSerialPort(this string portName, TunableFilter.Latency latency)
        {
            // construct with defaults for notification
            SerialPort port = new SerialPort(portName)
            {
                Parity = Parity.None, // these are actually the defaults
                DataBits = 8,
                StopBits = StopBits.One
            };
            // set the parameter we want control over
            port.ReadTimeout = (int)latency; // defaults to infinite if not set
            // Both timeouts come from the latency enum's integer value, so every read and write in
            // these helpers fails with TimeoutException after that many milliseconds instead of
            // hanging.
            port.WriteTimeout = (int)latency; // defaults to infinite if not set
            // set these for coding clarity only
            port.NewLine = "\r";
            // NewLine is a carriage return, so WriteLine terminates commands with CR and ReadLine
            // returns only once a CR arrives.
            port.Handshake = Handshake.None;

            return port;
        }

        #endregion CreateSerialPort

        /// <summary>
        /// Writes a command to a serial port, waits for an echo, returns echo string
        /// </summary>
        /// <param name="p">A tunable filter serial port</param>
        /// <param name="command">The command to write</param>
        /// <returns>A string representing the command echo</returns>
        public static string SendToPortAndGetEcho(this SerialPort p, string command)
        {
            // Only assigned when the reply matches the command exactly, so a returned value always
            // equals the command sent.
            String echo;

            try
            { 
                p.WriteLine(command);
            }
            catch (TimeoutException)
            {
                // A write timeout means the command did not go out; it is reported as a send
                // failure, separate from a missing reply.
                throw new TunableFilterException(TunableFilter.ErrorCode.SendFailed);
            }
            catch (InvalidOperationException)
            {
                // SerialPort throws InvalidOperationException when the port is closed, so it is
                // mapped to NotOpen.
                throw new TunableFilterException(TunableFilter.ErrorCode.NotOpen);
            }

            try
            {
                string resp = p.ReadLine();
                // Any reply other than an exact echo, including extra spaces or a prompt
                // character, counts as a communication failure.
                if (resp != command)
                {
                    throw new TunableFilterException(TunableFilter.ErrorCode.CommunicationFailed);
                }
                else
                {
                    echo = resp;
                }
            }
            catch (TimeoutException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.ReplyFailed);
            }
            catch (InvalidOperationException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.NotOpen);
            }

            return echo;
        }

        /// <summary>
        /// Reads exactly count bytes into buf from offset with no overall deadline; each byte waits
        /// up to the port's ReadTimeout, and a timeout leaves buf partly filled.
        /// </summary>
        public static void ReadBlocking(this SerialPort p, byte[] buf, int offset, int count)
        {
            for (int i = 0; i < count; ++i)
            {
                buf[offset + i] = (byte)p.ReadByte(); // will block
            }
        }

        /// <summary>
        /// Opens each listed port at its recorded baud rate, switches it to brief mode and reads
        /// identity; ports that fail with IOException or TunableFilterException are logged and left
        /// out, so the result may be shorter than the input.
        /// </summary>
        public static List<TunableFilterInfo> GetFilterList(IEnumerable<PortInfo> portList, TunableFilter.Latency latency)
        {
            SerialPort port = null;
            List<TunableFilterInfo> info = new List<TunableFilterInfo>();
            foreach (PortInfo pInfo in portList)
            {
                try
                {
                    port = CreateSerialPort(pInfo.PortName, latency);
                    port.BaudRate = pInfo.BaudRate;
                    port.OpenSafely();
                    port.SetBriefModeAndClearBuffer();
                    info.Add(port.GetIdentityInfo());
                }
                catch (System.IO.IOException ioe)
                {
                    Log.TraceInformation("Could not open {0} at {1}: {2}", pInfo.PortName, pInfo.BaudRate, ioe.Message);
                }
                catch (TunableFilterException tfe)
                {
                    Log.TraceInformation("Could not open {0} at {1}: {2}", pInfo.PortName, pInfo.BaudRate, tfe.Message);
                }
                finally
                {
                    // Runs on both success and failure, so the port is never left open whatever
                    // the outcome.
                    if (port != null && port.IsOpen)
                    {
                        port.CloseSafely();
                    }
                    // Cleared so a later iteration that fails inside CreateSerialPort does not
                    // close the previous port a second time.
                    port = null;
                }
            }
            return info;
        }

        /// <summary>
        /// Probes every OS serial port at each rate in BaudRates and records the first rate that
        /// gives a Busy or Ready reply; a port with no understood reply at any rate is omitted.
        /// </summary>
        public static List<PortInfo> GetResponsivePorts(TunableFilter.Latency latency)
        {
            SerialPort port;
            List<PortInfo> ports = new List<PortInfo>();
            foreach (string portName in SerialPort.GetPortNames())
            {
                port = portName.CreateSerialPort(latency);
                foreach (int baudRate in BaudRates)
                {
                    // Baud rate is set while the port is closed; the finally block below closes it
                    // after every attempt so the next rate can be applied.
                    port.BaudRate = baudRate; // an already open port will throw System.UnauthorizedAccessException: Access to the port 'COM5' is denied.
                    try
                    {
                        port.OpenSafely();
                        TunableFilter.BusyStatus stat = port.GetBusyStatus();
                        if (stat != TunableFilter.BusyStatus.Neither) // indicates match for baud rate and reading true
                        {                        
                            ports.Add(new PortInfo(portName, baudRate, stat == TunableFilter.BusyStatus.Busy));
                            // Stops trying further rates once one answers, so each port appears at
                            // most once.
                            break;
                        }
                    }
                    catch (System.IO.IOException ioe)
                    {
                        Log.TraceDebug("Could not open port {0}: {1}", port.PortName, ioe.Message);
                        // skip any ports that are busy/in-use
                    }
                    catch (System.Exception)
                    {
                        // will toss exceptions from using an already open port or one not available in the OS (i.e. "LPT2")
                    }
                    finally
                    {
                        if (port.IsOpen)
                        {
                            port.CloseSafely();
                        }
                    }
                }
            }
            return ports;
        }

        /// <summary>
        /// Expects the reply to 'V' to hold at least four numbers: item 0 and item 3 become
        /// integers, items 1 and 2 form the range. Fewer items throw IndexOutOfRangeException, not
        /// TunableFilterException.
        /// </summary>
        public static TunableFilterInfo GetIdentityInfo(this SerialPort p)
        {
            double[] r = p.QueryDoubles('V');
            return new TunableFilterInfo(p.PortName, (int)Math.Round(r[3]), (int)Math.Round(r[0]), new FenteRia.Range<float>((float)r[1], (float)r[2]));
        }

        public static string Query(this SerialPort p, char key)
        {
            String reply;
            
            // The query echo is consumed and checked here, so the next line read is the answer
            // itself.
            SendQuery(p, key);

            try
            {
                reply = p.ReadLine();
            }
            catch (TimeoutException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.ReplyFailed);
            }
            catch (InvalidOperationException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.NotOpen);
            }

            return reply;
        }

        public static void SendQuery(this SerialPort p, char key)
        {
            // With key 'V' the command sent is "/1?V".
            string query = String.Format("/1?{0}", key);
            p.SendToPortAndGetEcho(query);
        }

        public static IEnumerable<string> QueryItems(this SerialPort p, char key)
        {
            char[] separ = new char[] { ' ' };

            // The first space-separated token is dropped, and empty tokens from repeated spaces
            // are removed. For example "V 3 400 720 1" gives "3", "400", "720", "1".
            IEnumerable<string> items = p.Query(key).Split(separ).Skip(1);
            return items.Where(e => (e != String.Empty));
        }

        public static double[] QueryDoubles(this SerialPort p, char key)
        {
            double[] reply;
            try
            {
                IEnumerable<string> items = p.QueryItems(key);
                // Invariant culture makes "400.5" parse the same regardless of the machine's
                // regional settings.
                reply = items.Select(e => Double.Parse(e, CultureInfo.InvariantCulture)).ToArray();
            }
            catch (TunableFilterException)
            {
                // Rethrown unchanged so port errors keep their own code instead of becoming
                // GetParameterFailed.
                throw;
            }
            catch (ArgumentException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.GetParameterFailed);
            }
            catch (FormatException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.GetParameterFailed);
            }
            catch (OverflowException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.GetParameterFailed);
            }
            return reply;
        }

        public static int[] QueryInts(this SerialPort p, char key)
        {
            int[] reply;
            try
            {
                IEnumerable<string> items = p.QueryItems(key);
                // Parsed with the current culture, unlike QueryDoubles.
                reply = items.Select(e => Int32.Parse(e)).ToArray();
            }
            catch (TunableFilterException)
            {
                throw;
            }
            catch (ArgumentException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.GetParameterFailed);
            }
            catch (FormatException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.GetParameterFailed);
            }
            catch (OverflowException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.GetParameterFailed);
            }
            return reply;
        }

        /// <summary>
        /// The bare CR and its reply clear leftover data; a timeout here means nothing is answering
        /// on the port. The following three settings each return one line, which must be read so
        /// replies do not shift onto later commands.
        /// </summary>
        public static void SetBriefModeAndClearBuffer(this SerialPort port)
        {
            try
            {
                // discard reply error if too soon after previous use
                port.WriteLine(String.Empty);
                // The reply is read only to drain it; its content is not checked.
                string resp = port.ReadLine(); // assume this is key to clear buffer
            }
            catch (TimeoutException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.DeviceNotPresent);
            }

            // discard, assume echo and prompt is used for error checking
            try
            {
                port.WriteLine("/1f1"); // set menu to "Brief Mode"
                port.ReadLine(); // discard reply
                port.WriteLine("/1z0"); // set "Echo Off"
                port.ReadLine(); // discard reply
                port.WriteLine("/1@8"); // set "Old Excitation Mode", e.g. event: A(ccepted); response: >
                port.ReadLine(); // discard reply
            }
            catch (TimeoutException)
            {
                throw new TunableFilterException(TunableFilter.ErrorCode.SetParameterFailed);
            }
        }

        #region GetBusyStatus 

        /// <summary>
        /// Fetches the busy response from the port using a busy check query, converts it to a busy-status, and returns.
        /// </summary>
        /// <param name="port">The tunable filter port</param>
        /// <returns>One of three possible states, including a state for not understanding the response</returns>
        /// <exception cref="DeviceNotRespondingException">If there's been no response from a busy-check query.</exception>
        public static TunableFilter.BusyStatus GetBusyStatus(this SerialPort port)
        {
            // DeviceNotRespondingException from a missing or unexpected reply passes straight
            // through to the caller.
            char busy_response = port.GetBusyCheckReply();

            TunableFilter.BusyStatus busy = busy_response.ToStatus();

            if (busy == TunableFilter.BusyStatus.Neither)
            {
                Log.TraceInformation(String.Format("Got {0} at {1} but reply \"{2}\"({3}) was not understood.",
                    port.PortName, port.BaudRate, busy_response, (int)busy_response));
            }

            return busy;
        }

        /// <summary>
        /// Translates a busy response from the tunable filter device into a state that more easily specifies the documented "accepted" and "busy" states.
        /// </summary>
        /// <param name="busyResponse">An individual character received from a busy check query</param>
        /// <returns>Returns the best matching busy-state, or a "neither" state indicating no match found.</returns>
        public static TunableFilter.BusyStatus ToStatus(this char busyResponse)
        {
            // Only these two exact characters are recognized; anything else, including whitespace,
            // maps to Neither.
            if (busyResponse == '<')
            {
                return TunableFilter.BusyStatus.Busy;
            }
            else if (busyResponse == '>')
            {
                return TunableFilter.BusyStatus.Ready;
            }
            else
            {
                return TunableFilter.BusyStatus.Neither;
            }
        }

        /// <summary>
        /// Throws a basic device-not-responding exception if the status is "neither".
        /// </summary>
        /// <param name="stat">The busy status to validate</param>
        /// <exception cref="DeviceNotRespondingException"></exception>
        public static void ValidateBusyStatus(this TunableFilter.BusyStatus stat)
        {
            if (stat == TunableFilter.BusyStatus.Neither)
            {
                throw new DeviceNotRespondingException("Device response to communications test was not understood by the system.");
            }
        }

        /// <summary>
        /// Perform busy-check query and return char response.
        /// </summary>
        /// <param name="port">The tunable filter port</param>
        /// <returns>The busy/ready reply character</returns>
        /// <exception cref="DeviceNotRespondingException">If a query for the busy/ready reply does not get a reply through the port.</exception>
        public static char GetBusyCheckReply(this SerialPort port)
        {
            char resp;
            // ESC is sent as a bare character with no line terminator. The device is expected to
            // send ESC back, followed by one status character.
            string ESC = ((Char)27).ToString();
            try
            {
                port.Write(ESC); // write, no echo, return "idle", hardware devices only
            }
            catch (TimeoutException)
            {
                throw new DeviceNotRespondingException("Could not establish communications using busy-check query with the filter");
            }

            try
            {
                int reply = port.ReadChar();
                // A first character other than ESC means the device does not support this query.
                // It is reported as not responding rather than as Neither.
                if (reply != ESC[0])
                {
                    string ERR = String.Format("No response to busy-check query on {0} at {1}. Device may be a CYVIREL model.", port.PortName, port.BaudRate);
                    Log.TraceInformation(ERR);
                    throw new DeviceNotRespondingException(String.Format("No response from busy-check query (got {0}), device may be CYVIREL instrument", reply));
                }
                else
                {
                    // Only this second character is returned; any further bytes are left in the
                    // input buffer.
                    resp = (char)port.ReadChar(); // "<" is busy, ">" is ready
                }
            }
            catch (TimeoutException)
            {
                throw new DeviceNotRespondingException("No reply from busy-check ESC query");
            }

            return resp;
        }

        #endregion GetBusyStatus
    }
}
