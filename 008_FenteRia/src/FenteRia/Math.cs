using System;

namespace FenteRia
{
    /// <summary>
    /// Snaps a positive value to a tidy 1-1.2-1.5-2-2.5-3-4-5-6-8-10 step, for example for axis
    /// ticks.
    /// </summary>
    public class PrettyNumber
    {
        private double m_value, m_exponent, m_mantissa;
        private static double[] m_snapTo;
        /// <summary>
        /// Lazy static cache; racing threads can build the array twice, but each copy holds the
        /// same values.
        /// </summary>
        private static double[] SnapPoints => m_snapTo ?? (m_snapTo = new[] {1, 1.2, 1.5, 2, 2.5, 3, 4, 5, 6, 8, 10});

        public PrettyNumber(double value)
        {
            m_value = value;
            // Assumes value > 0: zero gives -infinity and negatives give NaN, and neither snaps to
            // anything sensible.
            var logVal = Math.Log10(value);
            m_exponent = Math.Floor(logVal);
            // Mantissa lies in [1, 10); e.g. 0.037 gives exponent -2 and mantissa 3.7.
            m_mantissa = value/Math.Pow(10, m_exponent);
        }

        /// <summary>
        /// Smallest snap point at or above the mantissa; 3.7e-2 gives 4e-2 = 0.04. Returns 0 only
        /// when the mantissa is NaN.
        /// </summary>
        public double NextLarger()
        {
            foreach (var p in SnapPoints)
            {
                if (p >= m_mantissa)
                    return ValueForPoint(p);
            }
            return 0;
        }

        /// <summary>
        /// Largest snap point at or below the mantissa; 3.7e-2 gives 3e-2 = 0.03. Returns 0 only
        /// when the mantissa is NaN.
        /// </summary>
        public double NextSmaller()
        {
            for (var i = SnapPoints.Length - 1; i >= 0; i--)
            {
                var p = SnapPoints[i];
                if (p <= m_mantissa)
                    return ValueForPoint(p);
            }
            return 0;
        }

        private double ValueForPoint(double p)
        {
            return p*Math.Pow(10, m_exponent);
        }
    }

    /// <summary>
    /// Performs interpolation between X values in a table of X->Y values.
    /// The X values must be in strictly ascending order.
    /// The X and Y tables should be the same length.
    /// Implements a linear interpolation between values of the table.
    /// </summary>
    public class InterpolateAscendingX
    {
        #region Interpolating Functions
        /// <summary>
        /// Performs a linear interpolation using the values of xTable and yTable.
        /// </summary>
        /// <param name="xTable">The x-coordinates of values that are to be factored into the interpolation</param>
        /// <param name="yTable">The y-coordinates of values that are to be factored into the interpolation</param>
        /// <param name="xToInterp">x-coordinates for which to return an interpolated
        /// value.</param>
        public static float[] Linear(float[] xTable, float[] yTable, float[] xToInterp)
        {
            var vals = new float[xToInterp.Length];
            for (var i = 0; i < xToInterp.Length; i++)
                vals[i] = Linear(xTable, yTable, xToInterp[i]);
            return vals;
        }

        public static double[] Linear(double[] xTable, double[] yTable, double[] xToInterp)
        {
            var vals = new double[xToInterp.Length];
            for (var i = 0; i < xToInterp.Length; i++)
                vals[i] = Linear(xTable, yTable, xToInterp[i]);
            return vals;
        }

        /// <summary>
        /// Performs a linear interpolation using the values of xTable and yTable.
        /// </summary>
        /// <param name="xTable">The x-coordinates of values that are to be factored into the interpolation</param>
        /// <param name="yTable">The y-coordinates of values that are to be factored into the interpolation</param>
        /// <param name="x">The x-coordinate for which to return an interpolated value. </param>
        /// <returns></returns>
        public static float Linear(float[] xTable, float[] yTable, float x)
        {
            // Finds the first X at or above x; the segment used is [up-1, up].
            var up = 0; //The upper part of the range
            while (up < xTable.Length && xTable[up] < x)
                ++up;
            // Any x past the last entry throws, and so does an empty table.
            if (up == xTable.Length)
                throw new Exception("X value lies above xTable");
            // x at or below the first entry: only an exact match with the first X succeeds.
            if (up == 0)
            {
                if (xTable[up] == x)
                    return yTable[up];
                throw new Exception("X value lies below xTable");
            }
            var lower = up - 1;
            // A repeated X value makes deltaX zero, which gives infinity or NaN.
            return Linear(xTable, yTable, lower, up, x);
        }

        public static double Linear(double[] xTable, double[] yTable, double x)
        {
            var up = 0; //The upper part of the range
            //The first condition prevents reading past the end of the x table
            //if X is greater than the range of the x table passed in
            while (up < xTable.Length && xTable[up] < x)
                ++up;
            if (up == xTable.Length)
                throw new Exception("X value lies above xTable");
            if (up == 0)
            {
                if (xTable[up] == x)
                    return yTable[up];
                throw new Exception("X value lies below xTable");
            }
            var lower = up - 1;
            return Linear(xTable, yTable, lower, up, x);
        }
        #endregion

        #region Private Interpolation Functions
        /// <summary>
        /// Computes a linear interpolation between xTable[lowerIndex] and xTable[upperIndex]
        /// </summary>
        /// <param name="xTable"></param>
        /// <param name="yTable"></param>
        /// <param name="lowerIndex"></param>
        /// <param name="upperIndex"></param>
        /// <param name="x">x is assumed to lie between xTable[lowerIndex] and xTable[upperIndex].  If it does not,
        /// the interpolation will be an extrapolation instead.</param>
        private static float Linear(float[] xTable, float[] yTable, int lowerIndex, int upperIndex, float x)
        {
            var deltaX = xTable[upperIndex] - xTable[lowerIndex];
            var deltaY = yTable[upperIndex] - yTable[lowerIndex];
            var deltaXFromLower = x - xTable[lowerIndex];
            // Example: X {0,10}, Y {100,200}, x=2.5 gives 100 + (2.5/10)*100 = 125.
            return yTable[lowerIndex] + ((deltaXFromLower/deltaX)*deltaY);
        }
        private static double Linear(double[] xTable, double[] yTable, int lowerIndex, int upperIndex, double x)
        {
            var deltaX = xTable[upperIndex] - xTable[lowerIndex];
            var deltaY = yTable[upperIndex] - yTable[lowerIndex];
            var deltaXFromLower = x - xTable[lowerIndex];
            return yTable[lowerIndex] + ((deltaXFromLower/deltaX)*deltaY);
        }
        #endregion
    }
}
