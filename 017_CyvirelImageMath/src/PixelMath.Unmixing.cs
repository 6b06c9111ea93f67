using System;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath.Impl;
using Cyvirel.ImageMath.Interop;
using FenteRia;

namespace Cyvirel.ImageMath
{
    /// <summary>
    /// Guards for jagged arrays.
    /// </summary>
    internal static class ArrayGuard
    {
        /// <summary>
        /// True when a has a first row to read (a is not null, not empty, and a[0] is not null).
        /// </summary>
        public static bool HasFirstRow<T>(T[][] a)
        {
            return a != null && a.Length > 0 && a[0] != null;
        }
    }

    // The shared bodies and wrappers PixelMath's public methods and other parts call; each validates,
    // pins and calls its native routine like the wrappers in PixelMath.cs.
    public static partial class PixelMath
    {
        /// <summary>
        /// Shared unmixing body. coeffs gets one plane per spectrum; fitError (cube size) and
        /// scaledSpectra (spectra size) are filled when given. The native routine gets the cube
        /// scale factors as scales, spectraToNormScale's factors (spectrum by band) as sigVects, the
        /// weights, the offsets (cube, then one per spectrum) as targets, and tolerance UnmixTolerance
        /// as error; it returns whether the fit succeeded.
        /// </summary>
        private static unsafe bool UnmixToCoefficients(ref float[,,] coeffs, float[,,] fitError, float[,] scaledSpectra,
            float[,] spectra, byte[,,] cube, LinearScaleInfo<double>[] spectraToNormScale,
            LinearScaleInfo<double> cubeToNormScale, double[] weights, bool allowNegativeCoeffs)
        {
            InteropUtils.ValidateNotNull(spectra, "spectra", "UnmixToCoefficients");
            InteropUtils.ValidateNotNull(spectraToNormScale, "spectraToNormScale", "UnmixToCoefficients");
            if (cubeToNormScale == null) throw new ArgumentNullException("cubeToNormScale");
            InteropUtils.ValidateNotNull(weights, "weights", "UnmixToCoefficients");
            ValidateSpectraToNormScale(spectra, cube, spectraToNormScale, cubeToNormScale, weights);
            int M = spectra.GetLength(0), P = cube.GetLength(2);
            for (int m = 0; m < M; ++m)
                if (spectraToNormScale[m] == null || spectraToNormScale[m].ScaleFactors.Length != P)
                    throw new ArgumentException("Dimension mismatch between scales and cube.");
            if (fitError != null) fitError.ValidateSize(cube.Size(), P, "fitError", "UnmixToCoefficients");
            if (scaledSpectra != null) scaledSpectra.ValidateSize(spectra.Size(), "scaledSpectra", "UnmixToCoefficients");
            Impl.Util.ValidateOutArray(ref coeffs, ArrayUtil.Size(cube), M);
            if (cube.Length == 0 || M == 0) return true;

            double[] scales = cubeToNormScale.ScaleFactors.ToArray();
            double[] sigVects = new double[M * P];
            double[] targets = new double[M + 1];
            targets[0] = cubeToNormScale.Offset;
            for (int m = 0; m < M; ++m)
            {
                targets[m + 1] = spectraToNormScale[m].Offset;
                for (int p = 0; p < P; ++p)
                    sigVects[m * P + p] = spectraToNormScale[m].ScaleFactors[p];
            }
            double meanError = 0;
            fixed (float* pOut = &coeffs[0, 0, 0], pSpectra = &spectra[0, 0])
            fixed (float* pFit = fitError, pScaled = scaledSpectra)
            fixed (byte* pCube = &cube[0, 0, 0])
            fixed (double* pScales = &scales[0], pSig = &sigVects[0], pWeights = &weights[0], pTargets = &targets[0])
                return UnmixWithFitError(pOut, fitError == null ? null : pFit, scaledSpectra == null ? null : pScaled, pSpectra, pCube,
                    (uint)M, cube.Size(), (uint)P, pScales, pSig, pWeights, pTargets, UnmixTolerance, allowNegativeCoeffs, &meanError);
        }

