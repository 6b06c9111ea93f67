using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Mango.WPFWidgets
{
    /// <summary>
    /// Class to help convert a Bitmap to a BitmapSource
    /// </summary>
    public static class BitmapHelpers
    {
        /// <summary>
        /// Convert a Bitmap to a BitmapSource - a static way to do it once May be useful elsewhere
        /// </summary>
        /// <param name="bmp">bitmap image - use of 'using' to prevent memory leak</param>
        /// <returns>BitmapSource that can be used as an image in a WPF app</returns>
        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bmp)
        {
            BitmapSource bmpSRC;
            // GetHbitmap creates a GDI handle the managed bitmap does not track, so it is freed in
            // the finally block even if the conversion throws.
            var hBitmap = bmp.GetHbitmap();
            try
            {
                bmpSRC = Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                DeleteObject(hBitmap);
            }
            // Freezing makes the result read-only, so it can be used from threads other than the
            // one that created it.
            bmpSRC.Freeze();
            return bmpSRC;
        }

        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);
    }
}
