using System;
using Cyvirel.ImageMath.Impl;
using FenteRia;

namespace Cyvirel.ImageMath
{
    // Spectral baseline subtraction (004's ImageOperations.BaselineSubtract calls these).
    public static partial class PixelMath
    {
        /// <summary>
        /// Removes a baseline spectrum from every pixel spectrum of cube. Both are first taken into
        /// the same units: the pixel y[l] = (cube[l] + cubeScaling.Offset) * cubeScaling factor l and
        /// the baseline b[l] = (baseline[l] + baselineScaling.Offset) * baselineScaling factor l (a
        /// scaling with one factor uses it for every layer). The largest k >= 0 with y - k b >= 0 in
        /// every layer where b > 0 is subtracted (k = min of y[l] / b[l]), and the result is turned
        /// back into cube units, rounded and held to the pixel type. result may be cube.
        /// </summary>
        public static void BaselineSubtract(ref byte[,,] result, byte[,,] cube, float[] baseline,
            ILinearScaleInfo<double> cubeScaling, ILinearScaleInfo<double> baselineScaling)
        {
            BaselineSubtractCore(ref result, cube, baseline, cubeScaling, baselineScaling, v => v,
                v => (byte)Math.Max(0, Math.Min(byte.MaxValue, Math.Round(v))));
        }

        public static void BaselineSubtract(ref ushort[,,] result, ushort[,,] cube, float[] baseline,
            ILinearScaleInfo<double> cubeScaling, ILinearScaleInfo<double> baselineScaling)
        {
            BaselineSubtractCore(ref result, cube, baseline, cubeScaling, baselineScaling, v => v,
                v => (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(v))));
        }

        public static void BaselineSubtract(ref float[,,] result, float[,,] cube, float[] baseline,
            ILinearScaleInfo<double> cubeScaling, ILinearScaleInfo<double> baselineScaling)
        {
            BaselineSubtractCore(ref result, cube, baseline, cubeScaling, baselineScaling, v => v, v => (float)v);
        }

        private static void BaselineSubtractCore<T>(ref T[,,] result, T[,,] cube, float[] baseline,
            ILinearScaleInfo<double> cubeScaling, ILinearScaleInfo<double> baselineScaling,
            Func<T, double> toDouble, Func<double, T> fromDouble)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "BaselineSubtract");
            if (cubeScaling == null) throw new ArgumentNullException("cubeScaling");
            if (baselineScaling == null) throw new ArgumentNullException("baselineScaling");
            int h = cube.GetLength(0), w = cube.GetLength(1), layers = cube.GetLength(2);
            InteropUtils.ValidateVectorLength(baseline, layers, "baseline", "BaselineSubtract");
            double[] cf = ScaleFactorsFor(cubeScaling, layers, "cubeScaling");
            double[] bf = ScaleFactorsFor(baselineScaling, layers, "baselineScaling");
            Util.ValidateOutArray(ref result, cube);

            var b = new double[layers];
            for (int l = 0; l < layers; ++l)
                b[l] = (baseline[l] + baselineScaling.Offset) * bf[l];
            var y = new double[layers];
            for (int r = 0; r < h; ++r)
                for (int c = 0; c < w; ++c)
                {
                    double k = double.PositiveInfinity;
                    for (int l = 0; l < layers; ++l)
                    {
                        y[l] = (toDouble(cube[r, c, l]) + cubeScaling.Offset) * cf[l];
                        if (b[l] > 0) k = Math.Min(k, y[l] / b[l]);
                    }
                    if (double.IsInfinity(k) || double.IsNaN(k) || k < 0) k = 0;
                    for (int l = 0; l < layers; ++l)
                        result[r, c, l] = cf[l] == 0 ? cube[r, c, l] : fromDouble((y[l] - k * b[l]) / cf[l] - cubeScaling.Offset);
                }
        }

        private static double[] ScaleFactorsFor(ILinearScaleInfo<double> scaling, int layers, string name)
        {
            double[] f = scaling.ScaleFactors;
            if (f == null || (f.Length != 1 && f.Length != layers))
                throw new ArgumentException(string.Format("{0} needs one scale factor or one per layer ({1}).", name, layers), name);
            var res = new double[layers];
            for (int l = 0; l < layers; ++l)
                res[l] = f.Length == 1 ? f[0] : f[l];
            return res;
        }
    }
}
