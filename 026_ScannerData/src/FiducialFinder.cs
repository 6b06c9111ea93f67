/*
 * Locates a fiducial where the column and the row with the largest pixel sums cross: X comes from
 * the column sums and Y from the row sums.
 */
using System.Drawing;
using Cyvirel.ImageMath;
using FenteRia;

namespace Scanner.Data
{
    public static class FiducialFinder
    {
        public static Point FindFiducialLocation(ushort[,] image)
        {
            double[] rowSum = null, colSum = null;
            Inspect.RowSum(ref rowSum, image);
            Inspect.ColumnSum(ref colSum, image);

            return new Point(colSum.MaxIndex(), rowSum.MaxIndex());
        }
    }
}
