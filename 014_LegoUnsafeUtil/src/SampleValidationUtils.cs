/*
 * Turns image arrays into WPF BitmapSource objects, loads a 16-bit image with a fixed world
 * extent, and saves a BitmapSource as TIFF. Each render method draws byte data onto a 32bpp GDI+
 * bitmap through RenderHelper, using palettes from PaletteUtils.MakeLut for indexed data, then
 * converts the bitmap and disposes it in finally.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using Cyvirel.ImageMath;
using Mango.Data;
using FenteRia;
using Mango.Tiff;
using Mango.Views;
using Mango.WPFWidgets;
using BitmapHelpers = Mango.WPFWidgets.BitmapHelpers;

namespace Lego.UnsafeUtil {
    public static class SampleValidationUtils {
        /// <summary>
        /// Bytes per pixel for the two GDI+ formats below: 4 for 32bpp ARGB and 3 for 24bpp RGB.
        /// </summary>
        public const int ALPHA_BMAP_BYTES_PER_PIXEL = 4;
        public const int RGB_BMAP_BYTES_PER_PIXEL = 3;
        public const PixelFormat ALPHA_BMAP_FORMAT = PixelFormat.Format32bppArgb;
        public const PixelFormat RGB_BMAP_FORMAT = PixelFormat.Format24bppRgb;

        /// <summary>
        /// Index values passed to GetDeviceCaps for the vertical pixel resolution and for the
        /// desktop's vertical resolution.
        /// </summary>
        public enum DeviceCap {
            VERTRES = 10,
            DESKTOPVERTRES = 117,
        }

        [DllImport("gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public static BitmapSource RenderMonoImageForDisplay(MonoImageWithExtent<ushort> data, float brightness) {
            byte[,] processedData=null;
            ushort[] populationLimits=null;
            Inspect.PopulationLimits(ref populationLimits, data.Image, 0f, 0.999f);
            // Values from 0 up to populationLimits[1], the limit found with the 0.999 argument,
            // are stretched onto 0–255, so the brightest outliers above it saturate instead of
            // compressing the rest of the range.
            Transform.Stretch(ref processedData, data.Image, 0, 255, 0, populationLimits[1], true);
            Bitmap bmap = new Bitmap(ArrayUtil.Width(processedData), ArrayUtil.Height(processedData), PixelFormat.Format32bppRgb);
            try {
                using (Graphics gfx = System.Drawing.Graphics.FromImage(bmap)) {
                    Rectangle bmapRect = new Rectangle(Point.Empty, ArrayUtil.Size(processedData));
                    Rectangle byteRect = new Rectangle(Point.Empty, ArrayUtil.Size(processedData));
                    // Non-binary palette: each byte is multiplied by brightness and clamped at
                    // 255, and byte 0 stays transparent.
                    Dictionary<byte, Color> imageLut = PaletteUtils.MakeLut(Color.White, brightness, maxAlpha: 255, makeBinary: false);
                    RenderHelper.RenderIndexedBitmap(gfx, processedData, imageLut, byteRect, bmapRect);
                }
                return BitmapHelpers.ConvertBitmapToBitmapSource(bmap);
            } finally {
                // Runs even if the conversion throws, so the GDI+ bitmap is released on every
                // path.
                bmap.Dispose();
            }
        }

        /// <summary>
        /// Layers are drawn in the order scan extent, selected, deselected. Zero bytes are
        /// transparent, so where masks overlap the later layer's colour wins, and any non-zero byte
        /// takes its layer's flat colour.
        /// </summary>
        public static BitmapSource RenderSampleMaskResult(byte[,] selectedData, byte[,] deselectedData, byte[,] scanExtentData, Size size, Color scanRegionColor, Color selectedColor, Color deselectedColor, float brightness) {
            var bmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgb);
            try {
                using (Graphics gfx = Graphics.FromImage(bmap)) {
                    Rectangle bmapRect = new Rectangle(Point.Empty, size);
                    Rectangle byteRect = new Rectangle(Point.Empty, size);

                    Dictionary<byte, Color> scanExtentLut = PaletteUtils.MakeLut(scanRegionColor, brightness, maxAlpha: 255, makeBinary: true);
                    RenderHelper.RenderIndexedBitmap(gfx, scanExtentData, scanExtentLut, byteRect, bmapRect);

                    Dictionary<byte, Color> selectedLut = PaletteUtils.MakeLut(selectedColor, brightness, maxAlpha: 255, makeBinary: true);
                    RenderHelper.RenderIndexedBitmap(gfx, selectedData, selectedLut, byteRect, bmapRect);

                    Dictionary<byte, Color> deselectedLut = PaletteUtils.MakeLut(deselectedColor, brightness, maxAlpha: 255, makeBinary: true);
                    RenderHelper.RenderIndexedBitmap(gfx, deselectedData, deselectedLut, byteRect, bmapRect);
                }
                return BitmapHelpers.ConvertBitmapToBitmapSource(bmap);
            } finally {
                bmap.Dispose();
            }
        }

        /// <summary>
        /// Draws the three-channel byte array directly as RGB, without a palette.
        /// </summary>
        public static BitmapSource RenderLabelImage(byte[,,] data, Size size) {
            Bitmap bmap = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppRgb);
            try {
                using (Graphics gfx = Graphics.FromImage(bmap)) {
                    Rectangle bmapRect = new Rectangle(Point.Empty, size);
                    Rectangle byteRect = new Rectangle(Point.Empty, size);

                    RenderHelper.RenderRgbBitmap(gfx, data, byteRect, bmapRect);
                }
                return BitmapHelpers.ConvertBitmapToBitmapSource(bmap);
            } finally {
                bmap.Dispose();
            }
        }

        public static MonoImageWithExtent<ushort> LoadWordImageWithExtent(string path) {
            ushort[,] pixels;
            Support.Read(path, out pixels);

            // The lower-left world corner is fixed at (3000, 28000) and each pixel spans 12.5
            // world units, so a 400 by 200 array gets an extent of 5000 by 2500.
            PointD wcLowerLeft = new PointD(3000, 28000);

            SizeD extentSize = new SizeD(12.5, 12.5) * ArrayUtil.Size(pixels);


            var image = new MonoImageWithExtent<ushort>() {
                Extent = new RectangleD(wcLowerLeft, extentSize),
                Image = pixels
            };

            return image;
        }

        public static void WriteBitmapSourceToTiff(BitmapSource bs, string path) {
            TiffBitmapEncoder encoder = new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bs));
            // FileMode.Create replaces any existing file, and the using block closes the stream
            // once the single frame is encoded.
            using (var fs = new System.IO.FileStream(path, System.IO.FileMode.Create))
                encoder.Save(fs);
        }

    }
}
