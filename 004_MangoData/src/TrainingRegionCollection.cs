using System;
using Mango.Serialization;

namespace Mango.Data
{
    [MangoSerialization(SerializeAs = "TrainingRegionCollection")]
    public class TrainingRegionCollection : UserDrawnRegionCollection<TrainingRegion>, IMangoSerializable
    {
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            var version = ser.Deserialize<int>("Version");

            // The base fields are always read before the version is checked, so the reader stays
            // aligned even when the version turns out to be unsupported.
            base.Deserialize(ser);

            if (version != 1)
            {
                throw new ArgumentOutOfRangeException("Version", string.Format("Invalid serialization version: {0}", version));
            }
        }
    }
}
