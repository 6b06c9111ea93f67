using System;
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// Occurs when the pcr pump returns anything but NoError
    /// </summary>
    public class PumpErrorException : Exception
    {
        /// <summary>
        /// Kept so callers can react to the specific pump error code without parsing the message.
        /// </summary>
        private readonly CavroErrorCode _errorCode;
        private readonly string _command;

        /// <summary>
        /// Creates a new <see cref="PumpErrorException"/>
        /// </summary>
        /// <param name="errorCode">The pcr pump error code</param>
        /// <param name="command">The command that was attempting to be sent</param>
        public PumpErrorException(CavroErrorCode errorCode, string command)
        {
            _errorCode = errorCode;
            _command = command;
        }

        /// <summary>
        /// Cavro pump error code
        /// </summary>
        public CavroErrorCode ErrorCode
        {
            get { return _errorCode; }
        }

        /// <summary>
        /// Command that was being executed when the pump returned the error
        /// </summary>
        public string Command
        {
            get { return _command; }
        }
    }
}
