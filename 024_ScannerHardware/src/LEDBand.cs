using System;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Scanner.Acquisition;
using Scanner.Hardware.Communication;

namespace Scanner.Hardware
{
    /// <summary>
    /// Describes one LED band by a name, wavelength range, drive range and illumination mask.
    /// Supports value comparison, copying and versioned serialization. The ranges and mask can be
    /// set only inside this assembly and by deserialization, while Name is public. Serialize always
    /// writes version 2. Deserialize also reads version 1 data, which stored only a maximum drive
    /// level.
    /// </summary>
    public class LEDBand : IValueEqualityComparable<LEDBand>, IDeepCopyable<LEDBand>, IMangoSerializable
    {
        public LEDBand()
        {
        }

        private Range<float> wavelengthRange;
        public Range<float> WavelengthRange
        {
            get
            {
                return wavelengthRange;
            }
            internal set
            {
                wavelengthRange = value;
            }
        }

        private Range<ushort> driveRange;
        public Range<ushort> DriveRange
        {
            get
            {
                return driveRange;
            }
            internal set
            {
                driveRange = value;
            }
        }

        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        private IlluminationSource mask;
        public IlluminationSource Mask
        {
            get
            {
                return mask;
            }
            internal set
            {
                mask = value;
            }
        }

        /// <summary>
        /// Names are compared with NameHelpers.NamesMatch and the other three properties with ==. A
        /// null other throws NullReferenceException.
        /// </summary>
        public bool ValueEquals(LEDBand other)
        {
            return Mango.Data.NameHelpers.NamesMatch(Name, other.Name)
                && DriveRange == other.DriveRange
                && WavelengthRange == other.WavelengthRange
                && Mask == other.Mask;
        }

        /// <summary>
        /// Copies all four properties onto a new instance through the same setters that
        /// deserialization uses.
        /// </summary>
        public LEDBand DeepCopy()
        {
            var c = new LEDBand();
            c.WavelengthRange = WavelengthRange;
            c.DriveRange = DriveRange;
            c.Name = Name;
            c.Mask = Mask;
            return c;
        }

        #region IMangoSerializable Members

        public void Serialize(Serializer ser)
        {
            // The version is written first because Deserialize reads it before anything else to
            // choose which keys to expect.
            ser.Serialize(2, "version");
            ser.Serialize(new SerializableRange<float>(WavelengthRange), "waveRange");
            ser.Serialize(new SerializableRange<ushort>(DriveRange), "driveRange");
            ser.Serialize(Name, "name");
            ser.Serialize(Mask, "mask");
        }

        public void Deserialize(Serializer ser)
        {
            // Only versions 1 and 2 are accepted, and any other value throws a bad-version
            // exception.
            var version = ser.Deserialize<int>("version");
            switch (version)
            {
                case 1:
                case 2:
                {
                    WavelengthRange = new Range<float>(ser.Deserialize<SerializableRange<float>>("waveRange"));
                    // Version 1 stored only a maximum drive level under "driveMax", so the minimum
                    // is fixed at 850; a stored 4095 gives a drive range of 850 to 4095.
                    if (version < 2)
                    {
                        DriveRange = new Range<ushort>(850, (ushort)ser.Deserialize<int>("driveMax"));
                    }
                    else
                    {
                        DriveRange = new Range<ushort>(ser.Deserialize<SerializableRange<ushort>>("driveRange"));
                    }
                    Name = ser.Deserialize<string>("name");
                    Mask = ser.Deserialize<IlluminationSource>("mask");
                    break;
                }
                default:
                    throw SerializerUtilities.MakeBadVersionException(this, version, "IlluminationState");
            }
        }

        #endregion
    }
}
