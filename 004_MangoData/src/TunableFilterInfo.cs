using FenteRia;
using Mango.Serialization;
using System;

namespace Mango.Data
{
    /** <summary>This structure contains information about a specific tunable filter</summary> */
    public struct TunableFilterInfo : IMangoSerializable, IEquatable<TunableFilterInfo>
    {
        private string m_intf;
        private int m_serialNo;
        private int m_version;
        private Range<float> m_wvlRange;

        public TunableFilterInfo(string intfc, int serialNo, int version, Range<float> wavelengthRange)
        {
            m_intf = intfc;
            m_serialNo = serialNo;
            m_version = version;
            m_wvlRange = wavelengthRange;
        }

        /**
		 * <summary> 
		 * The interface name of the filter
		 * </summary
		 */
        public string InterfaceName { get { return m_intf; } private set { m_intf = value; } }
        /**
		 * <summary> 
		 * The serial number of the filter
		 * </summary
		 */
        public int SerialNumber { get { return m_serialNo; } private set { m_serialNo = value; } }
        /**
		 * <summary> 
		 * The firmware version on the filter
		 * </summary
		 */
        public int Version { get { return m_version; } private set { m_version = value; } }
        /**
		 * <summary> 
		 * The supported wavelength range of the filter
		 * </summary
		 */
        public Range<float> WavelengthRange { get { return m_wvlRange; } private set { m_wvlRange = value; } }

        public TunableFilterInfo DeepCopy()
        {
            return (TunableFilterInfo)(Serializer.DeepCopyOf(this));
        }

        #region IEquatable
        public override bool Equals(object obj)
        {
            if (obj is TunableFilterInfo)
            {
                return Equals((TunableFilterInfo)obj);
            }
            return false;
        }

        public bool Equals(TunableFilterInfo arg)
        {
            // All four fields must match. The interface name is compared as a string value, so two
            // null names count as equal.
            if (InterfaceName == arg.InterfaceName)
                if (SerialNumber.Equals(arg.SerialNumber))
                    if (Version.Equals(arg.Version))
                        return WavelengthRange.Equals(arg.WavelengthRange);
            return false;
        }

        public static bool operator ==(TunableFilterInfo a, TunableFilterInfo b)
        {
            return a.Equals(b);
        }
        public static bool operator !=(TunableFilterInfo a, TunableFilterInfo b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // XOR of the field hashes, so equal values always give equal hashes. Fields that swap
            // their hash values can collide.
            return StringUtil.SafeHash(InterfaceName) ^ SerialNumber.GetHashCode() ^ Version.GetHashCode() ^ Range<float>.SafeHash(WavelengthRange);
        }
        #endregion

