/*
 * Immutable value pairing an integer factor with a direction. It derives a scale factor and a
 * ratio label from them, and offers value equality and versioned serialization under the keys V,
 * Factor and Type.
 */
using System;
using Mango.Serialization;

namespace FenteRia
{
    public struct ResampleSettings : IMangoSerializable, IEquatable<ResampleSettings>
    {
        private int m_factor;
        private SampleType m_sampleType;

        public int Factor
        { get { return m_factor; } }

        public SampleType SampleType
        { get { return m_sampleType; } }

        public static ResampleSettings Unity
        {
            // Factor 1 with Down; its ShrinkFactor is 1 and its Description reads " No change".
            get { return new ResampleSettings(1, FenteRia.SampleType.Down); }
        }

        public ResampleSettings(int byFactor, SampleType type)
        {
            m_factor = byFactor;
            m_sampleType = type;
        }

        /// <summary>
        /// Returns a copy of the struct itself.
        /// </summary>
        public ResampleSettings Value
        {
            get { return this; }
        }

        public double ShrinkFactor
        {
            get
            {
                // Down returns the factor as is, so 4 gives 4; any other type gives the
                // reciprocal, so 4 gives 0.25.
                switch (SampleType)
                {
                    case SampleType.Down:
                        return Factor;
                    default:
                        return 1.0d/Factor;
                }
            }
        }

        public string Description
        {
            get
            {
                // Factor 1 reads " No change" whatever the type. Otherwise Down with factor 4
                // gives " 1 : 4 (Higher)", and the other type gives "4 : 1 (Lower)".
                if (Factor == 1)
                    return " No change";

                switch (SampleType)
                {
                    case SampleType.Down:
                        return string.Format(" 1 : {0} (Higher)", Factor);
                    default:
                        return string.Format("{0:##} : 1 (Lower)", Factor);
                }
            }
        }

        public bool Equals(ResampleSettings other)
        {
            return other.Factor == Factor && other.SampleType == SampleType;
        }

        public override bool Equals(object other)
        {
            // For null this falls through to ValueType.Equals, which returns false.
            if (other == null)
                return base.Equals(other);
            return (other is ResampleSettings) && Equals((ResampleSettings)other);
        }

        public override int GetHashCode()
        {
            // XOR of both parts, so equal settings always hash alike.
            return Factor.GetHashCode() ^ SampleType.GetHashCode();
        }

        public static bool operator ==(ResampleSettings a, ResampleSettings b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(ResampleSettings a, ResampleSettings b)
        {
            return !a.Equals(b);
        }

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "V");
            ser.Serialize(Factor, "Factor");
            ser.Serialize(SampleType, "Type");
        }

        public void Deserialize(Serializer ser)
        {
            // Only version 1 is read; any other stored version throws ArgumentOutOfRangeException.
            int savedVersion = ser.Deserialize<int>("V");
            if (savedVersion == 1)
            {
                m_factor = ser.Deserialize<int>("Factor");
                m_sampleType = ser.Deserialize<SampleType>("Type");
                return;
            }
            throw new ArgumentOutOfRangeException(string.Format("Unrecognized value of version in ResampleSettings: {0}.", savedVersion));
        }
    }
}
