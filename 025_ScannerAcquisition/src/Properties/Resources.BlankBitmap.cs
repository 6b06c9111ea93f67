using System.Drawing;

namespace Scanner.Acquisition.Properties
{
    internal partial class Resources
    {
        /// <summary>
        /// The snapshot label and overview pictures: each is a blank (white) 32-bit ARGB picture,
        /// sized to the slide area it stands for at 100 µm a pixel (label 25 x 26 mm, overview
        /// 25 x 75 mm).
        /// </summary>
        private static Bitmap BlankBitmap(int width, int height)
        {
            var bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.White);
            }
            return bmp;
        }
    }
}
