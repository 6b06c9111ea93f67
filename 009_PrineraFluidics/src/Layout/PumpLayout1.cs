using Prinera.Fluidics.Hardware;
using System.Collections.Generic;

namespace Prinera.Fluidics.Layout
{
    /// <summary>
    /// Layout of pumps to cannula for stand, mini-neo, and first MCD prototype.
    /// </summary>
    public class PumpLayout1 : PhenocyclerPumpLayout
    {
        /// <summary>
        /// Constructs a new instancce of this class.
        /// </summary>
        public PumpLayout1()
        {
            // Ports 4 and 6-8 are not mapped in this layout; GetPortForChannel returns -1 for any
            // other channel.
            m_pumpchannelPorts = new Dictionary<PumpChannel, int>() {
                { PumpChannel.Cannula, 1 },
                { PumpChannel.DmsoBottle, 2 },
                { PumpChannel.AC1BufferBottle, 3 },
                { PumpChannel.WaterBottle, 5 },
                { PumpChannel.SampleChamber1, 9 }
            };
            // Must hold the same keys as m_pumpchannelPorts, or AvailablePortNames shows empty
            // names.
            m_portNamesForPresentation = new Dictionary<PumpChannel, string>() {
                { PumpChannel.Cannula, "cannula" },
                { PumpChannel.DmsoBottle, "DMSO" },
                { PumpChannel.AC1BufferBottle, "buffer" },
                { PumpChannel.WaterBottle, "water" },
                { PumpChannel.SampleChamber1, "sample" }
            };
            // The sample port 9 comes first in the UI order, ahead of the numerically lower ports.
            PortsInAccessOrder = new List<int>() { 9, 1, 2, 3, 5 };
        }
    }
}
