using System;
using Cyvirel.ImageMath.Impl;
using Cyvirel.ImageMath.Interop;
using FenteRia;

namespace Cyvirel.ImageMath
{
    // Look-up-table wrappers other parts call; each validates, pins and calls its native routine like
    // the wrappers in PixelMath.cs.
    public static partial class PixelMath
    {
        /// <summary>
        /// outCube = lut[cube] for every pixel of every layer (lut has 256 entries). A nonzero maxIn
        /// limits the table to entries 0..maxIn: inputs above it give 0 when mask is set, lut[maxIn]
        /// otherwise. uniformity goes to the native routine unchanged.
        /// </summary>
        public static unsafe void ApplyLut(ref byte[,,] outCube, byte[,,] cube, byte[] lut, byte maxIn, bool mask, uint uniformity = 0)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "ApplyLut");
            InteropUtils.ValidateVectorLength(lut, byte.MaxValue + 1, "lut", "ApplyLut");
            Impl.Util.ValidateOutArray(ref outCube, cube);
            if (cube.Length == 0) return;
            fixed (byte* pIn = &cube[0, 0, 0], pOut = &outCube[0, 0, 0], pLut = &lut[0])
                ApplyLut(pIn, pOut, cube.Size(), cube.Layers(), pLut, maxIn, uniformity, mask);
        }

        /// <summary>
        /// outCube = lut[cube] for every pixel of every layer (16-bit input, float output); when mask is
        /// set, input values past the end of lut give defaultOut (otherwise lut's last entry). The float
        /// output buffer goes first and the 16-bit input second, as the WF (word in, float out) entry
        /// point's pointer types order them; lut's length goes with it.
        /// </summary>
        public static unsafe void ApplyLut(ref float[,,] outCube, ushort[,,] cube, float[] lut, ushort defaultOut, bool mask, uint uniformity = 0)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "ApplyLut");
            InteropUtils.ValidateNotEmpty(lut, "lut", "ApplyLut");
            Impl.Util.ValidateOutArray(ref outCube, ArrayUtil.Size(cube), (int)cube.Layers());
            if (cube.Length == 0) return;
            fixed (float* pOut = &outCube[0, 0, 0], pLut = &lut[0])
            fixed (ushort* pIn = &cube[0, 0, 0])
                ApplyLut(pOut, pIn, cube.Size(), cube.Layers(), pLut, (uint)lut.Length, defaultOut, uniformity, mask);
        }

        /// <summary>
        /// Gamma on a 16-bit image: out = max * (in / max) ^ gamma, where max is the image's largest
        /// value (an all-zero image is copied), through a 65536-entry table.
        /// </summary>
        public static unsafe void ApplyGamma(ref ushort[,] outIm, ushort[,] im, double gamma)
        {
            InteropUtils.ValidateNotNull(im, "im", "ApplyGamma");
            if (!(gamma > 0) || double.IsInfinity(gamma)) throw new ArgumentOutOfRangeException("gamma");
            Impl.Util.ValidateOutArray(ref outIm, im);
            if (im.Length == 0) return;
            ushort max = 0;
            foreach (ushort v in im) if (v > max) max = v;
            var lut = new ushort[ushort.MaxValue + 1];
            for (int i = 0; i < lut.Length; ++i)
                lut[i] = max == 0 ? (ushort)i : (ushort)Math.Min(ushort.MaxValue, Math.Round(max * Math.Pow(Math.Min(i, max) / (double)max, gamma)));
            fixed (ushort* pIn = &im[0, 0], pOut = &outIm[0, 0], pLut = &lut[0])
                ApplyLut(pIn, pOut, im.Size(), pLut);
        }
    }
}
