using System;
using Cyvirel.ImageMath;

namespace Mango.Views
{
    /// <summary>
    /// Shape measures of a single region given as a byte mask (non-zero inside).
    /// </summary>
    public static class ShapeInfo
    {
        /// <summary>
        /// 4π·area / perimeter², the perimeter being the count of the region's edge pixels.
        /// </summary>
        public static double Compactness(byte[,] mask)
        {
            int area = 0;
            foreach (byte b in mask)
            {
                if (b != 0)
                    area++;
            }
            // A region mask fills its own edges; a zero border lets its outer pixels count as edge.
            byte[,] padded = null;
            Extent.AddBorder(ref padded, mask, new System.Drawing.Size(1, 1), BORDER.Zero);
            return ShapeDescriptors.RegionCompactness(padded, area, 1.0);
        }

        /// <summary>
        /// Minor (axes[0]) and major (axes[1]) axis lengths of the ellipse that has the same
        /// second moments as the region. An empty mask gives zeros.
        /// </summary>
        public static void MinorMajorAxes(ref double[] axes, byte[,] mask)
        {
            if (axes == null || axes.Length < 2)
                axes = new double[2];
            int rows = mask.GetLength(0), cols = mask.GetLength(1);
            double n = 0, sx = 0, sy = 0;
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                    if (mask[y, x] != 0)
                    {
                        n++;
                        sx += x;
                        sy += y;
                    }
            if (n == 0)
            {
                axes[0] = 0;
                axes[1] = 0;
                return;
            }
            double mx = sx / n, my = sy / n;
            // Each pixel is a unit square, which adds 1/12 to the variance along each axis.
            double cxx = 1.0 / 12, cyy = 1.0 / 12, cxy = 0;
            for (int y = 0; y < rows; y++)
                for (int x = 0; x < cols; x++)
                    if (mask[y, x] != 0)
                    {
                        double dx = x - mx, dy = y - my;
                        cxx += dx * dx / n;
                        cyy += dy * dy / n;
                        cxy += dx * dy / n;
                    }
            double mean = (cxx + cyy) / 2;
            double diff = Math.Sqrt(((cxx - cyy) / 2) * ((cxx - cyy) / 2) + cxy * cxy);
            axes[0] = 4 * Math.Sqrt(Math.Max(0, mean - diff));
            axes[1] = 4 * Math.Sqrt(Math.Max(0, mean + diff));
        }
    }
}
