using System;
using Prinera.Fluidics.Hardware;

namespace Prinera.Fluidics.Hardware
{
    /// <summary>
    /// Occurs when the pcr pump fails to return within a timeout period
    /// </summary>
    public class PumpTimeoutException : Exception
    {
        private readonly string _command;

        /// <summary>
        /// Creates a new <see cref="PumpTimeoutException"/>
        /// </summary>
        /// <param name="cmd">The command that was causing issues</param>
        public PumpTimeoutException(string cmd)
        {
            _command = cmd;
        }

        /// <summary>
        /// Command that was being executed when the pump timed out
        /// </summary>
        public string Command
        {
            get { return _command; }
        }
    }
}