        /// <summary>
        /// Shared unmixing body. coeffs gets one plane per spectrum; fitError (cube size) and
        /// scaledSpectra (spectra size) are filled when given. The native routine gets the cube
        /// scale factors as scales, spectraToNormScale's factors (spectrum by band) as sigVects, the
        /// weights, the offsets (cube, then one per spectrum) as targets, and tolerance UnmixTolerance
        /// as error; it returns whether the fit succeeded.
        /// </summary>
        private static unsafe bool UnmixToCoefficients(ref float[,,] coeffs, float[,,] fitError, float[,] scaledSpectra,
            float[,] spectra, ushort[,,] cube, LinearScaleInfo<double>[] spectraToNormScale,
            LinearScaleInfo<double> cubeToNormScale, double[] weights, bool allowNegativeCoeffs)
        {
            InteropUtils.ValidateNotNull(spectra, "spectra", "UnmixToCoefficients");
            InteropUtils.ValidateNotNull(spectraToNormScale, "spectraToNormScale", "UnmixToCoefficients");
            if (cubeToNormScale == null) throw new ArgumentNullException("cubeToNormScale");
            InteropUtils.ValidateNotNull(weights, "weights", "UnmixToCoefficients");
            ValidateSpectraToNormScale(spectra, cube, spectraToNormScale, cubeToNormScale, weights);
            int M = spectra.GetLength(0), P = cube.GetLength(2);
            for (int m = 0; m < M; ++m)
                if (spectraToNormScale[m] == null || spectraToNormScale[m].ScaleFactors.Length != P)
                    throw new ArgumentException("Dimension mismatch between scales and cube.");
            if (fitError != null) fitError.ValidateSize(cube.Size(), P, "fitError", "UnmixToCoefficients");
            if (scaledSpectra != null) scaledSpectra.ValidateSize(spectra.Size(), "scaledSpectra", "UnmixToCoefficients");
            Impl.Util.ValidateOutArray(ref coeffs, ArrayUtil.Size(cube), M);
            if (cube.Length == 0 || M == 0) return true;

            double[] scales = cubeToNormScale.ScaleFactors.ToArray();
            double[] sigVects = new double[M * P];
            double[] targets = new double[M + 1];
            targets[0] = cubeToNormScale.Offset;
            for (int m = 0; m < M; ++m)
            {
                targets[m + 1] = spectraToNormScale[m].Offset;
                for (int p = 0; p < P; ++p)
                    sigVects[m * P + p] = spectraToNormScale[m].ScaleFactors[p];
            }
            double meanError = 0;
            fixed (float* pOut = &coeffs[0, 0, 0], pSpectra = &spectra[0, 0])
            fixed (float* pFit = fitError, pScaled = scaledSpectra)
            fixed (ushort* pCube = &cube[0, 0, 0])
            fixed (double* pScales = &scales[0], pSig = &sigVects[0], pWeights = &weights[0], pTargets = &targets[0])
                return UnmixWithFitError(pOut, fitError == null ? null : pFit, scaledSpectra == null ? null : pScaled, pSpectra, pCube,
                    (uint)M, cube.Size(), (uint)P, pScales, pSig, pWeights, pTargets, UnmixTolerance, allowNegativeCoeffs, &meanError);
        }

        /// <summary>
        /// Shared unmixing body. coeffs gets one plane per spectrum; fitError (cube size) and
        /// scaledSpectra (spectra size) are filled when given. The native routine gets the cube
        /// scale factors as scales, spectraToNormScale's factors (spectrum by band) as sigVects, the
        /// weights, the offsets (cube, then one per spectrum) as targets, and tolerance UnmixTolerance
        /// as error; it returns whether the fit succeeded.
        /// </summary>
        private static unsafe bool UnmixToCoefficients(ref float[,,] coeffs, float[,,] fitError, float[,] scaledSpectra,
            float[,] spectra, float[,,] cube, LinearScaleInfo<double>[] spectraToNormScale,
            LinearScaleInfo<double> cubeToNormScale, double[] weights, bool allowNegativeCoeffs)
        {
            InteropUtils.ValidateNotNull(spectra, "spectra", "UnmixToCoefficients");
            InteropUtils.ValidateNotNull(spectraToNormScale, "spectraToNormScale", "UnmixToCoefficients");
            if (cubeToNormScale == null) throw new ArgumentNullException("cubeToNormScale");
            InteropUtils.ValidateNotNull(weights, "weights", "UnmixToCoefficients");
            ValidateSpectraToNormScale(spectra, cube, spectraToNormScale, cubeToNormScale, weights);
            int M = spectra.GetLength(0), P = cube.GetLength(2);
            for (int m = 0; m < M; ++m)
                if (spectraToNormScale[m] == null || spectraToNormScale[m].ScaleFactors.Length != P)
                    throw new ArgumentException("Dimension mismatch between scales and cube.");
            if (fitError != null) fitError.ValidateSize(cube.Size(), P, "fitError", "UnmixToCoefficients");
            if (scaledSpectra != null) scaledSpectra.ValidateSize(spectra.Size(), "scaledSpectra", "UnmixToCoefficients");
            Impl.Util.ValidateOutArray(ref coeffs, ArrayUtil.Size(cube), M);
            if (cube.Length == 0 || M == 0) return true;

            double[] scales = cubeToNormScale.ScaleFactors.ToArray();
            double[] sigVects = new double[M * P];
            double[] targets = new double[M + 1];
            targets[0] = cubeToNormScale.Offset;
            for (int m = 0; m < M; ++m)
            {
                targets[m + 1] = spectraToNormScale[m].Offset;
                for (int p = 0; p < P; ++p)
                    sigVects[m * P + p] = spectraToNormScale[m].ScaleFactors[p];
            }
            double meanError = 0;
            fixed (float* pOut = &coeffs[0, 0, 0], pSpectra = &spectra[0, 0])
            fixed (float* pFit = fitError, pScaled = scaledSpectra)
            fixed (float* pCube = &cube[0, 0, 0])
            fixed (double* pScales = &scales[0], pSig = &sigVects[0], pWeights = &weights[0], pTargets = &targets[0])
                return UnmixWithFitError(pOut, fitError == null ? null : pFit, scaledSpectra == null ? null : pScaled, pSpectra, pCube,
                    (uint)M, cube.Size(), (uint)P, pScales, pSig, pWeights, pTargets, UnmixTolerance, allowNegativeCoeffs, &meanError);
        }

