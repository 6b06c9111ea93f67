using FenteRia;
using System;

namespace Mango.Tiff
{
	public class TiffUtil
	{
		/// <summary>
		/// Writes the whole image as one LZW strip, so image must hold height rows of width*spp*bps
		/// bytes.
		/// </summary>
		public static void WriteTiff(byte[] image, int width, int height, int spp, int bps, LibTIFF.SampleFormatType format, string path)
		{
			using (Tiff tiff = Tiff.Open(path, "w"))
			{
				TiffUtil.WriteTiff(tiff, width, height, spp, bps, format);
				tiff.WriteEncodedStrip(0, image, image.Length);
			}
		}
		public static void WriteTiff(byte[,] image, int spp, int bps, LibTIFF.SampleFormatType format, string path)
		{
			using (Tiff tiff = Tiff.Open(path, "w"))
			{
				// Row length in bytes; the second array dimension is bytes per row, so pixel width
				// is this divided by spp*bps.
				int rowBytes = ArrayUtil.Width(image);
				int width = ArrayUtil.Width(image) / (spp * bps);
				int height = ArrayUtil.Height(image);
				TiffUtil.WriteTiff(tiff, width, height, spp, bps, format);
				byte[] row = new byte[rowBytes];
				for (int i = 0; i < ArrayUtil.Height(image); i++)
				{
					// BlockCopy offsets are in bytes, so row i starts at i*rowBytes in the flattened
					// array.
					Buffer.BlockCopy(image, i * rowBytes, row, 0, rowBytes);
					tiff.WriteScanline(row, i);
				}
			}
		}
		private static void WriteTiff(Tiff tiff, int width, int height, int spp, int bps, LibTIFF.SampleFormatType format)
		{
			tiff.ImageWidth = width;
			tiff.ImageLength = height;
			tiff.Compression = LibTIFF.CompressionType.LZW;
			// Only one sample per pixel is written as greyscale; any other count is tagged RGB.
			tiff.Photometric = ((spp != 1) ? LibTIFF.PhotometricType.RGB : LibTIFF.PhotometricType.MINISBLACK);
			tiff.RowsPerStrip = height;
			// bps counts bytes per sample, hence the factor of 8: bps 2 gives 16-bit samples.
			tiff.BitsPerSample = 8 * bps;
			tiff.SamplesPerPixel = spp;
			tiff.SampleFormat = format;
			tiff.PlanarConfig = LibTIFF.PlanarConfigType.CONTIG;
		}
	}
}
