/*
 * Performs piecewise linear interpolation over a table of x values in ascending order, in float
 * and double versions with identical logic. The scalar overloads find the first table entry at or
 * above the query x and interpolate between that entry and the one before it. The array overloads
 * apply the scalar version to each query point, so one out-of-range point throws for the whole
 * array. yTable must be at least as long as xTable.
 */
using System;

namespace FenteRia
{

    public class InterpolateAscendingX
    {
        public static float[] Linear(float[] xTable, float[] yTable, float[] xToInterp)
        {
            float[] yRetVals = new float[xToInterp.Length];
            for (int i = 0; i < xToInterp.Length; i++)
            {
                yRetVals[i] = Linear(xTable, yTable, xToInterp[i]);
            }

            return yRetVals;
        }

        public static double[] Linear(double[] xTable, double[] yTable, double[] xToInterp)
        {
            double[] yRetVals = new double[xToInterp.Length];
            for (int i = 0; i < xToInterp.Length; i++)
            {
                yRetVals[i] = Linear(xTable, yTable, xToInterp[i]);
            }

            return yRetVals;
        }

        public static float Linear(float[] xTable, float[] yTable, float x)
        {
            int index = 0;
            // The linear scan stops at the first index whose x is not below the query, so whenever
            // index is above zero, xTable[index-1] < x <= xTable[index].
            while (index < xTable.Length && xTable[index] < x)
            {
                index++;
            }

            // A query above the last table x, or any query on an empty table, runs the scan off
            // the end and throws. A query below the first x throws unless it equals that x
            // exactly.
            if (index == xTable.Length) { throw new Exception("Interpolation extrapolation error"); }
            if (index == 0)
            {
                if (xTable[index] == x)
                {
                    return yTable[index];
                }
                else
                {
                    throw new Exception("Interpolation still not starting");
                }
            }

            int leftIndex = index - 1;

            // Example: with xTable {1, 2, 4}, yTable {10, 20, 40} and x = 3, the scan stops at
            // index 2, so the left index is 1. The step is 2, the rise is 20 and the offset is 1,
            // giving 20 + 1 / 2 * 20 = 30.
            return InterpolatedValue(xTable, yTable, leftIndex, index, x);
        }

        public static double Linear(double[] xTable, double[] yTable, double x)
        {
            int index = 0;
            while (index < xTable.Length && xTable[index] < x)
            {
                index++;
            }

            if (index == xTable.Length) { throw new Exception("Interpolation extrapolation error"); }
            if (index == 0)
            {
                if (xTable[index] == x)
                {
                    return yTable[index];
                }
                else
                {
                    throw new Exception("Interpolation still not starting");
                }
            }

            int leftIndex = index - 1;

            return InterpolatedValue(xTable, yTable, leftIndex, index, x);
        }

        #region Helpers

        private static float InterpolatedValue(float[] xs, float[] ys, int indexLeft, int indexRight, float xToInterp)
        {
            float xDelta = xs[indexRight] - xs[indexLeft];
            float yDelta = ys[indexRight] - ys[indexLeft];

            float pointOnXLine = xToInterp - xs[indexLeft];

            // The left x is strictly below the query and the right x is at or above it, so xDelta
            // is always positive and never zero. A query equal to the right x returns
            // ys[indexRight].
            return ys[indexLeft] + pointOnXLine / xDelta * yDelta;
        }

        private static double InterpolatedValue(double[] xs, double[] ys, int indexLeft, int indexRight, double xToInterp)
        {
            double xDelta = xs[indexRight] - xs[indexLeft];
            double yDelta = ys[indexRight] - ys[indexLeft];

            double pointOnXLine = xToInterp - xs[indexLeft];

            return ys[indexLeft] + pointOnXLine / xDelta * yDelta;
        }

        #endregion
    }
}
