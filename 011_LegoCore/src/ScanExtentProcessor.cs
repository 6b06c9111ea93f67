using Mango.Data;
using Scanner.Data;
using static Lego.Core.ProtocolHelpers;
using System.Collections.Generic;
using System.Drawing;
using FenteRia;
using System.Linq;
using Cyvirel.ImageMath;

namespace Lego.Core
{
	/// <summary>
	/// Builds a byte mask marking with 255 the area covered by each non-blank tile site; everything
	/// else stays 0.
	/// </summary>
	public class ScanExtentProcessor : ColumnProcessor
	{
		private readonly Mango.Data.MonoImageWithExtent<byte> _maskImage;

		public ScanExtentProcessor(RectangleD extent, byte[,] mask, SizeD tileSize, int borderPixels)
			: base(extent, mask, tileSize, extent, SizeD.Empty, borderPixels, "MaskProcessingTileHeight", "MaskProcessingTileWidth")
		{

			// set up the initial image 
			_maskImage = new MonoImageWithExtent<byte>();
			// The output mask has the same pixel size as the input mask and the same extent.
			_maskImage.Image = new byte[FenteRia.ArrayUtil.Height(mask), FenteRia.ArrayUtil.Width(mask)];
			_maskImage.Extent = extent;

			// execute
			this.ProcessImpl();
		}

		public byte[,] ScanMask => _maskImage.Image;

		protected override void ProcessColumnGroup(List<ImageSite[]> siteList)
		{
			byte[,] maskImage = _maskImage.Image; 
			Rectangle maskRect = FenteRia.ArrayUtil.Rectangle(maskImage);

			// Adding 0.01 past half a tile makes neighbouring tiles overlap slightly after pixel
			// mapping, avoiding gaps between them.
			SizeD tileSizeSlightlyLargerThanHalf = (this.TileSize / 2) + new SizeD(0.01, 0.01);
			foreach (ImageSite[] columns in siteList)
			{
				foreach (ImageSite site in columns)
				{
					if (site.IsBlank)
					{
						continue;
					}

					Point p = _maskImage.MapToPixel(site.Location.XY - tileSizeSlightlyLargerThanHalf);
					Point d = _maskImage.MapToPixel(site.Location.XY + tileSizeSlightlyLargerThanHalf);
					Size siteSize = new Size(d.X - p.X, d.Y - p.Y);

					Rectangle tileArea = new Rectangle(p, siteSize);
					// Clipping to the mask bounds keeps tiles near the edge from writing outside
					// the array.
					tileArea.Intersect(maskRect);
					Cyvirel.ImageMath.General.SetAllRegion(ref maskImage, tileArea, 255);
				}
			}
		}
	}
}
