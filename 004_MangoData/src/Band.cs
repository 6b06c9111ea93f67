using System;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data {
    /// <summary>
    /// This is the serializable unit of band data. The number of instances of a given band data
    /// structure built from a list depends on the segmentation process used in a given setup. This
    /// is not a perfect monotonic relationship.
    /// </summary>
    public partial class Band : IMangoSerializable, IValueEqualityComparable<Band> {

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="homeWavelength">the home wavelength of the band</param>
        /// <param name="wavelengthRange">the wavelength for key states derived during calibration</param>
        /// <param name="autoExpose">the autoexposure setting.</param>
        /// <param name="name">the name of the band</param>
        /// <param name="factoryDefined">This band entry set has not been modified since it was created by
        /// a calibration routine. I.e. it represents everything the calibration knew about the band's
        /// spectral segments.</param>
        public Band(float homeWavelength, WavelengthGroup wavelengthRange, AutoExposeType autoExpose, string name, bool factoryDefined) {
            // No argument is checked; name and wavelengthRange may be null.
            HomeWavelength = homeWavelength;
            WavelengthGroup = wavelengthRange;
            AutoExposeType = autoExpose;
            Name = name;
            FactoryDefined = factoryDefined;
        }

        #region Properties
        /// <summary>
        /// The name of the band, also referred to as the color.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The home wavelength of the band, used by both TTL and TUV.
        /// </summary>
        public float HomeWavelength { get; private set; }

        /// <summary>
        /// These private setters let Deserialize restore the properties, whose public setters are
        /// private.
        /// </summary>
        void setHomeWavelength(float x) => HomeWavelength = x;

        /// <summary>
        /// The wavelength group of the band, used by TTL
        /// </summary>
        public WavelengthGroup WavelengthGroup { get; private set; }

        private void setWavelengthGroup(WavelengthGroup x) => WavelengthGroup = x;

        /// <summary>
        /// The autoexposure type of the band.
        /// </summary>
        public AutoExposeType AutoExposeType { get; private set; }

        private void setAutoExposeType(AutoExposeType x) => AutoExposeType = x;

        /// <summary>
        /// When true, then this band has not been modified since it was created by a calibration routine.
        /// This is important to TUV, because while TUV may remove spectral segments from a band during
        /// its calibration, when the specialist comes in they should see all spectral segments.
        /// </summary>
        public bool FactoryDefined { get; private set; }

        private void setFactoryDefined(bool x) => FactoryDefined = x;

        #endregion

        /// <summary>
        /// Returns a deep copy of this band.
        /// </summary>
        /// <returns></returns>
        public Band DeepCopy() {
            // The copy is made by a serialize/deserialize round trip, so it contains only what
            // Serialize writes. Every property is currently written.
            return (Band)Serializer.DeepCopyOf(this);
        }

        /// <summary>
        /// Returns true if each property of this value is equal(in the value-equals sense) to the corresponding
        /// property from the rhs.
        /// </summary>
        /// <param name="rhs"></param>
        /// <returns></returns>
        public bool ValueEquals(Band rhs) {
            // Band names are compared with StringUtil.EqualsSafe rather than a direct call on
            // Name, since Name can be null, for example after reading version 1 data.
            // HomeWavelength is part of this comparison as well.
            if ((rhs == null) || (HomeWavelength != rhs.HomeWavelength) || (AutoExposeType != rhs.AutoExposeType) || !WavelengthGroup.ValueEqualsSafe(rhs.WavelengthGroup) || !StringUtil.EqualsSafe(Name, rhs.Name) || FactoryDefined != rhs.FactoryDefined) {
                return false;
            }
            return true;
        }


        #region IMangoSerializable Members

        /// <summary>
        /// IMangoSerializable required function that writes the info in this object.
        /// </summary>
        public void Serialize(Serializer ser) {
            // Version 2 added Name and FactoryDefined. Only version 2 is written now, while
            // Deserialize still reads version 1.
            ser.Serialize(2, VersionTag);

            ser.Serialize(Name, BandNameTag);
            ser.Serialize(FactoryDefined, FactoryDefinedTag);
            ser.Serialize(HomeWavelength, HomeWavelengthTag);
            ser.Serialize(WavelengthGroup, WavelengthGroupTag);
            ser.Serialize(AutoExposeType, AutoExposeTypeTag);
        }

        /// <summary>
        /// IMangoSerializable implementation for reproducing an instance of this class.
        /// </summary>
        public void Deserialize(Serializer ser) {

            var version = ser.Deserialize<int>(VersionTag);
            switch (version) {
                // Version 1 data has no name or factory flag, so Name stays null and
                // FactoryDefined stays false.
                case 1: {
                        setHomeWavelength(ser.Deserialize<float>(HomeWavelengthTag));
                        setWavelengthGroup(ser.Deserialize<WavelengthGroup>(WavelengthGroupTag));
                        setAutoExposeType(ser.Deserialize<AutoExposeType>(AutoExposeTypeTag));
                    }
                    break;
                case 2: {
                        // Reads must use the same tags that Serialize wrote for version 2.
                        Name = ser.Deserialize<string>(BandNameTag);
                        setFactoryDefined(ser.Deserialize<bool>(FactoryDefinedTag));
                        setHomeWavelength(ser.Deserialize<float>(HomeWavelengthTag));
                        setWavelengthGroup(ser.Deserialize<WavelengthGroup>(WavelengthGroupTag));
                        setAutoExposeType(ser.Deserialize<AutoExposeType>(AutoExposeTypeTag));
                    }
                    break;
                default: {
                        // An unknown version fails instead of leaving a partially filled band.
                        throw new ArgumentOutOfRangeException(VersionTag, String.Format("Band.Deserialize: Unsupported version {0}.", version));
                    }
            }
        }
        #endregion
    }
}