        #region IMangoSerializable
        public void Serialize(Serializer ser)
        {
            // This writes the "Version" key a second time below, for the firmware version;
            // Deserialize reads the keys in this same order, so the two must change together.
            ser.Serialize(1, "Version");
            ser.Serialize(InterfaceName, "InterfaceName");
            ser.Serialize(SerialNumber, "SerialNumber");
            ser.Serialize(Version, "Version");
            // The range is wrapped for writing, and Deserialize rebuilds a Range<float> from its
            // Min and Max.
            ser.Serialize(new SerializableRange<float>(WavelengthRange), "WavelengthRange");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version != 1)
            {
                throw new ArgumentOutOfRangeException("Version", string.Format("Invalid serialization version: {0}", version));
            }
            InterfaceName = ser.Deserialize<string>("InterfaceName");
            SerialNumber = ser.Deserialize<int>("SerialNumber");
            // This reads the second "Version" entry, the firmware version, rather than the format
            // version read at the top.
            Version = ser.Deserialize<int>("Version");
            SerializableRange<float> srange = ser.Deserialize<SerializableRange<float>>("WavelengthRange");
            WavelengthRange = new Range<float>(srange.Min, srange.Max);
        }
        #endregion
    }

    /**
	 * <summary> 
	 * The TunableFilterState class contains state/settings information
	 * for a tunable filter.
	 * </summary
	 */
    public struct TunableFilterState : IEquatable<TunableFilterState>, IMangoSerializable, IValueEqualityComparable<TunableFilterState>
    {
        private float m_wavelength;
        private float[] m_retardance;

        public TunableFilterState(float wavelength, float[] retardance = null)
        {
            m_wavelength = wavelength;
            m_retardance = retardance;
        }

        /**
		 * <summary> 
		 * The active wavelength setting of the tunable filter
		 * </summary
		 */
        public float Wavelength { get { return m_wavelength; } private set { m_wavelength = value; } }
        /**
		 * <summary> 
		 * The active retardance settings of the tunable filter
		 * </summary
		 */
        public float[] Retardances { get { return m_retardance; } internal set { m_retardance = value; } }

        /// <summary>
        /// The copy goes through serialization, so the retardance array is not shared with the
        /// original.
        /// </summary>
        public TunableFilterState DeepCopy()
        {
            return (TunableFilterState)(Serializer.DeepCopyOf(this));
        }

        public bool ValueEquals(TunableFilterState val)
        {
            return Equals(val);
        }

        #region IEquatable
        public override bool Equals(object val)
        {
            if (val is TunableFilterState)
            {
                return Equals((TunableFilterState)val);
            }
            return false;
        }

        public bool Equals(TunableFilterState rhs)
        {
            if (Wavelength.Equals(rhs.Wavelength))
            {
                if (!ArrayUtil.ElementsEqual(Retardances, rhs.Retardances))
                {
                    // A null array and an empty array count as the same retardance setting. Only
                    // that pairing is accepted when ElementsEqual reports a difference.
                    if (Retardances == null && rhs.Retardances.Length == 0)
                        return true;
                    if (rhs.Retardances == null && Retardances.Length == 0)
                        return true;
                    return false;
                }
                return true;
            }
            return false;
        }

        public static bool operator ==(TunableFilterState a, TunableFilterState b)
        {
            // TunableFilterState is a struct, so the boxed value is never null and this branch
            // cannot be taken.
            if ((object)a == null)
                return (object)b == null;
            return a.Equals(b);
        }
        public static bool operator !=(TunableFilterState a, TunableFilterState b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // Each retardance is weighted by a doubling factor, so the order of elements changes
            // the hash. For example, {0.5, 0.25} gives 0.5 + 2 × 0.25 = 1.0, and with wavelength
            // 550 the hash is (int)(550 + 1000) = 1550.
            float iretards = 0.0f;
            if (Retardances != null)
            {
                int mult = 1;
                foreach (float f in Retardances)
                {
                    iretards += mult * f;
                    mult *= 2;
                }
            }
            // Truncating to int means states that differ only in small fractions can share a hash.
            // This is allowed, because Equals makes the final decision.
            return (int)(Wavelength + iretards * 1000.0f);
        }
        #endregion

        #region IMangoSerializable
        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Version");
            ser.Serialize(Wavelength, "Wavelength");
            ser.Serialize(Retardances, "Retardances");
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Version");
            if (version != 1)
            {
                throw new ArgumentOutOfRangeException("Version", string.Format("Invalid serialization version: {0}", version));
            }
            Wavelength = ser.Deserialize<float>("Wavelength");
            Retardances = ser.Deserialize<float[]>("Retardances");
        }
        #endregion
    }

    /// <summary>
    /// This links one band of a recipe to the wavelength group that supplies the filter's bandwidth
    /// and states.
    /// </summary>
    public class TunableFilterUsage : IValueEqualityComparable<TunableFilterUsage>
    {
        public TunableFilterUsage(WavelengthGroup group, Band band, int bandNdx)
        {
            Band = band;
            WavelengthGroup = group;
            BandIndex = bandNdx;
        }

        // ---- Reference into the Band ---- //
        public Band Band { get; private set; }

        // ---- References into the recipe ---- //
        public WavelengthGroup WavelengthGroup { get; private set; }

        /// <summary>
        /// These read through to the wavelength group on every access, so they reflect later
        /// changes to the group.
        /// </summary>
        public TunableFilterBandwidth Bandwidth { get { return WavelengthGroup.TunableFilterBandwidth; } }
        public TunableFilterState[] States { get { return WavelengthGroup.TunableFilterStates; } }

        public int BandIndex { get; private set; }

        /// <summary>
        /// Both references must be value-equal and the band index must match. The order of the
        /// checks only affects cost.
        /// </summary>
        public bool ValueEquals(TunableFilterUsage other)
        {
            if (!Band.ValueEqualsSafe(other.Band)) return false;
            if (BandIndex != other.BandIndex) return false;
            return WavelengthGroup.ValueEqualsSafe(other.WavelengthGroup);
        }
    }
}
