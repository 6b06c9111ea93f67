/*
 * Represents one labelled cell compartment (nucleus, cytoplasm or membrane) as a region with an id
 * number, a type and a validity flag, and converts compartment types to and from localized display
 * names. GetPublicName and FromPublicName work as a pair through the string resources. Serialize
 * and Deserialize must write and read the same fields in the same order under version 1.
 */
namespace Mango.Data
{
    using Mango.Resources;
    using Mango.Serialization;
    using System;

    [MangoSerializationAttribute(SerializeAs="CellCompartment")]
    public class CellCompartment : RegionWrapper, IMangoSerializable
    {
        /// <summary>
        /// Starts true, so an instance made by the protected constructor reports valid until
        /// Deserialize overwrites it.
        /// </summary>
        private bool m_isValid = true;
        private CompartmentType m_type;

        public CellCompartment(Region r, int objectNumber, CompartmentType type, bool valid)
        {
            this.m_region = r;
            this.m_objectNumber = objectNumber;
            this.m_type = type;
            this.m_isValid = valid;
        }

        /// <summary>
        /// Leaves every field at its default: the type is Nucleus, the enum's zero value, and
        /// m_isValid is true.
        /// </summary>
        protected CellCompartment()
        {
        }

        public static string GetPublicName(CompartmentType cellObjectType)
        {
            switch (cellObjectType)
            {
                case CompartmentType.Nucleus:
                    return Strings.Get("CellCompartment_Nucleus");

                case CompartmentType.Cytoplasm:
                    return Strings.Get("CellCompartment_Cytoplasm");

                case CompartmentType.Membrane:
                    return Strings.Get("CellCompartment_Membrane");
            }
            // Reached only for a value outside the three named members, such as an integer cast to
            // CompartmentType.
            throw new ArgumentOutOfRangeException("cellObjectType", "CompartmentType::GetPublicName ERROR: unrecognized type")
;
        }

        public static CompartmentType FromPublicName(string name)
        {
            // Compares the given name with each type's localized name in declaration order, so the
            // first match wins; if nothing matches, an ArgumentException is thrown.
            foreach (CompartmentType type in Enum.GetValues(typeof(CompartmentType)))
            {
                if (NameHelpers.NamesMatch(name, GetPublicName(type)))
                {
                    return type;
                }
            }
            if (NameHelpers.NamesMatch(name, Strings.Get("CellCompartment_Nucleus")))
            {
                return CompartmentType.Nucleus;
            }
            throw new ArgumentException(string.Format("Unrecognized type: {0}", name));
        }

        public bool MatchesByLabel(CellCompartment rhs)
        {
            return (base.IdNumber == rhs.IdNumber);
        }

        public bool MatchesByType(CellCompartment rhs)
        {
            return (this.Type == rhs.Type);
        }

        public virtual void Serialize(Serializer ser)
        {
            // The version is written first, and the field order here must match Deserialize, which
            // rejects any version other than 1.
            ser.Serialize(1, "Version");
            ser.Serialize(this.m_objectNumber, "m_objectNumber");
            ser.Serialize(this.m_type, "m_type");
            ser.Serialize(this.m_region, "m_region");
            ser.Serialize(this.m_isValid, "m_isValid");
        }

        public static bool Validate(SnapshotVan van, CellCompartment region)
        {
            // Requires a non-null wrapper, region and snapshot, and a non-negative object number.
            return (((((region != null) && (region.Region != null)) && (region.m_objectNumber >= 0)) && (region.Region != null)) && (van != null));
        }

        public CompartmentType Type
        {
            get
            {
                return this.m_type;
            }
        }

        public bool IsValid
        {
            get
            {
                return this.m_isValid;
            }
        }

        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version == 1)
            {
                this.m_objectNumber = ser.Deserialize<int>("m_objectNumber");
                this.m_type = ser.Deserialize<CompartmentType>("m_type");
                this.m_region = ser.Deserialize<Region>("m_region");
                this.m_isValid = ser.Deserialize<bool>("m_isValid");
            }
            else
            {
                throw new ArgumentOutOfRangeException("Unsupported version: {0}.", string.Format("Unsupported version: {0}", version));
            }
        }

        public enum CompartmentType
        {
            Nucleus,
            Cytoplasm,
            Membrane
        }
    }
}
