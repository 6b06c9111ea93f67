using System;
using System.Drawing;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Contains all information necessary to specify a cell phenotype.
    /// </summary>
    public class Phenotype : IMangoSerializable, IValueEqualityComparable<Phenotype>
    {
        /********************************************************************************/
        #region Instance Fields

        string m_name;
        Color m_color;
        Guid m_id;

        #endregion
        /********************************************************************************/
        #region Constructors

        /// <summary>
        /// Creates an instance of <see cref="Phenotype"/> with a newly generated <see cref="Id" />.
        /// </summary>
        /// <param name="name">Name of phenotype.</param>
        /// <param name="color">Color of phenotype.</param>
        public Phenotype(string name, Color color) : this()
        {
            Name = name;
            Color = color;
        }

        /// <summary>
        /// Every instance starts with a fresh Guid, so only a version 3 read replaces it with the
        /// stored identity.
        /// </summary>
        private Phenotype()
        {
            Id = Guid.NewGuid();
        }

        #endregion
        /********************************************************************************/
        #region Properties

        /// <summary>
        /// Gets or sets the phenotype name.
        /// </summary>
        public string Name
        {
            get
            {
                return this.m_name;
            }
            set
            {
                m_name = value;
            }
        }

        /// <summary>
        /// Gets or sets the phenotype color.
        /// </summary>
        public Color Color
        {
            get
            {
                return this.m_color;
            }
            set
            {
                m_color = value;
            }
        }

        /// <summary>
        /// Gets the phenotype identification.
        /// </summary>
        public Guid Id
        {
            get
            {
                return this.m_id;
            }
            private set
            {
                this.m_id = value;
            }
        }
        #endregion
        /********************************************************************************/
        #region Public Methods

        /// <summary>
        /// Produces a <see cref="String"/> representation of the phenotype.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            return String.Format("{0}", Name);
        }

        #endregion
        /********************************************************************************/
        #region IMangoSerializable interface

        /// <summary>
        /// Serializes the <see cref="Phenotype"/> object.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        public virtual void Serialize(Serializer ser)
        {
            // The fields must be written in the order Deserialize reads them: version, Id, Name,
            // Color.
            ser.Serialize(3, "Version");

            ser.Serialize(Id, "Id");
            ser.Serialize(Name, "Name");
            ser.Serialize(Color, "Color");
        }

        /// <summary>
        /// Deserializes the <see cref="Phenotype"/> object.
        /// </summary>
        /// <param name="ser">Serializer object.</param>
        public virtual void Deserialize(Serializer ser)
        {
            int ver = ser.Deserialize<int>("Version");

            // Versions 1 to 3 share the Name and Color fields, and each version only adds or drops
            // fields around them.
            if (ver == (int) PhenotypeObjectVersion.Version1 || ver == (int) PhenotypeObjectVersion.Version2 ||
                ver == (int)PhenotypeObjectVersion.Version3)
            {
                // Versions 1 and 2 stored no Id, so an object read from them keeps the new Guid
                // made by the constructor and matches no earlier copy by Id.
                if(ver == (int)PhenotypeObjectVersion.Version3)
                    Id = ser.Deserialize<Guid>("Id");

                Name = ser.Deserialize<string>("Name");
                Color = ser.Deserialize<Color>("Color");

                // Version 1 stored a threshold after Color that is no longer used, and it is
                // skipped so the stream stays aligned for the fields that follow.
                if (ver == (int) PhenotypeObjectVersion.Version1)
                    ser.Skip("BboxThreshold");
            }
            else
                throw new ArgumentOutOfRangeException("PhenotypeObjectVersion", String.Format("Unknown serialization version {0}", ver));
        }

        #endregion
        /********************************************************************************/
        #region IValueEqualityComparable<Phenotype> Interface

        /// <summary>
        /// Tests another <see cref="Phenotype"/> instance for value equality.
        /// </summary>
        /// <param name="b">Another <see cref="Phenotype"/> instance.</param>
        /// <returns>True if the two objects have the same values, false otherwise.</returns>
        public bool ValueEquals(Phenotype b)
        {
            if(b != null)
            {
                // Two phenotypes are equal only when their Name, Color and Id all match. A null
                // Name here throws instead of returning false.
                if(Name.Equals(b.Name))
                    return Color == b.Color && Id == b.Id;
            }

            return false;
        }

        #endregion
        /********************************************************************************/
    }
}
