/*
 * Wraps a Region as a named region and sets the region's inner border width when the wrapper is
 * constructed. Serialize writes the version number 1 and then the region. Deserialize reads the
 * version first and accepts only 1. Validate checks the van, the wrapper and the wrapped region
 * for null.
 */
using System;
using Mango.Serialization;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// A named spectral region.
    /// </summary>
    public partial class SpectralRegion : RegionWrapper, IMangoSerializable, INamedRegionType
    {
        static readonly int kInnerBorderWidth = 2;

        public SpectralRegion(Region r)
        {
            m_region = r;
            m_region.InnerBorderWidth = kInnerBorderWidth;
        }

#region INamedRegionType Members

        public string TypeName { get { return "Filter Boundary"; } }

#endregion

        public static bool Validate(SnapshotVan van, SpectralRegion region)
        {
            return van != null && region != null && region.Region != null;
        }

#region IMangoSerializable Members

        /// <summary>
        /// Serialize the spectral region.
        /// </summary>
        public virtual void Serialize(Serializer ser)
        {
            ser.Serialize(1, "Current Version");
            ser.Serialize(m_region, "Region");
        }
        /// <summary>
        /// Deserialize the spectral region.
        /// </summary>
        public virtual void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>("Current Version");
            // The region is read only after the version is checked, so any other version throws
            // without reading it.
            if (version == 1)
            {
                m_region = ser.Deserialize<Region>("Region");
            }
            else
            {
                throw new ArgumentOutOfRangeException("version", String.Format("Data corruption or invalid version number.  SpectralRegion has version number {0}, but this is not recognized.", version));
            }

        }
#endregion
    }
}
