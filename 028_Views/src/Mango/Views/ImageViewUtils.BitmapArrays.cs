using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Mango.Views {
    public static partial class ImageViewUtils {
        /// <summary>
        /// Makes a grey 24bpp bitmap from a [row, column] byte plane.
        /// </summary>
        public static Bitmap ConvertByteArrayToBitmap(this byte[,] array) {
            int h = array.GetLength(0), w = array.GetLength(1);
            var bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            try {
                var row = new byte[bd.Stride];
                for (int y = 0; y < h; y++) {
                    for (int x = 0; x < w; x++) {
                        byte v = array[y, x];
                        row[3 * x] = v;
                        row[3 * x + 1] = v;
                        row[3 * x + 2] = v;
                    }
                    Marshal.Copy(row, 0, bd.Scan0 + y * bd.Stride, bd.Stride);
                }
            }
            finally {
                bmp.UnlockBits(bd);
            }
            return bmp;
        }

        /// <summary>
        /// Reads the given part of a bitmap into a [row, column, 3] array in blue, green, red order.
        /// </summary>
        public static byte[,,] GetBgrArray(Bitmap bitmap, Rectangle rect) {
            var result = new byte[rect.Height, rect.Width, 3];
            BitmapData bd = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            try {
                var row = new byte[bd.Stride];
                for (int y = 0; y < rect.Height; y++) {
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, row, 0, bd.Stride);
                    for (int x = 0; x < rect.Width; x++) {
                        result[y, x, 0] = row[3 * x];
                        result[y, x, 1] = row[3 * x + 1];
                        result[y, x, 2] = row[3 * x + 2];
                    }
                }
            }
            finally {
                bitmap.UnlockBits(bd);
            }
            return result;
        }
    }
}
