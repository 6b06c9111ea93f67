using System;
using System.Collections.Generic;
using System.Drawing;
using Cyvirel.ImageMath.Interop;

namespace Cyvirel.ImageMath
{
	public static partial class BitmapHelpers
	{
		/// <summary>
		/// Blends the 8-bit image im, coloured through palette (missing entries are black), into the
		/// 24-bit BGR image result (3 bytes per pixel, rows packed) by multiplying: the compositors start
		/// from white and multiply in each layer's colours. The native routine gets pixel width 3, the
		/// row width in bytes, 255 as the value of one and screen mode 0 (multiply).
		/// </summary>
		public static unsafe void MultiplyScreen(byte[] result, byte[] im, Size imSize, IDictionary<byte, Color> palette)
		{
			int n = imSize.Width * imSize.Height;
			InteropUtils.ValidateVectorLength(im, n, "im", "MultiplyScreen");
			InteropUtils.ValidateVectorLength(result, n * 3, "result", "MultiplyScreen");
			InteropUtils.ValidateNotNull(palette, "palette", "MultiplyScreen");
			var r = new byte[256];
			var g = new byte[256];
			var b = new byte[256];
			foreach (var kvp in palette)
			{
				r[kvp.Key] = kvp.Value.R;
				g[kvp.Key] = kvp.Value.G;
				b[kvp.Key] = kvp.Value.B;
			}
			if (n == 0) return;
			fixed (byte* pResult = &result[0], pIm = &im[0], pR = &r[0], pG = &g[0], pB = &b[0])
				MultiplyScreenB(pResult, pIm, imSize.ToSizePI(), 3, pR, pG, pB, (uint)(imSize.Width * 3), 255, 0);
		}
	}
}