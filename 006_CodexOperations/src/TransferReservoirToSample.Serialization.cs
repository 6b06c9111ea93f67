using Prinera.Fluidics;
using Mango.Serialization;

namespace CodexOperations
{
    public partial class TransferReservoirToSample
    {
        /// <summary>
        /// Transfer with no wait between the dispenses.
        /// </summary>
        public TransferReservoirToSample(IInstrument instrument, string taskName, string taskDesc, Well reservoirWell, int drawAmountUl, int dispenseAmountUl, int numDispenses,
            SampleChamber sampleChamber)
            : this(instrument, taskName, taskDesc, reservoirWell, drawAmountUl, dispenseAmountUl, numDispenses, 0, sampleChamber)
        {
        }

        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferReservoirToSample() { }

        /// <summary>Tag of this step in the log.</summary>
        private static readonly string miz_name = nameof(TransferReservoirToSample);

        private const int CURRENT_VERSION = 1;

        public override void Serialize(Serializer ser)
        {
            // The version goes first so Deserialize can reject an unknown layout before reading members.
            ser.Serialize(CURRENT_VERSION, "Version");
            base.Serialize(ser);
            ser.Serialize(mr_reservoir, "Reservoir");
            ser.Serialize(mm_drawUlPerSec, "DrawSpeed");
            ser.Serialize(mm_drawWaitMs, "DrawWait");
            ser.Serialize(mm_dispenseNumTimes, "NumDispenses");
            ser.Serialize(mm_dispenseUlPerSec, "DispenseSpeed");
            ser.Serialize(mm_dispenseWaitMs, "DispenseWait");
            ser.Serialize(mr_sampleChamber, "SampleChamber");
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            base.Deserialize(ser);
            if (version == CURRENT_VERSION)
            {
                mr_reservoir = ser.Deserialize<Well>("Reservoir");
                mm_drawUlPerSec = ser.Deserialize<int>("DrawSpeed");
                mm_drawWaitMs = ser.Deserialize<int>("DrawWait");
                mm_dispenseNumTimes = ser.Deserialize<int>("NumDispenses");
                mm_dispenseUlPerSec = ser.Deserialize<int>("DispenseSpeed");
                mm_dispenseWaitMs = ser.Deserialize<int>("DispenseWait");
                mr_sampleChamber = ser.Deserialize<SampleChamber>("SampleChamber");
            }
            else
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, nameof(TransferReservoirToSample));
            }
        }
    }
}
