/*
 * Extends a cell compartment with a skeleton region and an enclosure percentage. Its serialized
 * form nests the base compartment record, with that record's own version marker, between this
 * class's version marker and the two extra fields. Serialize and Deserialize must keep that order.
 */
namespace Mango.Data
{
    using Mango.Serialization;
    using System;

    [MangoSerializationAttribute(SerializeAs="CellMembraneRegion")]
    public partial class CellMembraneRegion : CellCompartment, IMangoSerializable
    {
        private int m_percentEnclosure;
        private Region m_skeleton;

        public CellMembraneRegion(Region r, int objectNumber, CellCompartment.CompartmentType type, bool valid, Region skeleton, int percentEnclosure) : base(r, objectNumber, type, valid)
        {
            this.m_skeleton = skeleton;
            // Stored as given; the constructor does not check its range.
            this.m_percentEnclosure = percentEnclosure;
        }

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            base.Serialize(ser);
            ser.Serialize(this.m_skeleton, "m_skeleton");
            ser.Serialize(this.m_percentEnclosure, "m_percentEnclosure");
        }

        public override void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            base.Deserialize(ser);
            if (version != 1)
            {
                // The base compartment data has already been read by the time an unsupported
                // version is rejected here.
                throw new ArgumentOutOfRangeException("version");
            }
            this.m_skeleton = ser.Deserialize<Region>("m_skeleton");
            this.m_percentEnclosure = ser.Deserialize<int>("m_percentEnclosure");
        }

        public Region Skeleton
        {
            get
            {
                return this.m_skeleton;
            }
        }

        public int PercentEnclosure
        {
            get
            {
                return this.m_percentEnclosure;
            }
        }
    }
}
