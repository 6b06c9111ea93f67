using System;
using System.Drawing;
using Mango.Serialization;

namespace Mango.Data
{
	/// <summary>
	/// Keeps track of LPF metadata
	/// </summary>
	[MangoSerialization(SerializeAs = nameof(LPFInfo))]
	public class LPFInfo : IMangoSerializable
	{
		/// <summary>
		/// Components start non-null but are replaced by whatever Deserialize reads.
		/// </summary>
		public LPFComponentInfo MonochromeComponent = new LPFComponentInfo();
		public LPFComponentInfo RedComponent = new LPFComponentInfo();
		public LPFComponentInfo GreenComponent = new LPFComponentInfo();
		public LPFComponentInfo BlueComponent = new LPFComponentInfo();
		public string MonochromeMosaicPath;
		public string RGBMosaicPath;
		public Size Size;
		public LPFieldInfo[] MonochromeFields;
		public LPFieldInfo[] LPFFields;

		public LPFInfo()
		{
		}

		public void Serialize(Serializer ser)
		{
			// Write order must mirror Deserialize: the version first, then the version-2 field
			// arrays, then the fields shared by every version.
			ser.Serialize(2, nameof(Version));
			ser.Serialize(MonochromeFields, nameof(MonochromeFields));
			ser.Serialize(LPFFields, nameof(LPFFields));
			ser.Serialize(BlueComponent, nameof(BlueComponent));
			ser.Serialize(GreenComponent, nameof(GreenComponent));
			ser.Serialize(MonochromeComponent, nameof(MonochromeComponent));
			ser.Serialize(MonochromeMosaicPath, nameof(MonochromeMosaicPath));
			ser.Serialize(RedComponent, nameof(RedComponent));
			ser.Serialize(RGBMosaicPath, nameof(RGBMosaicPath));
			ser.Serialize(Size, nameof(Size));
		}

		public void Deserialize(Serializer ser)
		{
			var version = ser.Deserialize<int>(nameof(Version));

			switch (version)
			{
				// Version 1 data has no field arrays, so MonochromeFields and LPFFields keep their
				// previous values, null for a new instance.
				case 1:
					break;

				case 2:
					MonochromeFields = ser.Deserialize<LPFieldInfo[]>(nameof(MonochromeFields));
					LPFFields = ser.Deserialize<LPFieldInfo[]>(nameof(LPFFields));
					break;

				default: throw new ArgumentOutOfRangeException(nameof(version), $"Unrecognized LPFInfo version ({version})");
			}

			// These fields are read for every accepted version, after the version-specific block.
			BlueComponent = ser.Deserialize<LPFComponentInfo>(nameof(BlueComponent));
			GreenComponent = ser.Deserialize<LPFComponentInfo>(nameof(GreenComponent));
			MonochromeComponent = ser.Deserialize<LPFComponentInfo>(nameof(MonochromeComponent));
			MonochromeMosaicPath = ser.Deserialize<string>(nameof(MonochromeMosaicPath));
			RedComponent = ser.Deserialize<LPFComponentInfo>(nameof(RedComponent));
			RGBMosaicPath = ser.Deserialize<string>(nameof(RGBMosaicPath));
			Size = ser.Deserialize<Size>(nameof(Size));
		}
	}
}
