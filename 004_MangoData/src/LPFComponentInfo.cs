using System;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
	[MangoSerialization(SerializeAs = nameof(LPFComponentInfo))]
	public class LPFComponentInfo : IMangoSerializable
	{
		public string Role = "";        // Pan, Mosaic, Monochrome, Red, Green, Blue
		public ComponentInfo Component;
		public SizeD TileSize;			// In microns
		public SizeD PixelSize;			// In microns (isotropic microscope resolution in microns per pixel)
		public double ExposureTime;		// In milliseconds
		public string ComponentPath;    // Used for quantitative phase files (since the field info is generated after the full image has been compiled, but when quant phase files are created in the lan detector)

		public LPFComponentInfo()
		{
		}

		/// <summary>
		/// The field order here must match Deserialize exactly; ComponentPath is never written, so
		/// it is lost after a round trip.
		/// </summary>
		public void Serialize(Serializer ser)
		{
			ser.Serialize(2, nameof(Version));
			ser.Serialize(ExposureTime, nameof(ExposureTime));
			ser.Serialize(Component, nameof(Component));
			ser.Serialize(PixelSize, nameof(PixelSize));
			ser.Serialize(Role, nameof(Role));
			ser.Serialize(TileSize, nameof(TileSize));
		}

		public void Deserialize(Serializer ser)
		{
			// Only version 2 is accepted; any other version throws instead of loading partial
			// data.
			var version = ser.Deserialize<int>(nameof(Version));

			switch (version)
			{
				case 2:
					ExposureTime = ser.Deserialize<double>(nameof(ExposureTime));
					Component = ser.Deserialize<ComponentInfo>(nameof(Component));
					PixelSize = ser.Deserialize<SizeD>(nameof(PixelSize));
					Role = ser.Deserialize<string>(nameof(Role));
					TileSize = ser.Deserialize<SizeD>(nameof(TileSize));
					break;

				default: throw new ArgumentOutOfRangeException(nameof(version), $"Unrecognized LPFComponentInfo version ({version})");
			}
		}
	}
}
