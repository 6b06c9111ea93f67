using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using FenteRia;
using ImpUtil = Cyvirel.ImageMath.InteropUtils;

namespace Cyvirel.ImageMath
{
	/// <summary>
	/// Methods to assist in the creation and manipulation of bitmaps.
	/// </summary>

	public static partial class BitmapHelpers
	{
		#region DLL Imports
		/// <summary>
		/// These natives work on raw byte buffers; callers must size the buffers to the stride
		/// passed in.
		/// </summary>
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void QuadAlignB(byte* pQuads, byte* pTriples, SizePI imageSize, uint widthEvenDwordBytes);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void ImageArray24BppFromMonoArrayB(byte* pImage, byte* pMono, SizePI imSize, uint widthBytes);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void RgbCubeFromIndexedImageB(byte* pCube, byte* pIm, SizePI imSize, int pelWidth,
													byte* R, byte* G, byte* B);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void MultiplyScreenB(byte* pResult, byte* pIm, SizePI imSize, int pelWidth,
													byte* R, byte* G, byte* B, uint colWidthOut, byte bOneOut, int screenmode);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void TakeColorComplementB(byte* pcArray, SizePI imSize, uint widthBytes, byte pixelStride);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void InterpolateBgr24B(byte* pValue, byte* pImage, PointPI outSize, uint rUIOutSize, PointPI inSize, uint rUIInSize);
		#endregion // DLL Imports

		/// <summary>
		/// The LUT is split into three 256-entry channel tables, indexed by pixel byte value.
		/// </summary>
		internal static void ConvertLut(System.Drawing.Color[] lut, out byte[] r, out byte[] g, out byte[] b)
		{
			if (lut.Length != 256)
			{
				throw new ArgumentException("LUT must be of size = 256.");
			}
			int n = 256;
			r = new byte[n];
			g = new byte[n];
			b = new byte[n];
			for (int i = 0; i < n; i++)
			{
				r[i] = lut[i].R;
				g[i] = lut[i].G;
				b[i] = lut[i].B;
			}
		}

		#region Rendering a Uint8[,,] array representation of a BGR image to a Graphics context.
		/// <summary>
		/// Renders a byte bgr array representation of an image to a destination rectangle on a graphics object
		/// </summary>
		/// <param name="g"></param>
		/// <param name="bgrArray"></param>
		/// <param name="destRect"></param>

		public static unsafe void RenderToGraphic(Graphics g, byte[,,] bgrArray, Rectangle destRect)
		{
			InteropUtils.ValidateNotNull(bgrArray, "bgrArray", "Needs an array");
			fixed (byte* pb = &bgrArray[0, 0, 0])
			{
				// The full element count of the 3-D array is passed as the byte total; each pixel
				// is three bytes, in B, G, R order.
				RenderToGraphic(g, (IntPtr)pb, bgrArray.Length, ArrayUtil.Size(bgrArray), destRect);
			}
		}

		/// <summary>
		/// Renders a one-dimensional byte bgr array representation of an image to a destination rectangle on a graphics object
		/// </summary>
		/// <param name="g"></param>
		/// <param name="bgrArray"></param>
		/// <param name="imSize"></param>
		/// <param name="destRect"></param>

		public static unsafe void RenderToGraphic(Graphics g, byte[] bgrArray, Size imSize, Rectangle destRect)
		{
			InteropUtils.ValidateNotNull(bgrArray, "bgrArray", "Needs an array");
			fixed (byte* pb = &bgrArray[0])
			{
				RenderToGraphic(g, (IntPtr)pb, bgrArray.Length, imSize, destRect);
			}
		}

