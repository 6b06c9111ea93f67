using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// The settings necessary to figure out which part of the light spectrum
    /// will be affected, along with exposures, to fully specify a snapshot.
    /// The images collected by a SpectralSegment using the SpectralSegmentBasis
    /// may be affected by lighting levels changing, alignment drift, etc.
    /// </summary>
    [MangoSerialization(SerializeAs = "SpectralSegmentBasis")]
    public partial class SpectralSegmentBasis : SpectralSegmentRules, IMangoSerializable,
                                        IValueEqualityComparable<SpectralSegmentBasis>
    {
        private float[] m_exposure;

        public SpectralSegmentBasis (SpectralSegmentRules rules, float[] exposure) : base (rules)
        {
            Exposure = exposure;
        }

        /// <summary>
        /// The time that the snapshot collecting this image will open the shutter
        /// for illumination light
        /// </summary>
        public float[] Exposure
        {
            get
            {
                return m_exposure;
            }
            set
            {
                // Each wavelength needs one exposure, e.g. 3 tuning states need 3 exposures. The
                // check is skipped when either side is null.
                if (value != null && Wavelengths != null && value.Length != Wavelengths.Length)
                {
                    throw new ArgumentException ("Exposure length must be one for each filter");
                }
                m_exposure = value;
            }
        }

        /// <summary>
        /// Converts a spectral segment basis into an array of ExposurePair objects,
        /// for use in widely-used API functions.
        /// </summary>
        public ExposureFilterStatePair[] ExposureStatePairs
        {
            // Pairs each tuning state with its exposure. This reads TuningInfo, which throws when
            // the tunable filter is disengaged.
            get { return m_exposure == null ? null : ExposureFilterStatePair.MakeArray (TuningInfo.States, Exposure); }
        }

        /// <summary>
        /// This function sets the exposure times of all tunable filter positions
        /// to an identical value, taken as the function parameter "ms".
        /// </summary>
        /// <param name="ms">
        /// The new exposure time, given in milliseconds.
        /// </param>
        public void SetExposure(float ms)
        {
            // One exposure per tuning state when tuning, otherwise a single exposure for the one
            // wavelength, e.g. 4 states and 10 ms give {10,10,10,10}.
            float[] x = new float[TunableFilterEngaged ? TuningInfo.States.Length : 1];
            ArrayUtil.AssignAll (x, ms);
            Exposure = x;
        }

        // Value equality
        // FenteRia.IValueEqualityComparable implementation
        public bool ValueEquals (SpectralSegmentBasis b)
        {
            // The rules parts must match before exposures are compared.
            if (b != null && (CollectionExtensions.ValueEqualsSafe<SpectralSegmentRules> (this, b)))
            {
                return ArrayUtil.ElementsEqual (Exposure, b.Exposure);
            }
            return false;
        }

        /// <summary>
        /// A copy of this object with the same ValueEquals() property to it.
        /// </summary>
        public SpectralSegmentBasis DeepCopy ()
        {
            return Serializer.DeepCopyOf (this) as SpectralSegmentBasis;
        }

        /// <summary>
        /// Serialize the SpectralSegmentBasis.
        /// </summary>
        public override void Serialize (Serializer ser)
        {
            ser.Serialize(1, "Current Version");
            base.Serialize (ser);
            ser.Serialize(Exposure, "Exposure");
        }
        /// <summary>
        /// Deserialize the SpectralSegmentBasis.
        /// </summary>
        public override void Deserialize (Serializer ser)
        {
            // The version is read but not checked here; the base class validates its own version.
            int version = ser.Deserialize<int>("Current Version");
            base.Deserialize (ser);
            // Exposure is set after the base data so the length check can use the restored
            // wavelengths.
            Exposure = ser.Deserialize<float[]>("Exposure");
        }
    }
}
