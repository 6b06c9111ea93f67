/*
 * Adds a version 1 marker ahead of the training region's serialized data. On reading, the marker
 * is taken first, and any other version is rejected after the base data is read.
 */
namespace Mango.Data
{
    using Mango.Serialization;
    using System;

    public partial class ClassificationRegion : TrainingRegion, IMangoSerializable
    {
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            base.Deserialize(ser);
            if (version != 1)
            {
                throw new ArgumentOutOfRangeException("Unsupported version: {0}.", string.Format("Unsupported version: {0}", version));
            }
        }
    }
}
