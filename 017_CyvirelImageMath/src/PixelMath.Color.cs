using System;
using System.Drawing;
using Cyvirel.ImageMath.Interop;
using FenteRia;

namespace Cyvirel.ImageMath
{
    // Colour-correction wrappers other parts call; they validate, arrange the 16-bit source, pin and
    // call the native routine like the wrappers in PixelMath.cs.
    public static partial class PixelMath
    {
        /// <summary>
        /// 16-bit red, green and blue planes (byte buffers of imSize words each) to 8-bit BGR: offset
        /// is subtracted (held at 0), (R, G, B) is multiplied by the 3x3 matrix, and each result
        /// indexes gammaLut directly (values past its end take the last entry). result holds 3 bytes
        /// per pixel; a buffer at least that long is reused.
        /// </summary>
        public static unsafe void ApplyColorCorrectionWithGamma(ref byte[] result, byte[] red, byte[] green, byte[] blue,
            Size imSize, double[,] matrix, ushort offset, byte[] gammaLut)
        {
            int n = imSize.Width * imSize.Height;
            InteropUtils.ValidateVectorLength(red, n * 2, "red", "ApplyColorCorrectionWithGamma");
            InteropUtils.ValidateVectorLength(green, n * 2, "green", "ApplyColorCorrectionWithGamma");
            InteropUtils.ValidateVectorLength(blue, n * 2, "blue", "ApplyColorCorrectionWithGamma");
            ushort[] lut = ValidateColorCorrection(matrix, gammaLut);
            if (result == null || result.Length < n * 3) result = new byte[n * 3];
            if (n == 0) return;
            // One buffer holds blue, green, then red, each less offset, so red directly follows green.
            var source = new ushort[3 * n];
            SubtractOffset(blue, source, 0, n, offset);
            SubtractOffset(green, source, n, n, offset);
            SubtractOffset(red, source, 2 * n, n, offset);
            fixed (byte* pResult = &result[0])
            fixed (ushort* pSource = &source[0], pLut = &lut[0])
            fixed (double* pMatrix = &matrix[0, 0])
                ApplyColorCorrectionWithGamma(pResult, (byte*)pSource, (byte*)(pSource + n), (uint)(n * sizeof(ushort)), imSize.ToSizePI(),
                    pLut, pLut, pLut, (uint)lut.Length, (ushort)(lut.Length - 1), pMatrix, null, 0);
        }

        /// <summary>
        /// Cube form: cube holds blue, green and red layers of 16-bit data; result is [row, column, 3]
        /// BGR. See the plane form for the correction.
        /// </summary>
        public static unsafe void ApplyColorCorrectionWithGamma(ref byte[,,] result, ushort[,,] cube, double[,] matrix, ushort offset, byte[] gammaLut)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "ApplyColorCorrectionWithGamma");
            InteropUtils.ValidateLayers(cube, 3, "cube", "ApplyColorCorrectionWithGamma");
            ushort[] lut = ValidateColorCorrection(matrix, gammaLut);
            Impl.Util.ValidateOutArray(ref result, ArrayUtil.Size(cube), 3);
            if (cube.Length == 0) return;
            var source = new ushort[cube.Length];
            Buffer.BlockCopy(cube, 0, source, 0, cube.Length * sizeof(ushort));
            for (int i = 0; i < source.Length; ++i)
                source[i] = source[i] > offset ? (ushort)(source[i] - offset) : (ushort)0;
            fixed (byte* pResult = &result[0, 0, 0])
            fixed (ushort* pSource = &source[0], pLut = &lut[0])
            fixed (double* pMatrix = &matrix[0, 0])
                ApplyColorCorrectionWithGamma(pResult, (byte*)pSource, null, (uint)(source.Length * sizeof(ushort)), cube.Size(),
                    pLut, pLut, pLut, (uint)lut.Length, (ushort)(lut.Length - 1), pMatrix, null, 0);
        }

        /// <summary>
        /// Checks the 3x3 matrix and the table (1 to 65536 entries) and widens the table to 16 bits.
        /// </summary>
        static ushort[] ValidateColorCorrection(double[,] matrix, byte[] gammaLut)
        {
            InteropUtils.ValidateNotNull(matrix, "matrix", "ApplyColorCorrectionWithGamma");
            if (matrix.GetLength(0) != 3 || matrix.GetLength(1) != 3)
                throw new ArgumentException("matrix must be 3 x 3 in ApplyColorCorrectionWithGamma");
            InteropUtils.ValidateNotEmpty(gammaLut, "gammaLut", "ApplyColorCorrectionWithGamma");
            if (gammaLut.Length > ushort.MaxValue + 1)
                throw new ArgumentException("gammaLut may hold at most 65536 entries in ApplyColorCorrectionWithGamma");
            return Array.ConvertAll(gammaLut, v => (ushort)v);
        }

        static void SubtractOffset(byte[] words, ushort[] target, int start, int count, ushort offset)
        {
            Buffer.BlockCopy(words, 0, target, start * sizeof(ushort), count * sizeof(ushort));
            for (int i = start; i < start + count; ++i)
                target[i] = target[i] > offset ? (ushort)(target[i] - offset) : (ushort)0;
        }
    }
}
