/*
 * Stores class object regions as a region collection whose serialized form is a version 1 marker
 * followed by the base collection data. Deserialize reads the base data before rejecting any other
 * version.
 */
namespace Mango.Data
{
    using Mango.Serialization;
    using System;

    [MangoSerializationAttribute(SerializeAs="ClassObjectRegionCollection")]
    public class ClassObjectRegionCollection : RegionCollection<ClassObjectRegion>, IMangoSerializable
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
