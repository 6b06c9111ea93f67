using System;
using System.Drawing.Imaging;
using FenteRia;

namespace Scanner.Data
{
    public static class AuxCameraHelper
    {
        /// <summary>
        /// Splits the image into three equal horizontal bands
        /// and returns the second and third bands.
        /// </summary>
        /// <param name="img">image holding three stacked bands</param>
        /// <returns>the second and third bands</returns>
        public static byte[][,] CropImage(byte[,] img)
        {
            // One band's element count, which is also its byte count, since BlockCopy counts bytes
            // for byte arrays. For a frame of 300 rows and 100 columns: 100 rows, 10000 bytes.
            int start = FenteRia.ArrayUtil.Height(img) / 3 * ArrayUtil.Width(img);
            // Integer division drops up to two trailing rows when the height is not a multiple of
            // three.
            int height = FenteRia.ArrayUtil.Height(img) / 3;
            int width = ArrayUtil.Width(img);

            byte[,] rightIm = new byte[height, width];
            byte[,] leftIm = new byte[height, width];

            // The second band, starting one band in, goes to the first result.
            System.Buffer.BlockCopy(img,
                                    start,
                                    rightIm,
                                    0,
                                    start);
            // The third band, starting two bands in, goes to the second result.
            System.Buffer.BlockCopy(img,
                                    start * 2,
                                    leftIm,
                                    0,
                                    start);
            byte[][,] sources = new byte[2][,];
            sources[0] = rightIm;
            sources[1] = leftIm;

            return sources;
        }
    }
}
