/*
 * Wires eight pump channels to ports 1 through 8, each with a display name. The base class reads
 * both dictionaries, so a channel must appear in each. A channel that is absent from them, such as
 * DmsoBottle here, makes GetPortForChannel log an error and return -1.
 */
using Prinera.Fluidics.Hardware;
using System.Collections.Generic;

namespace Prinera.Fluidics.Layout
{
    /// <summary>
    /// Layout of pumps to cannula for K3.
    /// </summary>
    public class PumpLayout2 : PhenocyclerPumpLayout
    {
        /// <summary>
        /// Constructs a new instance of this class.
        /// </summary>
        public PumpLayout2()
        {
            // Each channel gets its own port. AvailablePortNames joins this map with the name map
            // below, so SampleChamber2 becomes the key "Port sample 2 (2)".
            m_pumpchannelPorts = new Dictionary<PumpChannel, int>() {
                { PumpChannel.ACDBufferBottle, 1 },
                { PumpChannel.SampleChamber2, 2 },
                { PumpChannel.Cannula, 3 },
                { PumpChannel.AC1BufferBottle, 4 },
                { PumpChannel.SampleChamber1, 5 },
                { PumpChannel.CAB1Bottle, 6 },
                { PumpChannel.CAB2Bottle, 7 },
                { PumpChannel.WaterBottle, 8 },
            };
            m_portNamesForPresentation = new Dictionary<PumpChannel, string>() {
                { PumpChannel.ACDBufferBottle, "ACD buffer" },
                { PumpChannel.SampleChamber2, "sample 2" },
                { PumpChannel.Cannula, "cannula" },
                { PumpChannel.AC1BufferBottle, "buffer" },
                { PumpChannel.SampleChamber1, "sample 1" },
                { PumpChannel.CAB1Bottle, "CAB 1" },
                { PumpChannel.CAB2Bottle, "CAB 2" },
                { PumpChannel.WaterBottle, "water" }
            };
            // Here the access order is plain ascending port number.
            PortsInAccessOrder = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8 };
        }
    }
}
