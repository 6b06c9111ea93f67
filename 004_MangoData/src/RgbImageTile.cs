/*
 * Reports the tile's size by measuring its RGB byte array Image.
 */
using System.Drawing;

using FenteRia;

namespace Mango.Data
{
	public partial class RgbImageTile : ImageTile<byte[, ,]>
	{
		public override Size Size { get { return FenteRia.ArrayUtil.Size(Image); } }
	}
}