        /// <summary>
        /// Convergence tolerance handed to the native unmixing.
        /// </summary>
        private const double UnmixTolerance = 1e-9;

        /// <summary>
        /// result[y, x] = sum over layers l of (cube[y, x, l] + offset) * weights[l].
        /// </summary>
        public static unsafe void SpectralDotProduct(ref float[,] result, byte[,,] cube, double offset, double[] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDotProduct");
            InteropUtils.ValidateVectorLength(weights, (int)cube.Layers(), "weights", "SpectralDotProduct");
            Impl.Util.ValidateOutArray(ref result, ArrayUtil.Size(cube));
            if (cube.Length == 0) { Array.Clear(result, 0, result.Length); return; }
            fixed (float* pOut = &result[0, 0])
            fixed (byte* pCube = &cube[0, 0, 0])
            fixed (double* pWeights = &weights[0])
                SpectralDotProduct(pOut, pCube, cube.Size(), cube.Layers(), (uint)weights.Length, offset, pWeights);
        }

        /// <summary>
        /// lengths[y, x] = square root of the sum over layers l of ((cube[y, x, l] + offset) *
        /// weights[l]) squared; null weights count every layer with weight 1.
        /// </summary>
        public static unsafe void CartesianLength(ref float[,] lengths, byte[,,] cube, double offset, double[] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "CartesianLength");
            if (weights != null) InteropUtils.ValidateVectorLength(weights, (int)cube.Layers(), "weights", "CartesianLength");
            Impl.Util.ValidateOutArray(ref lengths, ArrayUtil.Size(cube));
            if (cube.Length == 0) { Array.Clear(lengths, 0, lengths.Length); return; }
            fixed (float* pOut = &lengths[0, 0])
            fixed (byte* pCube = &cube[0, 0, 0])
            fixed (double* pWeights = weights)
                CartesianLength(pOut, pCube, cube.Size(), (int)cube.Layers(), offset, weights == null ? null : pWeights);
        }

        /// <summary>
        /// result[y, x] = sum over layers l of (cube[y, x, l] + offset) * weights[l].
        /// </summary>
        public static unsafe void SpectralDotProduct(ref float[,] result, ushort[,,] cube, double offset, double[] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDotProduct");
            InteropUtils.ValidateVectorLength(weights, (int)cube.Layers(), "weights", "SpectralDotProduct");
            Impl.Util.ValidateOutArray(ref result, ArrayUtil.Size(cube));
            if (cube.Length == 0) { Array.Clear(result, 0, result.Length); return; }
            fixed (float* pOut = &result[0, 0])
            fixed (ushort* pCube = &cube[0, 0, 0])
            fixed (double* pWeights = &weights[0])
                SpectralDotProduct(pOut, pCube, cube.Size(), cube.Layers(), (uint)weights.Length, offset, pWeights);
        }

