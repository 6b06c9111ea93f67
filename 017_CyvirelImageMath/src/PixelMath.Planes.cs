using System;
using System.Runtime.InteropServices;
using Cyvirel.ImageMath.Impl;
using Cyvirel.ImageMath.Interop;
using FenteRia;

namespace Cyvirel.ImageMath
{
    // Optical-density and plane-unmixing wrappers other parts call; each validates, pins and calls
    // its native routine like the wrappers in PixelMath.cs.
    public static partial class PixelMath
    {
        /// <summary>
        /// Optical density of each cube pixel against the per-layer reference rOrigin. offset (the
        /// dark level of both) goes to the native routine as its double argument.
        /// </summary>
        public static unsafe void ConvertToOd(ref float[,,] odCube, byte[,,] cube, byte[] rOrigin, double offset)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "ConvertToOd");
            InteropUtils.ValidateVectorLength(rOrigin, (int)cube.Layers(), "rOrigin", "ConvertToOd");
            Impl.Util.ValidateOutArray(ref odCube, ArrayUtil.Size(cube), (int)cube.Layers());
            if (cube.Length == 0) return;
            fixed (float* pOut = &odCube[0, 0, 0])
            fixed (byte* pIn = &cube[0, 0, 0], pRef = &rOrigin[0])
                ConvertToOptDensity(pOut, pIn, cube.Size(), cube.Layers(), pRef, offset);
        }

        /// <summary>
        /// Optical density of each cube pixel against the per-layer reference rOrigin. offset (the
        /// dark level of both) goes to the native routine as its double argument.
        /// </summary>
        public static unsafe void ConvertToOd(ref float[,,] odCube, ushort[,,] cube, ushort[] rOrigin, double offset)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "ConvertToOd");
            InteropUtils.ValidateVectorLength(rOrigin, (int)cube.Layers(), "rOrigin", "ConvertToOd");
            Impl.Util.ValidateOutArray(ref odCube, ArrayUtil.Size(cube), (int)cube.Layers());
            if (cube.Length == 0) return;
            fixed (float* pOut = &odCube[0, 0, 0])
            fixed (ushort* pIn = &cube[0, 0, 0], pRef = &rOrigin[0])
                ConvertToOptDensity(pOut, pIn, cube.Size(), cube.Layers(), pRef, offset);
        }

        /// <summary>
        /// Optical density of each cube pixel against the per-layer reference rOrigin. offset (the
        /// dark level of both) goes to the native routine as its double argument.
        /// </summary>
        public static unsafe void ConvertToOd(ref float[,,] odCube, float[,,] cube, float[] rOrigin, double offset)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "ConvertToOd");
            InteropUtils.ValidateVectorLength(rOrigin, (int)cube.Layers(), "rOrigin", "ConvertToOd");
            Impl.Util.ValidateOutArray(ref odCube, ArrayUtil.Size(cube), (int)cube.Layers());
            if (cube.Length == 0) return;
            fixed (float* pOut = &odCube[0, 0, 0])
            fixed (float* pIn = &cube[0, 0, 0], pRef = &rOrigin[0])
                ConvertToOptDensity(pOut, pIn, cube.Size(), cube.Layers(), pRef, offset);
        }

        /// <summary>
        /// result = sum over i of weights[i] * srcImages[i], pixel by pixel, for 8-bit planes of equal
        /// length.
        /// </summary>
        public static unsafe void UnmixPlanes(ref byte[] result, byte[][] srcImages, double[] weights)
        {
            int n = ValidatePlanes(srcImages, weights, 1, "UnmixPlanes");
            Impl.Util.ValidateOutArray(ref result, n);
            if (n == 0) return;
            var handles = Pin(srcImages, out IntPtr[] pointers);
            try
            {
                fixed (byte* pOut = &result[0])
                fixed (IntPtr* pPlanes = &pointers[0])
                fixed (double* pWeights = &weights[0])
                    UnmixPlanes(pOut, (byte**)pPlanes, (uint)srcImages.Length, (uint)n, pWeights);
            }
            finally { Unpin(handles); }
        }

        public static void UnmixPlanes(ref byte[] result, byte[][] srcImages, float[] weights)
        {
            InteropUtils.ValidateNotNull(weights, "weights", "UnmixPlanes");
            UnmixPlanes(ref result, srcImages, Array.ConvertAll(weights, w => (double)w));
        }

        /// <summary>
        /// As UnmixPlanes, for byte buffers holding 16-bit pixels.
        /// </summary>
        public static unsafe void UnmixPlanesAsWord(ref byte[] result, byte[][] srcImages, double[] weights)
        {
            int n = ValidatePlanes(srcImages, weights, 2, "UnmixPlanesAsWord");
            Impl.Util.ValidateOutArray(ref result, n * 2);
            if (n == 0) return;
            var handles = Pin(srcImages, out IntPtr[] pointers);
            try
            {
                fixed (byte* pOut = &result[0])
                fixed (IntPtr* pPlanes = &pointers[0])
                fixed (double* pWeights = &weights[0])
                    UnmixPlanes((ushort*)pOut, (ushort**)pPlanes, (uint)srcImages.Length, (uint)n, pWeights);
            }
            finally { Unpin(handles); }
        }

        public static void UnmixPlanesAsWord(ref byte[] result, byte[][] srcImages, float[] weights)
        {
            InteropUtils.ValidateNotNull(weights, "weights", "UnmixPlanesAsWord");
            UnmixPlanesAsWord(ref result, srcImages, Array.ConvertAll(weights, w => (double)w));
        }

        /// <summary>
        /// Pixel count per plane; all planes must hold the same whole number of pixels.
        /// </summary>
        static int ValidatePlanes(byte[][] srcImages, double[] weights, int bytesPerPixel, string func)
        {
            InteropUtils.ValidateNotEmpty(srcImages, "srcImages", func);
            InteropUtils.ValidateVectorLength(weights, srcImages.Length, "weights", func);
            int length = srcImages[0] == null ? 0 : srcImages[0].Length;
            foreach (var plane in srcImages)
                InteropUtils.ValidateVectorLength(plane, length, "srcImages", func);
            if (length % bytesPerPixel != 0)
                throw new ArgumentException("Plane length is not a whole number of pixels in " + func);
            return length / bytesPerPixel;
        }

        static GCHandle[] Pin(byte[][] planes, out IntPtr[] pointers)
        {
            var handles = new GCHandle[planes.Length];
            pointers = new IntPtr[planes.Length];
            for (int i = 0; i < planes.Length; ++i)
            {
                handles[i] = GCHandle.Alloc(planes[i], GCHandleType.Pinned);
                pointers[i] = handles[i].AddrOfPinnedObject();
            }
            return handles;
        }

        static void Unpin(GCHandle[] handles)
        {
            foreach (var h in handles)
                if (h.IsAllocated) h.Free();
        }

        /// <summary>
        /// Optical density of each cube pixel against the reference cube of the same shape (pixel by
        /// pixel); offset goes to the native routine as its double argument.
        /// </summary>
        public static unsafe void ConvertToOd(ref float[,,] odCube, byte[,,] cube, byte[,,] reference, double offset)
        {
            InteropUtils.ValidateNotNull(cube, "cube", "ConvertToOd");
            InteropUtils.ValidateSizesMatch(cube, reference, "cube", "reference", "ConvertToOd");
            InteropUtils.ValidateLayers(reference, (int)cube.Layers(), "reference", "ConvertToOd");
            Impl.Util.ValidateOutArray(ref odCube, ArrayUtil.Size(cube), (int)cube.Layers());
            if (cube.Length == 0) return;
            fixed (float* pOut = &odCube[0, 0, 0])
            fixed (byte* pIn = &cube[0, 0, 0], pRef = &reference[0, 0, 0])
                ConvertImageToOptDensity(pOut, pIn, cube.Size(), cube.Layers(), pRef, offset);
        }
    }
}