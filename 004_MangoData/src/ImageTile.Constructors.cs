using System.Drawing;

namespace Mango.Data
{
	public partial class RgbImageTile
	{
		/// <summary>An RGB tile whose upper-left corner is at ulhc in slide pixels.</summary>
		public RgbImageTile(byte[,,] image, Point ulhc) : base(image, ulhc) { }
	}

	public partial class MonoImageTile
	{
		/// <summary>A single-plane tile whose upper-left corner is at ulhc in slide pixels.</summary>
		public MonoImageTile(byte[,] image, Point ulhc) : base(image, ulhc) { }
	}
}
