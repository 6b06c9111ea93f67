/*
 * Gives the spectral region collection a fixed serialization name and writes a version number
 * ahead of the base collection's data.
 */
using System;
using Mango.Serialization;

namespace Mango.Data
{
    [MangoSerialization(SerializeAs = "SpectralRegionCollection")]
    public class SpectralRegionCollection : UserDrawnRegionCollection<SpectralRegion>
    {
        public override void Serialize (Serializer ser)
        {
            ser.Serialize(1, "Current Version");
            base.Serialize (ser);
        }
        public override void Deserialize (Serializer ser)
        {
            int version = ser.Deserialize<int>("Current Version");
            // Base data is read before the version check, so an unrecognized version still
            // consumes the base entries and then throws.
            base.Deserialize (ser);
            if (version != 1)
                throw new ArgumentOutOfRangeException("version", string.Format("Data corruption or invalid version number.  SpectralRegionCollection has version number {0}, but this is not recognized.", version));
        }
    }
}
