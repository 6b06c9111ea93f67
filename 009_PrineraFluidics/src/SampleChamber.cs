/*
 * Numbered sample chamber location built from a 0-based index. Index 0 gets name and ID "Sample
 * Chamber 1" and display name "Sample_Chamber_1". It serializes a version tag, the base data and
 * then the index.
 */
using System;
using Mango.Serialization;

namespace Prinera.Fluidics
{
    public class SampleChamber : Sample, IMangoSerializable
    {
        private SampleChamber() { } // for deserialization

        public SampleChamber(int index) : base(GetName(index), null, GetID(index), GetDisplayName(index)) {
            Index = index;
        }

        public int Index { get; private set; }

        private static string GetName(int idx) { return string.Format("Sample Chamber {0}", idx + 1); }
        private static string GetDisplayName(int idx) { return string.Format("Sample_Chamber_{0}", idx + 1); }
        private static string GetID(int idx) { return string.Format("Sample Chamber {0}", idx + 1); }

        public override void Serialize(Serializer ser) {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
            ser.Serialize(Index, "Index");
        }

        /// <summary>
        /// Reads in the order Serialize writes: version, base data, then Index. An unknown version
        /// throws only after the base data has been read.
        /// </summary>
        public override void Deserialize(Serializer ser) {
            int version = ser.Deserialize<int>("Version");

            base.Deserialize(ser);

            if (version == 1) {
                Index = ser.Deserialize<int>("Index");
            } else {
                throw SerializerUtilities.MakeBadVersionException(this, version, "SampleChamber.Deserialize");
            }
        }
    }
}
