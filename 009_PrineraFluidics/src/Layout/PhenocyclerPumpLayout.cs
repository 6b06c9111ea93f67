using Prinera.Fluidics.Hardware;
using FenteRia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Prinera.Fluidics.Layout
{
    /// <summary>
    /// Defines the layout of pumps to cannula on a given layout.
    /// </summary>
    public abstract class PhenocyclerPumpLayout
    {
        /// <summary>
        /// Convenience string for cannula, used in dialogs.
        /// </summary>
        public static string CANNULA_ID = "cannula";

        /// <summary>
        /// A dictionary of pump port names to the PumpChannel constant
        /// needed for dispense operations.
        /// </summary>
        protected Dictionary<PumpChannel, int> m_pumpchannelPorts;

        /// <summary>
        /// A dictionary of pump port names to the strings for the ports
        /// needed for dialogs steps.
        /// </summary>
        protected Dictionary<PumpChannel, string> m_portNamesForPresentation;

        /// <summary>
        /// The ports in the order they may be accessed as per display and use in the UI, e.g., a drop-down selection list.
        /// </summary>
        public List<int> PortsInAccessOrder { get; protected set; }

        /// <summary>
        /// The names of all of the dialog ports.
        /// This is used to ensure Dialog steps reference only available ports.
        /// </summary>
        /// <returns>
        /// A list of the available port names.
        /// </returns>
        public Dictionary<string, PumpChannel> AvailablePortNames
        {
            // A new dictionary is built on every read, so edits to the result do not affect the
            // layout.
            get
            {
                var tmpDict = new Dictionary<string, PumpChannel>();
                foreach (var channel in m_pumpchannelPorts)
                {
                    // Keys look like "Port water (5)"; two channels with the same display name and
                    // port would make Add throw ArgumentException.
                    tmpDict.Add(string.Format("Port {0} ({1})", this.PortNameForChannel(channel.Key), this.GetPortForChannel(channel.Key)), channel.Key);
                }
                return tmpDict;
            }
        }

        /// <summary>
        /// Gets the port number for a given pump channel.
        /// </summary>
        /// <param name="channel">a pump channel</param>
        /// <returns>the port number</returns>
        public int GetPortForChannel( PumpChannel channel)
        {
            // Missing channels are logged instead of throwing, so callers must check for -1.
            if (m_pumpchannelPorts.Keys.Contains(channel))
            {
                return m_pumpchannelPorts[channel];
            }
            // The message is logged for any missing channel, not just a bad file.
            Log.TraceError("PCF - Bad configuration of pump ports in configuration file");
            return -1;
        }

        /// <summary>
        /// Gets a string version of a pump channel suitable for display in an error message or UI description.
        /// </summary>
        /// <param name="channel">a pump channel</param>
        /// <returns>a string containing a representation of a pump channel like "Sample chamber 1". </returns>
        private string PortNameForChannel(PumpChannel channel)
        {
            // A missing entry yields an empty display name, giving keys like "Port  (3)" in
            // AvailablePortNames.
            if (m_portNamesForPresentation.Keys.Contains(channel))
            {
                return m_portNamesForPresentation[channel];
            }
            Log.TraceError("PCF - Bad configuration of pump ports in configuration file");
            return string.Empty;
        }
    }
}
