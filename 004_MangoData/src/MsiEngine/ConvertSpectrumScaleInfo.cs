using Mango.Serialization;
using System.Collections.Generic;
using System.Linq;
using System;
using gol = System.Collections.Generic.IEnumerator<System.ValueTuple<Mango.Data.EPixelUnitType, MsiEngine.SpectrumScalingInfo>>;
using FenteRia;

namespace MsiEngine
{
    using Mango.Data;

    /// <summary>
    /// Info on how to convert a spectrum from one given unit into another.
    /// </summary>
    public class ConvertSpectrumScaleInfo : IEnumerable<(EPixelUnitType, SpectrumScalingInfo)>, IMangoSerializable
    {
        /// <summary>
        /// At most one scaling info per pixel unit; setting an existing unit replaces it.
        /// </summary>
        private Dictionary<EPixelUnitType, SpectrumScalingInfo> m_ScaleInfo;

        /// <summary>
        /// A new and empty transform info.
        /// </summary>
        public ConvertSpectrumScaleInfo()
        {
            m_ScaleInfo = new Dictionary<EPixelUnitType, SpectrumScalingInfo>();
        }

        /// <summary>
        /// A transform info containing just a default scaling info for the given type.
        /// </summary>
        /// <param name="pixelUnit">The pixel unit to set the info for.</param>
        /// <param name="numComponents">The number of components the scaling info should have.</param>
        public ConvertSpectrumScaleInfo(EPixelUnitType pixelUnit, int numComponents)
        {
            m_ScaleInfo = new Dictionary<EPixelUnitType, SpectrumScalingInfo>();
            SetDefaultScaleInfoForType(pixelUnit, numComponents);
        }

        /// <summary>
        /// Number of conversions
        /// </summary>
        public int Count
        {
            get { return m_ScaleInfo.Count; }
        }

        /// <summary>
        /// Whether contains a conversion for a specific pixel unit.
        /// </summary>
        public bool ContainsTransformTo(EPixelUnitType unit)
        {
            return m_ScaleInfo.ContainsKey(unit);
        }

        #region IEnumerable<(EPixelUnitType, SpectrumScalingInfo)> Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public gol GetEnumerator()
        {
            // Enumerates a snapshot list, so the dictionary may be changed while iterating without
            // invalidating the enumerator.
            return m_ScaleInfo.Select((a) => (a.Key, a.Value)).ToList().GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Gets the transform info for some particular pixel unit.
        /// </summary>
        /// <param name="unit">The unit to transform to.</param>
        /// <returns>The relevant transform.</returns>
        public SpectrumScalingInfo GetTransformTo(EPixelUnitType unit)
        {
            // Returns null rather than throwing when the unit has no transform.
            if (!ContainsTransformTo(unit))
                return null;
            else
                return m_ScaleInfo[unit];
        }

        /// <summary>
        /// Set the scale info for an individual unit.
        /// </summary>
        /// <param name="unit">The unit.</param>
        /// <param name="info">The scaling information.</param>
        public void SetScaleInfoForType(EPixelUnitType unit, SpectrumScalingInfo info)
        {
            m_ScaleInfo[unit] = info;
        }

        /// <summary>
        /// Retains only the scaling info for a given view mode - either optical density or spectral radiance.
        /// If the given map has no optical density info, the function throws a non-fatal exception to indicate this.
        /// </summary>
        /// <param name="isOpticalDensity">indicates if optical density info is needed.</param>
        public void RetainOnlyScaleInfoForMode(bool isOpticalDensity)
        {
            // Optical density is the only unit treated specially; in the radiance case every other
            // unit is kept.
            EPixelUnitType reflType = EPixelUnitType.pu_OpticalDensity;

            // if optical density mode is requested
            if (isOpticalDensity)
            {
                // if optical density transform info doesn't exist, throw an exception to indicate this
                if (!m_ScaleInfo.ContainsKey(reflType))
                    throw new ArgumentException(d.ju(-1230522234));

                // else, retain only this transform info
                SpectrumScalingInfo reflInfo = m_ScaleInfo[reflType];
                // The info is read before Clear so that only optical density survives.
                m_ScaleInfo.Clear();
                m_ScaleInfo[reflType] = reflInfo;
            }
            // in the other (radiance) case, removing reflectance info is enough (if it exists)
            else
                if (m_ScaleInfo.ContainsKey(reflType))
                m_ScaleInfo.Remove(reflType);
        }

        #region Overrides

        public override int GetHashCode()
        {
            // The hash is that of the dictionary instance, so two instances equal by Equals can
            // still give different hashes; take care when using this type as a hash key.
            return m_ScaleInfo.GetHashCode();
        }

        public override bool Equals(object rhs)
        {
            // if this is the very same object, they are surely equal.
            if (rhs == (object)this)
                return true;

            // see if the other is null or of a very different type
            if (rhs == null || rhs.GetType() != typeof(ConvertSpectrumScaleInfo))
                return false;

            // compute the comparison
            ConvertSpectrumScaleInfo transformInfo = rhs as ConvertSpectrumScaleInfo;

            // if same number of keys
            if (m_ScaleInfo.Keys.Count != transformInfo.m_ScaleInfo.Keys.Count)
                return false;

            // iterate each info and compare; false as soon as a difference is found
            return m_ScaleInfo.Keys.All((a) => { if (!transformInfo.m_ScaleInfo.ContainsKey(a)) return false; else return ScaleInfoEquals(transformInfo.m_ScaleInfo[a], m_ScaleInfo[a]); });
        }

        /// <summary>
        /// SpectrumScalingInfo has no value equality of its own, so offset and scales are compared here.
        /// </summary>
        private static bool ScaleInfoEquals(SpectrumScalingInfo x, SpectrumScalingInfo y)
        {
            return object.ReferenceEquals(x, y) || (x != null && y != null && x.Offset == y.Offset && x.Scales.SequenceEqualSafe(y.Scales));
        }

        #endregion

        public void SetDefaultScaleInfoForType(EPixelUnitType pixelUnit, int nComps)
        {
            // Default is offset 0 and a scale of 1 for each component; nComps of 0 gives an empty
            // scale array.
            float[] scales = new float[nComps];
            ArrayUtil.AssignAll(scales, 1.0f);
            SetScaleInfoForType(pixelUnit, new SpectrumScalingInfo(0.0f, scales));
        }

        #region IMangoSerializable Members

        public void Serialize(Serializer ser)
        {
            ser.Serialize(1, d.ju(-1230558320));
            ser.Serialize(m_ScaleInfo, d.ju(-1230555473));
        }

        public void Deserialize(Serializer ser)
        {
            // Only version 1 is read; the version key is written first in Serialize and must stay
            // there.
            int version = ser.Deserialize<int>(d.ju(-1230558320));
            if (version == 1)
                m_ScaleInfo = ser.Deserialize<Dictionary<EPixelUnitType, SpectrumScalingInfo>>(d.ju(-1230555473));
            else
                throw SerializerUtilities.MakeBadVersionException(this, version, d.ju(-1230522207));
        }
        #endregion
    }
}
