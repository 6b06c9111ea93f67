using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Mango.Views
{
    /// <summary>
    /// Draws pixel arrays into a Graphics rectangle. Arrays are indexed [row, column]; three-layer
    /// arrays are [row, column, channel] with the channels in the memory order of a 24bpp bitmap
    /// (blue, green, red). The src rectangle is in array coordinates, dest in device coordinates.
    /// </summary>
    public static class RenderHelper
    {
        /// <summary>
        /// Draws a byte plane through a palette; values without a palette entry are transparent.
        /// </summary>
        public static void RenderIndexedBitmap(Graphics g, byte[,] data, Dictionary<byte, Color> lut, Rectangle dest, Rectangle src)
        {
            if (data == null || lut == null)
                return;
            var argb = new int[256];
            for (int i = 0; i < 256; i++)
            {
                Color c;
                argb[i] = lut.TryGetValue((byte)i, out c) ? c.ToArgb() : 0;
            }
            int h = data.GetLength(0), w = data.GetLength(1);
            var pixels = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = argb[data[y, x]];
            DrawArgb(g, pixels, w, h, dest, src);
        }

        /// <summary>
        /// Draws a [row, column, channel] array holding blue, green and red bytes.
        /// </summary>
        public static void RenderRgbBitmap(Graphics g, byte[,,] bgr, Rectangle dest, Rectangle src)
        {
            if (bgr == null)
                return;
            int h = bgr.GetLength(0), w = bgr.GetLength(1), n = bgr.GetLength(2);
            var pixels = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    byte b = bgr[y, x, 0];
                    byte gr = n > 1 ? bgr[y, x, 1] : b;
                    byte r = n > 2 ? bgr[y, x, 2] : b;
                    pixels[y * w + x] = unchecked((int)0xFF000000) | (r << 16) | (gr << 8) | b;
                }
            DrawArgb(g, pixels, w, h, dest, src);
        }

        /// <summary>
        /// Draws every non-zero pixel of the mask in one colour; zero pixels stay transparent.
        /// </summary>
        public static void RenderOneColorBitmap(Graphics g, byte[,] mask, Color color, Rectangle dest, Rectangle src)
        {
            if (mask == null)
                return;
            int h = mask.GetLength(0), w = mask.GetLength(1);
            int c = color.ToArgb();
            var pixels = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = mask[y, x] != 0 ? c : 0;
            DrawArgb(g, pixels, w, h, dest, src);
        }

        /// <summary>
        /// Draws the colour with each pixel's opacity taken from the alpha array.
        /// </summary>
        public static void RenderBitmapWithAlphaArray(Graphics g, Color color, Rectangle dest, Rectangle src, byte[,] alpha)
        {
            if (alpha == null)
                return;
            int h = alpha.GetLength(0), w = alpha.GetLength(1);
            int rgb = color.ToArgb() & 0x00FFFFFF;
            var pixels = new int[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    pixels[y * w + x] = (alpha[y, x] << 24) | rgb;
            DrawArgb(g, pixels, w, h, dest, src);
        }

        /// <summary>
        /// True when the array holds one 4-byte pixel for every pixel of the destination.
        /// </summary>
        public static bool BitmapArrayIsValidRgba(byte[] array, Rectangle dest)
        {
            return array != null && dest.Width > 0 && dest.Height > 0 && array.Length == dest.Width * dest.Height * 4;
        }

        /// <summary>
        /// Maps a [row, column, layer] byte image through one table per colour and gives a
        /// [row, column, 3] array in blue, green, red order: layer 2 goes through the red table,
        /// layer 1 the green and layer 0 the blue. A single-layer image feeds all three tables.
        /// </summary>
        public static byte[,,] atx(byte[,,] image, byte[] redLut, byte[] greenLut, byte[] blueLut)
        {
            int h = image.GetLength(0), w = image.GetLength(1), n = image.GetLength(2);
            var result = new byte[h, w, 3];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    byte b = image[y, x, 0];
                    byte gr = n > 1 ? image[y, x, 1] : b;
                    byte r = n > 2 ? image[y, x, 2] : b;
                    result[y, x, 0] = blueLut[b];
                    result[y, x, 1] = greenLut[gr];
                    result[y, x, 2] = redLut[r];
                }
            return result;
        }

        /// <summary>
        /// Wraps 32bpp ARGB pixels (w by h) in a bitmap and draws its src part into dest.
        /// </summary>
        internal static void DrawArgb(Graphics g, int[] pixels, int w, int h, Rectangle dest, Rectangle src)
        {
            if (w <= 0 || h <= 0 || dest.Width <= 0 || dest.Height <= 0)
                return;
            using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb))
            {
                BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                try
                {
                    for (int y = 0; y < h; y++)
                        Marshal.Copy(pixels, y * w, bd.Scan0 + y * bd.Stride, w);
                }
                finally
                {
                    bmp.UnlockBits(bd);
                }
                var oldInterpolation = g.InterpolationMode;
                var oldOffset = g.PixelOffsetMode;
                g.InterpolationMode = InterpolationMode.NearestNeighbor;
                g.PixelOffsetMode = PixelOffsetMode.Half;
                g.DrawImage(bmp, dest, src.X, src.Y, src.Width, src.Height, GraphicsUnit.Pixel);
                g.InterpolationMode = oldInterpolation;
                g.PixelOffsetMode = oldOffset;
            }
        }
    }
}