        /// <summary>
        /// lengths[y, x] = square root of the sum over layers l of ((cube[y, x, l] + offset) *
        /// weights[l]) squared; null weights count every layer with weight 1.
        /// </summary>
        public static unsafe void CartesianLength(ref float[,] lengths, ushort[,,] cube, double offset, double[] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "CartesianLength");
            if (weights != null) InteropUtils.ValidateVectorLength(weights, (int)cube.Layers(), "weights", "CartesianLength");
            Impl.Util.ValidateOutArray(ref lengths, ArrayUtil.Size(cube));
            if (cube.Length == 0) { Array.Clear(lengths, 0, lengths.Length); return; }
            fixed (float* pOut = &lengths[0, 0])
            fixed (ushort* pCube = &cube[0, 0, 0])
            fixed (double* pWeights = weights)
                CartesianLength(pOut, pCube, cube.Size(), (int)cube.Layers(), offset, weights == null ? null : pWeights);
        }

        /// <summary>
        /// result[y, x] = sum over layers l of (cube[y, x, l] + offset) * weights[l].
        /// </summary>
        public static unsafe void SpectralDotProduct(ref float[,] result, float[,,] cube, double offset, double[] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDotProduct");
            InteropUtils.ValidateVectorLength(weights, (int)cube.Layers(), "weights", "SpectralDotProduct");
            Impl.Util.ValidateOutArray(ref result, ArrayUtil.Size(cube));
            if (cube.Length == 0) { Array.Clear(result, 0, result.Length); return; }
            fixed (float* pOut = &result[0, 0])
            fixed (float* pCube = &cube[0, 0, 0])
            fixed (double* pWeights = &weights[0])
                SpectralDotProduct(pOut, pCube, cube.Size(), (uint)weights.Length, offset, pWeights);
        }

        /// <summary>
        /// lengths[y, x] = square root of the sum over layers l of ((cube[y, x, l] + offset) *
        /// weights[l]) squared; null weights count every layer with weight 1.
        /// </summary>
        public static unsafe void CartesianLength(ref float[,] lengths, float[,,] cube, double offset, double[] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "CartesianLength");
            if (weights != null) InteropUtils.ValidateVectorLength(weights, (int)cube.Layers(), "weights", "CartesianLength");
            Impl.Util.ValidateOutArray(ref lengths, ArrayUtil.Size(cube));
            if (cube.Length == 0) { Array.Clear(lengths, 0, lengths.Length); return; }
            fixed (float* pOut = &lengths[0, 0])
            fixed (float* pCube = &cube[0, 0, 0])
            fixed (double* pWeights = weights)
                CartesianLength(pOut, pCube, cube.Size(), (int)cube.Layers(), offset, weights == null ? null : pWeights);
        }


        /// <summary>
        /// One output layer per row k of weights: result[y, x, k] = sum over layers l of
        /// (cube[y, x, l] + offset) * weights[k, l].
        /// </summary>
        public static void SpectralDotProduct(ref float[,,] result, byte[,,] cube, double offset, double[,] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDotProduct");
            InteropUtils.ValidateNotNull(weights, "weights", "SpectralDotProduct");
            int outputs = weights.GetLength(0), layers = weights.GetLength(1);
            Impl.Util.ValidateOutArray(ref result, ArrayUtil.Size(cube), outputs);
            var row = new double[layers];
            float[,] plane = null;
            for (int k = 0; k < outputs; ++k)
            {
                for (int l = 0; l < layers; ++l) row[l] = weights[k, l];
                SpectralDotProduct(ref plane, cube, offset, row);
                General.InsertPlane(ref result, plane, k);
            }
        }

        /// <summary>
        /// One output layer per row k of weights: result[y, x, k] = sum over layers l of
        /// (cube[y, x, l] + offset) * weights[k, l].
        /// </summary>
        public static void SpectralDotProduct(ref float[,,] result, ushort[,,] cube, double offset, double[,] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDotProduct");
            InteropUtils.ValidateNotNull(weights, "weights", "SpectralDotProduct");
            int outputs = weights.GetLength(0), layers = weights.GetLength(1);
            Impl.Util.ValidateOutArray(ref result, ArrayUtil.Size(cube), outputs);
            var row = new double[layers];
            float[,] plane = null;
            for (int k = 0; k < outputs; ++k)
            {
                for (int l = 0; l < layers; ++l) row[l] = weights[k, l];
                SpectralDotProduct(ref plane, cube, offset, row);
                General.InsertPlane(ref result, plane, k);
            }
        }

        /// <summary>
        /// One output layer per row k of weights: result[y, x, k] = sum over layers l of
        /// (cube[y, x, l] + offset) * weights[k, l].
        /// </summary>
        public static void SpectralDotProduct(ref float[,,] result, float[,,] cube, double offset, double[,] weights)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "SpectralDotProduct");
            InteropUtils.ValidateNotNull(weights, "weights", "SpectralDotProduct");
            int outputs = weights.GetLength(0), layers = weights.GetLength(1);
            Impl.Util.ValidateOutArray(ref result, ArrayUtil.Size(cube), outputs);
            var row = new double[layers];
            float[,] plane = null;
            for (int k = 0; k < outputs; ++k)
            {
                for (int l = 0; l < layers; ++l) row[l] = weights[k, l];
                SpectralDotProduct(ref plane, cube, offset, row);
                General.InsertPlane(ref result, plane, k);
            }
        }
    }
}