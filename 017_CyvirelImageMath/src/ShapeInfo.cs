using System;
using System.Drawing;

namespace Cyvirel.ImageMath
{
    /// <summary>
    /// Measures of a single region given as a mask (nonzero = inside).
    /// </summary>
    public static class ShapeInfo
    {
        /// <summary>
        /// The first set pixel in row order (Point.X is the column, Point.Y the row).
        /// </summary>
        public static Point FirstPoint(byte[,] mask)
        {
            InteropUtils.ValidateNotNull(mask, "mask", "FirstPoint");
            for (int y = 0; y < mask.GetLength(0); y++)
                for (int x = 0; x < mask.GetLength(1); x++)
                    if (mask[y, x] != 0)
                        return new Point(x, y);
            throw new ArgumentException("The mask has no set pixel.", "mask");
        }
    }
}
