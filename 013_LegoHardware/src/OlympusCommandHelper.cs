using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using FenteRia;
using Mango.Data;
using Scanner.Hardware;
using Lego.Hardware.Communication;

namespace Lego.Hardware {

    /// <summary>
    /// Olympus expected format commands
    /// Receives from Olympus: Query=<VALUE>, Acknowledgement=+, Error=<Error_String>, Parse Error=x
    /// Transmits to Olympus: Query=?, Non-Query=<VALUE>.  First char is command and following chars are operators
    /// </summary>
    public class OlympusCommandException : Exception {
        /// <summary>
        /// Initializes a new instance of the <see cref="OlympusCommandException"/> class.
        /// </summary>
        public OlympusCommandException(string command, string reply) {
            Command = command;
            Reply = reply;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OlympusCommandException"/> class.
        /// </summary>
        public OlympusCommandException(string command, string reply, string message)
            : base(message) {
            Command = command;
            Reply = reply;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OlympusCommandException"/> class.
        /// </summary>
        public OlympusCommandException(string command, string reply, string message,
            Exception innerException)
            : base(message, innerException) {
            Command = command;
            Reply = reply;
        }

        /// <summary>
        /// The command that was sent to the Olympus
        /// </summary>
        public string Command { get; private set; }

        /// <summary>
        /// The reply that the Olympus sent back
        /// </summary>
        public string Reply { get; private set; }
    }

    public partial class OlympusCommandHelper {
        #region Command Constants
        // DO NOT CHANGE THESE (strings.)
        // Unless you want to break compatibilty with the DSP code
        protected const string ObjectiveEnableNotificationsKey = "SNDOB"; // Mode IM
        /// <summary>
        /// The strings below are sent to and matched against the controller exactly as written.
        /// </summary>
        protected const string ObjectiveNotificationKey = "OBM"; // Mode IM
        protected const string ObjectiveKey = "OB"; // Mode AM

        protected const string FilterEnableNotificationsKey = "SNDMU"; // Mode IM
        protected const string FilterNotificationKey = "MUM"; // Mode IM
        protected const string FilterKey = "MU"; // Mode AM

        protected const string ShutterKey = "ESH"; // Mode IM
        protected const string KeypadEnableKey = "EN"; // Mode IM
        protected const string ImagingModeKey = "OMSEQ"; // Mode IM
        protected const string ImagingModeQueryKey = "OM"; // Mode IM
        protected const string ShutterModeKey = "SHM"; // Mode AM

        protected const string RemoteEnableKey = "L"; // Mode IM
        protected const string VersionKey = "V"; // Mode AM

        protected const string InitKey = "INIT";

        protected const string QueryKey = "?";
        protected const string AcknowledgmentKey = "+";
        protected const string ErrorKey = "!,E";
        protected const string ParseErrorKey = "x\r";
        protected const string BusyErrorKey = ",!E010185923";
        protected const string NestingErrorKey = "!,E01010110";
        protected const string ON = "ON";
        protected const string OFF = "OFF";
        protected const string NAME = "UCBM controller";
        #endregion
        #region Members
        /// <summary>
        /// The Connection to send commands
        /// </summary>
        protected DspController m_dspConnection;
        #endregion
        #region Constants
        /// <summary>
        /// The amount of milliseconds to wait for hardware to update (imaging mode,
        /// filter, DIC, etc.) before setting a parameter that differs from its current value
        /// </summary>
        protected const int WaitMsForHwUpdate = 750;

		/// <summary>
		/// The amount of milliseconds to wait before resending a command that the hardware
		/// could not parse or was too busy to handle
		/// </summary>
		int lcl_WaitMsForHwUpdate = 10; 

        /// <summary>
        /// One first attempt plus up to three resends triggered by the reply, then one last attempt
        /// after the long wait.
        /// </summary>
        int RetriesLimit {
            get { return 3; }
        }

		/// <summary>
		/// -2 means no shutter index has been recorded.
		/// </summary>
		protected int m_lastShutterIndex = -2;
		#endregion
		#region Constructor
		public OlympusCommandHelper() { }
        #endregion
        #region Command Constructing
        /// <summary>
        /// Sends a command into the DSP thread and waits for a reply.
        /// </summary>
        protected void SetParameter(string parKey, params object[] arguments) {
            // The lock on this instance keeps the command and reply of one exchange from
            // interleaving with another thread's exchange.
            lock(this) {
                string msg = MakeCommandString(parKey, arguments);
                int retries = 0; // Number of times a command has been resent
                while(retries <= RetriesLimit) {
                    string reply = DoCommand(msg);

                    // A success reply must contain the text built from FormatComplete with 1 and
                    // the key.
                    string acknowledge = String.Format(FormatComplete, 1, parKey);
                    if (!reply.Contains(acknowledge)) {
                        string strMsgLog = "\n--Command Failed: " + msg.Replace("\r", string.Empty)
                            + "\n               Expected: " + acknowledge
                            + "\n               Response: " + reply.Replace("\r", string.Empty) + "\n\n";
                        FenteRia.Log.TraceError(strMsgLog);
                        // A reply containing any "x" counts as a parse error. It is resent after a
                        // 10 ms pause.
                        if (ShouldResend(reply) || SendWhenBusy(reply)) {
                            // Once the resends are used up, a resendable reply goes on to the
                            // long wait below.
                            if (retries < RetriesLimit) {
                                FenteRia.Log.TraceDebug("Will Wait for hw to update...");
                                Thread.Sleep(lcl_WaitMsForHwUpdate);
                                ++retries;
                                continue;
                            }
                        }

                        // Other failures, and a resendable error that outlasts the loop, end here.
                        // There is one resend after 10 s, and if that fails the first failure text
                        // is thrown.
                        int wait = 10000;
                        const int secOrSeconds = 1000;
                        FenteRia.Log.TraceDebug("MakeMeFasterNow: " + msg.Replace("\r", string.Empty) + " != "
                            + String.Format("28 chars, w/terminator character-->SEND FW CMMD agn: {0} sec. ...", wait / secOrSeconds));
                        // ... but first wait for hardware (wait 10 seconds)
                        Thread.Sleep(wait);
                        // Then send the command again
                        reply = DoCommand(msg);

                        //If came back fine, break 
                        if (reply.Contains(acknowledge)) break;
                        // Otherwise print an error, and throw the exception
                        FenteRia.Log.TraceError("Final Attempt Status: " + msg.Replace("\r", string.Empty)
                            + " != 28 chars, w/terminator character--->" + acknowledge
                            + "\n               Response: " + reply.Replace("\r", string.Empty) + "\n\n");
                        throw new OlympusCommandException(msg, reply, strMsgLog);
                    }
                    // An acknowledged reply leaves the loop.
                    break;  // Success! Break the loop
                }
            }
        }

        private bool ShouldResend(string reply) {
            return reply.Contains("x");
        }

        private bool SendWhenBusy(string reply) {
            return reply.Contains("!,E010185923");
        }

        /// <summary>
        /// Sends a query into the DSP thread and waits for a reply.
        /// </summary>
        protected IEnumerable<int> QueryParameter(string parKey) {
            // The parse is deferred: int.Parse runs only when the caller enumerates, which happens
            // outside the lock. An acknowledged-only reply yields an empty string, and that throws
            // FormatException.
            return QueryParameterRaw(parKey).Select(int.Parse);
        }

        /// <summary>
        /// Attempts to query a parameter and read it as a single integer, returning <c>null</c> if the value cannot be
        /// read for any reason. A relatively narrow range of exceptions are caught internally (when parsing the
        /// response), so you should expect this method to throw if there are problems with the DspController
        /// itself.
        /// </summary>
        /// <param name="parKey">Command to send, e.g. "MU?" to query the active filter wheel position</param>
        /// <returns>The parameter value as an integer, or null</returns>
        protected int? TryQuerySingleParameter(string parKey) {
            try {
                // An empty or non-numeric first value becomes null. An ArgumentException from an
                // unmatched reply still propagates.
                return QueryParameter(parKey).First();
            } catch (FormatException) {
                return null;
            }
        }

        /// <summary>
        /// Sends a query into the DSP thread and waits for a reply. The reply is parsed into strings
        /// using its commas.
        /// </summary>
        /// <param name="parKey">Command to send, e.g. "MU?" to query the active filter wheel position</param>
        /// <returns>A reply of comma separated values from the dsp matching the query</returns>
        protected IEnumerable<string> QueryParameterRaw(string parKey) {
            lock (this) {
                string reply = DoCommand(MakeQueryString(parKey));

                return GetValueStrings(reply, parKey);
            }
        }

        /// <summary>
        /// Parse all of the values following the 'parKey,' in the message string
        /// NOTE: if the value itself is of `key=value` form, then this must return the entire string
        /// </summary>
        /// <param name="msg">message dsp gives</param>
        /// <param name="key">location marker in msg</param>
        /// <returns>all strings in value string (parses commas also)</returns>
        protected IEnumerable<string> GetValueStrings(string msg, string key) {
            // First, make sure that the command was acknowledged
            string acknowledgeKey = key + AcknowledgmentKey;
            // The acknowledgement is matched literally ("+" would otherwise let "MU=3" pass as "MU+").
            if (Regex.IsMatch(msg, Regex.Escape(acknowledgeKey))) { return new[] { string.Empty }; }

            // Then parse out the value string
            string valSeek = key + ValueMarker + "([^\r\n]*)";
            Match valString = Regex.Match(msg, valSeek);
            // Group 1 (the text after the ValueMarker, up to the reply's terminator) is split on
            // commas. The split always returns at least one element.
            if (valString.Success) { return valString.Groups[1].Value.Split(','); }

            // Throw an exception if the information can't be found
            throw new ArgumentException(String.Format(ErrorMessge, ErrorKey, msg));
        }
        #endregion
        #region OlympusCommand Support
        /// <summary>
        /// Constructs a command string for a command for the specified parameter with the provided argument array
        /// NOTE: commands may be declared params, leaving 0 in the array.  This generalizes to other commands w/and w/o '='
        /// </summary>
        /// <param name="key">the key of the command</param>
        /// <param name="values">the values to be associated with the command</param>
        /// <returns>the ascii encoded command</returns>
        protected string MakeCommandString(string key, params object[] values) {
            string command;

            // Comma delimit and concat the values onto the key
            if (!values.IsNullOrEmpty()) {
                // Values are joined by commas. Example: key "MU" with value 3 gives the key,
                // ValueMarker and "3", then "\r".
                command = key + ValueMarker + values.Select(e => e.ToString()).Aggregate(String.Empty, (s, s1) => s + s1 + ',').TrimEnd(',');
            } else {
                command = key;
            }

            // Return the terminated string
            return AddTerminatorAscii(command);
        }

        /// <summary>
        /// /r gets appended to all of the commands to separate the stream into individual commands
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        string AddTerminatorAscii(string s) {
            string CRN = "\r";
            return s + CRN;
        }
        /// <summary>
        /// Constructs a command string for a query into the Olympus system.  Simply ends with a '?'.
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        protected string MakeQueryString(string key) {
            const string DoTermination = "1";
            const string QMark = "?";
            // Example: "MU" becomes "MU?1\r".
            return AddTerminatorAscii(key + QMark + DoTermination);
        }

        /// <summary>
        /// Sends an arbitary command to the dsp to do, synchronized 
        /// </summary>
        /// <param name="cmd">the message to send</param>
        /// <returns></returns>
        protected string DoCommand(string cmd)
        {
            Log.TraceDebug("DoCommand:  {0}", cmd.Replace("\r", string.Empty));
            var cmdasint = cmd.ToList();

            // Commands are padded with NUL characters to 28 characters. A longer command is sent
            // unpadded.
            while (cmdasint.Count < 28) { cmdasint.Add(Convert.ToChar(0)); }
            // Synchronously sends instructions to the DSP
            var sendData = ReplyHelper.AsWordArray(Encoding.UTF8.GetBytes(cmdasint.ToArray()));
            var replyData = m_dspConnection.ShovelUCBMCommand(sendData);
            char lastchar = '\n';
            List<byte> replyDataResponseBytes = new List<byte>();
            foreach (var replyWord in replyData)
            {
                replyDataResponseBytes.AddRange(BitConverter.GetBytes(replyWord));
            }
            List<char> replyString = new List<char>();
            // Each byte is mapped to a char and reading stops after the first line feed. Without a
            // line feed, every returned byte, padding included, ends up in the string.
            foreach (var element in replyDataResponseBytes)
            {
                replyString.Add(Convert.ToChar(element));
                if (element.Equals(Convert.ToByte(lastchar))) break;
            }

            var replyDataAsString = new string(replyString.ToArray());
            Log.TraceDebug("Response: {0}", replyDataAsString.Replace("\r", string.Empty));

            return replyDataAsString;
        }

        /// <summary>
        /// Only sets the parameter in the DSP if it's currently something else. The motivation behind doing this
        /// is that for the DicWheel parameter, it appears as if the dsp's image processing routine disrupts
        /// the communications with the olympus, so don't reset it when it's already in the correct state.
        /// </summary>
        /// <param name="queryKey"></param>
        /// <param name="key"></param>
        /// <param name="desiredValue"></param>
        /// <param name="description"></param>
        protected void SetParameterOnlyIfDifferent(string queryKey, string key, string desiredValue, string description) {
            // Only the first returned value is compared, as a string.
            if (QueryParameterRaw(queryKey).First() == desiredValue) { return; }

            // The pause gives the hardware time to settle before a value that differs is written.
            Thread.Sleep(WaitMsForHwUpdate);
            SetParameter(key, desiredValue);

            // The value is read back after setting and throws if it does not match, even when the
            // command was acknowledged.
            if (QueryParameterRaw(queryKey).First() != desiredValue) {
                throw new Exception(String.Format(parameterBaloneyError, description, desiredValue, queryKey));
            }
        }
        #endregion
    }
}
