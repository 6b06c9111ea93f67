/*
 * Adds a version tag around the base collection's serialized data and accepts only version 1 when
 * reading.
 */
using System;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	/// <summary>
	/// Collection of ComponentRegions
	/// </summary>
	public class ComponentRegionCollection:
	RegionCollection<ComponentRegion>,
	Mango.Serialization.IMangoSerializable
	{
		public override void Serialize (Mango.Serialization.Serializer ser)
		{
			ser.Serialize (1, "Version");
            base.Serialize (ser);
			
		}
		
		public override void Deserialize (Mango.Serialization.Serializer ser)
		{
			int version = ser.Deserialize<int>("Version");
            base.Deserialize(ser);

			// The check runs after base.Deserialize, so the collection data is read before an
			// unknown version throws.
			if (version != 1)
				throw new ArgumentOutOfRangeException ("version", string.Format ("unrecognized serialization mode. Found {0}.", version));
		}
	}
}
