using System;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// A list of RegionWrappers that also carry a Dendogram -- the dendogram matches hierarchical tags seperated by dots (e.g. TUBULAR.NORMAL)
    /// to the cell compartments
    /// </summary>
    [MangoSerializationAttribute(SerializeAs = "CountObjectRegionCollection")]
    public class CountObjectRegionCollection : CellCompartmentCollection
    {
    #region Serializer
        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");

            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            // The version must be read before the base data because Serialize writes it first.
            int version = ser.Deserialize<int>("Version");

            base.Deserialize(ser);

            // The check comes after the base has read its data, so a bad version throws only once
            // the base has consumed the stream.
            if (version != 1)
                throw new ArgumentOutOfRangeException("Version", string.Format("Unrecognized serialization version {0}", version));
        }
    #endregion
    }
}
