using System;
using System.Linq;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// Stores the settings relevant to how an illuminationLight object is filtered
    /// (via excite + ndg + emit)
    /// and how an 12 bit image is taken.
    /// This version of the settings will fully determine the image that the
    /// segment will collect.
    /// </summary>
    [MangoSerialization(SerializeAs = "SpectralSegment")]
    public partial class SpectralSegment : SpectralSegmentBasis, IMangoSerializable,
                                   IValueEqualityComparable<SpectralSegment>
    {
        private float[] m_signal;

        /// <summary>
        /// The exposure is taken from the basis itself, so the new segment keeps the basis exposure
        /// array.
        /// </summary>
        public SpectralSegment (SpectralSegmentBasis basis, float[] signal) : base (basis, basis.Exposure)
        {
            Signal = signal;
        }

        /// <summary>
        /// How bright each plane of the spectral segment is, after taking into account
        /// exposure levels, gains, attenuation, etc.
        /// A value of 1.0 corresponds to a stated intensity.
        /// </summary>
        public float[] Signal
        {
            get { return m_signal; }
            set { m_signal = value; }
        }

        /// <summary>
        /// Create a SpectralSegment that compares as true using ValueEquals()
        /// </summary>
        public SpectralSegment DeepCopy ()
        {
            // The copy goes through a full serialize round trip, so it shares no arrays with this
            // segment.
            return (SpectralSegment) Serializer.DeepCopyOf (this);
        }

        // Value equality
        // FenteRia.IValueEqualityComparable implementation
        public bool ValueEquals (SpectralSegment a)
        {
            if (a != null && (base.ValueEquals (a)))
            {
                // Compares the signal arrays element by element; a null Signal on either side
                // makes SequenceEqual throw.
                return Signal.SequenceEqual (a.Signal);
            }
            return false;
        }

        public static bool ValueEquals (SpectralSegment a, SpectralSegment b)
        {
            // The same reference, or two nulls, counts as equal; otherwise a null left side yields
            // false.
            if (a != b)
            {
                return a != null && a.ValueEquals (b);
            }
            return true;
        }

        /// <summary>
        /// Serialize the SpectralSegment.
        /// </summary>
        public override void Serialize (Serializer ser)
        {
            ser.Serialize(1, "Current Version");
            base.Serialize (ser);
            ser.Serialize (Signal, "Signal");
        }
        /// <summary>
        /// Deserialize the SpectralSegment.
        /// </summary>
        public override void Deserialize (Serializer ser)
        {
            int version = ser.Deserialize<int>("Current Version");
            // The base data is read before the version is checked, matching the write order in
            // Serialize.
            base.Deserialize (ser);
            if (version == 1)
            {
                // Signal is read last because Serialize writes it after the base data.
                Signal = ser.Deserialize<float[]>("Signal");
            }
            else
            {
                throw new ArgumentOutOfRangeException("version", string.Format("Data corruption or invalid version number.  SpectralSegment has version number {0}, but this is not recognized.", version));
            }
        }
    }
}