		private static unsafe void RenderToGraphic(Graphics g, IntPtr pbArray, int totalBytes, Size imSize, Rectangle destRect)
		{
			// Deduces the row stride from the buffer size; it equals the padded stride only if
			// rows are already 4-byte aligned.
			int colBytesOut = totalBytes / imSize.Height;
			// GDI+ needs 24bpp rows padded to a multiple of 4 bytes, e.g. width 5 gives 15 bytes,
			// rounded up to 16.
			int colBytes = RoundUpTo4(imSize.Width * 3);
			// If the buffer already has padded rows, it is wrapped without copying.
			if (colBytesOut == colBytes)
			{
				// Catches a buffer whose size is not an exact multiple of the row count.
				if (totalBytes != colBytes * imSize.Height)
				{
					throw new ArgumentException(String.Format("Image dims {0}x{1}, {2} bytes per line means {3}, != {4} bytes in buffer.",
						imSize.Width, imSize.Height, colBytes, totalBytes, colBytes * imSize.Height));
				}
				// The Bitmap shares the caller's pinned memory, so it must be drawn and disposed
				// inside the fixed scope.
				using (var bm = new Bitmap(imSize.Width, imSize.Height, colBytes, PixelFormat.Format24bppRgb, pbArray))
				{
					Rectangle srcRect = new Rectangle(Point.Empty, bm.Size);
					g.DrawImage(bm, destRect, srcRect, GraphicsUnit.Pixel);
				}
			}
			else
			{
				// An unpadded buffer must hold exactly width × 3 × height bytes.
				if (totalBytes != imSize.Width * 3 * imSize.Height)
				{
					throw new ArgumentException(string.Format("Image dims {0}x{1}, {2} bytes passed in, but BGR byte array needs {0}x3x{1}={3} bytes.",
						imSize.Width, imSize.Height, totalBytes, imSize.Width * 3 * imSize.Height));
				}
				// Repacks tightly packed rows into a padded buffer, then recurses; the padded size
				// always takes the first branch.
				byte[] bmap = new byte[colBytes * imSize.Height];
				fixed (byte* pbMap = &bmap[0])
				{
					// The width is given in bytes, three per pixel, not in pixels.
					var sizePI = new SizePI(imSize.Width * 3, imSize.Height);
					QuadAlignB(pbMap, (byte*)pbArray, sizePI, (uint)colBytes);
					RenderToGraphic(g, (IntPtr)pbMap, bmap.Length, imSize, destRect);
				}
			}
		}
		#endregion // Rendering byte array to a Graphics context

		/// <summary>
		/// Given a raw image byte array, replaces each byte with its complement.
		/// </summary>
		/// <param name="bmap"></param>
		/// <param name="imSize"></param>

		public static unsafe void TakeColorComplement(byte[] bmap, Size imSize)
		{
			ImpUtil.ValidateNotNull(bmap, "bmap", "Needs an array");
			// The row width assumes 3 bytes per pixel with no row padding.
			uint rUi = (uint)(imSize.Width * 3);
			fixed (byte* pbMap = &bmap[0])
			{
				TakeColorComplementB(pbMap, ImpUtil.ToSizePI(imSize), rUi, 3);
			}
		}

		/// <summary>
		/// Given a pointer to a raw byte image array, and the pixel stride
		/// of the image, replaces each byte with its complement.
		/// </summary>
		/// <param name="pbMap"></param>
		/// <param name="imSize"></param>
		/// <param name="pixelStride">the amount of bytes corresponding to a pixel in the image</param>

		public static unsafe void TakeColorComplement(IntPtr pbMap, Size imSize, byte pixelStride)
		{
			ImpUtil.ValidateNotNull(pbMap, "pbMap", "Requires a non-null pointer to a byte array");
			// The caller must ensure rows have exactly width × pixelStride bytes with no padding.
			uint rUi = (uint)(imSize.Width * pixelStride);
			TakeColorComplementB((byte*)pbMap, ImpUtil.ToSizePI(imSize), rUi, pixelStride);
		}

		private static int RoundUpTo4(int col)
		{
			// Integer rounding up: 13 becomes 16, and 16 stays 16.
			return ((col + 3) / 4) * 4;
		}

		private static void ConvertLut(Dictionary<byte, Color> lut, out byte[] r, out byte[] g, out byte[] b)
		{
			// Exactly 256 keys with byte keys means every value 0..255 is present, so the lookup
			// below never misses.
			if (lut.Keys.Count != 256)
			{
				throw new ArgumentException("LUT must be of size = 256.");
			}
			int n = 256;
			r = new byte[n];
			g = new byte[n];
			b = new byte[n];
			for (int i = 0; i < n; i++)
			{
				var color = lut[(byte)i];
				r[i] = color.R;
				g[i] = color.G;
				b[i] = color.B;
			}
		}
	}
}
