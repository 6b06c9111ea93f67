/*
 * Collection of classification regions whose serialized record carries a version 1 marker before
 * the user-drawn collection data. It is stored under the name given in its serialization
 * attribute, which differs from the class name.
 */
namespace Mango.Data
{
    using Mango.Serialization;
    using System;

    [MangoSerializationAttribute(SerializeAs="ManualClassificationRegionCollection")]
    public class ClassificationRegionCollection : UserDrawnRegionCollection<ClassificationRegion>, IMangoSerializable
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
