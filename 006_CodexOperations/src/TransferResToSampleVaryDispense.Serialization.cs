using System.Collections.Generic;
using System.Linq;
using Prinera.Fluidics;
using Mango.Serialization;

namespace CodexOperations
{
    public partial class TransferResToSampleVaryDispense
    {
        /// <summary>Used by deserialization; the fields come from the file.</summary>
        private TransferResToSampleVaryDispense() { }

        /// <summary>Tag of this step in the log.</summary>
        private static readonly string miz_name = nameof(TransferResToSampleVaryDispense);

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
            ser.Serialize(mr_reservoir, "Reservoir");
            ser.Serialize(mm_drawUlPerSec, "DrawSpeed");
            ser.Serialize(mm_drawWaitMs, "DrawWait");
            ser.Serialize(mm_dispenseUlPerSec, "DispenseSpeed");
            // The serializer has no tuples: the steps go as their volumes and their waits.
            ser.Serialize(m_multipDispense.Select(s => s.Item1).ToList(), "DispenseUl");
            ser.Serialize(m_multipDispense.Select(s => s.Item2).ToList(), "DispenseWaitMs");
            ser.Serialize(mr_sampleChamber, "SampleChamber");
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            base.Deserialize(ser);
            if (version != 1)
            {
                throw SerializerUtilities.MakeBadVersionException(this, version, nameof(TransferResToSampleVaryDispense));
            }
            mr_reservoir = ser.Deserialize<Well>("Reservoir");
            mm_drawUlPerSec = ser.Deserialize<int>("DrawSpeed");
            mm_drawWaitMs = ser.Deserialize<int>("DrawWait");
            mm_dispenseUlPerSec = ser.Deserialize<int>("DispenseSpeed");
            List<int> volumes = ser.Deserialize<List<int>>("DispenseUl");
            m_multipDispense = volumes.Zip(ser.Deserialize<List<int>>("DispenseWaitMs"), (ul, ms) => (ul, ms)).ToList();
            mr_sampleChamber = ser.Deserialize<SampleChamber>("SampleChamber");
        }
    }
}
