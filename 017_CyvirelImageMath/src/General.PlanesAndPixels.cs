using System;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath.Impl;
using Cyvirel.ImageMath.Interop;
using FenteRia;

namespace Cyvirel.ImageMath
{
    // Plane/cube and pixel wrappers other parts call; each validates, pins and calls its native
    // routine like the wrappers in General.cs.
    public static partial class General
    {
        /// <summary>
        /// Builds a [row, column, layer] cube from unmanaged planes of planeSize byte pixels each;
        /// layer i is planes[i].
        /// </summary>
        public static unsafe void CubeFromPlanes(ref byte[,,] cube, IntPtr[] planes, Size planeSize)
        {
            InteropUtils.ValidateNotEmpty(planes, "planes", "CubeFromPlanes");
            foreach (var p in planes) InteropUtils.ValidateNotNull(p, "planes", "CubeFromPlanes");
            if (planeSize.Width < 0 || planeSize.Height < 0) throw new ArgumentOutOfRangeException("planeSize");
            Util.ValidateOutArray(ref cube, planeSize, planes.Length);
            if (cube.Length == 0) return;
            fixed (byte* pCube = &cube[0, 0, 0])
            fixed (IntPtr* pPlanes = &planes[0])
                CubeFromPlanesB(pCube, pPlanes, planeSize.ToSizePI(), (uint)planes.Length);
        }

        /// <summary>
        /// outCube gets the layers of inCube whose entry in includedLayers is true, in order. The
        /// native routine gets the input layer count, the output layer count (nMinPlane) and the
        /// input layer index of each output layer.
        /// </summary>
        public static unsafe void ExtractCube(ref byte[,,] outCube, byte[,,] inCube, bool[] includedLayers)
        {
            InteropUtils.ValidateNotNull(inCube, "inCube", "ExtractCube");
            InteropUtils.ValidateVectorLength(includedLayers, inCube.GetLength(2), "includedLayers", "ExtractCube");
            int[] indices = Enumerable.Range(0, includedLayers.Length).Where(i => includedLayers[i]).ToArray();
            if (ReferenceEquals(outCube, inCube)) outCube = null;
            Util.ValidateOutArray(ref outCube, ArrayUtil.Size(inCube), indices.Length);
            if (outCube.Length == 0) return;
            fixed (byte* pOut = &outCube[0, 0, 0], pIn = &inCube[0, 0, 0])
            fixed (int* pIndices = &indices[0])
                ExtractCubeB(pOut, pIn, inCube.Size(), inCube.Layers(), (uint)indices.Length, pIndices);
        }

        /// <summary>
        /// Builds a [row, column, layer] cube from unmanaged planes of planeSize ushort pixels each;
        /// layer i is planes[i].
        /// </summary>
        public static unsafe void CubeFromPlanes(ref ushort[,,] cube, IntPtr[] planes, Size planeSize)
        {
            InteropUtils.ValidateNotEmpty(planes, "planes", "CubeFromPlanes");
            foreach (var p in planes) InteropUtils.ValidateNotNull(p, "planes", "CubeFromPlanes");
            if (planeSize.Width < 0 || planeSize.Height < 0) throw new ArgumentOutOfRangeException("planeSize");
            Util.ValidateOutArray(ref cube, planeSize, planes.Length);
            if (cube.Length == 0) return;
            fixed (ushort* pCube = &cube[0, 0, 0])
            fixed (IntPtr* pPlanes = &planes[0])
                CubeFromPlanesW(pCube, pPlanes, planeSize.ToSizePI(), (uint)planes.Length);
        }

        /// <summary>
        /// outCube gets the layers of inCube whose entry in includedLayers is true, in order. The
        /// native routine gets the input layer count, the output layer count (nMinPlane) and the
        /// input layer index of each output layer.
        /// </summary>
        public static unsafe void ExtractCube(ref ushort[,,] outCube, ushort[,,] inCube, bool[] includedLayers)
        {
            InteropUtils.ValidateNotNull(inCube, "inCube", "ExtractCube");
            InteropUtils.ValidateVectorLength(includedLayers, inCube.GetLength(2), "includedLayers", "ExtractCube");
            int[] indices = Enumerable.Range(0, includedLayers.Length).Where(i => includedLayers[i]).ToArray();
            if (ReferenceEquals(outCube, inCube)) outCube = null;
            Util.ValidateOutArray(ref outCube, ArrayUtil.Size(inCube), indices.Length);
            if (outCube.Length == 0) return;
            fixed (ushort* pOut = &outCube[0, 0, 0], pIn = &inCube[0, 0, 0])
            fixed (int* pIndices = &indices[0])
                ExtractCubeW(pOut, pIn, inCube.Size(), inCube.Layers(), (uint)indices.Length, pIndices);
        }

        /// <summary>
        /// Builds a [row, column, layer] cube from unmanaged planes of planeSize float pixels each;
        /// layer i is planes[i].
        /// </summary>
        public static unsafe void CubeFromPlanes(ref float[,,] cube, IntPtr[] planes, Size planeSize)
        {
            InteropUtils.ValidateNotEmpty(planes, "planes", "CubeFromPlanes");
            foreach (var p in planes) InteropUtils.ValidateNotNull(p, "planes", "CubeFromPlanes");
            if (planeSize.Width < 0 || planeSize.Height < 0) throw new ArgumentOutOfRangeException("planeSize");
            Util.ValidateOutArray(ref cube, planeSize, planes.Length);
            if (cube.Length == 0) return;
            fixed (float* pCube = &cube[0, 0, 0])
            fixed (IntPtr* pPlanes = &planes[0])
                CubeFromPlanesF(pCube, pPlanes, planeSize.ToSizePI(), (uint)planes.Length);
        }

        /// <summary>
        /// outCube gets the layers of inCube whose entry in includedLayers is true, in order. The
        /// native routine gets the input layer count, the output layer count (nMinPlane) and the
        /// input layer index of each output layer.
        /// </summary>
        public static unsafe void ExtractCube(ref float[,,] outCube, float[,,] inCube, bool[] includedLayers)
        {
            InteropUtils.ValidateNotNull(inCube, "inCube", "ExtractCube");
            InteropUtils.ValidateVectorLength(includedLayers, inCube.GetLength(2), "includedLayers", "ExtractCube");
            int[] indices = Enumerable.Range(0, includedLayers.Length).Where(i => includedLayers[i]).ToArray();
            if (ReferenceEquals(outCube, inCube)) outCube = null;
            Util.ValidateOutArray(ref outCube, ArrayUtil.Size(inCube), indices.Length);
            if (outCube.Length == 0) return;
            fixed (float* pOut = &outCube[0, 0, 0], pIn = &inCube[0, 0, 0])
            fixed (int* pIndices = &indices[0])
                ExtractCubeF(pOut, pIn, inCube.Size(), inCube.Layers(), (uint)indices.Length, pIndices);
        }

        /// <summary>
        /// Raw form: image holds imSize pixels of samplesPerPixel interleaved byte samples; plane
        /// receives sample planeNdx of every pixel (imSize.Width * imSize.Height bytes; a longer
        /// buffer is reused).
        /// </summary>
        public static unsafe void ExtractPlane(ref byte[] plane, byte[] image, Size imSize, int samplesPerPixel, int planeNdx)
        {
            InteropUtils.ValidateNotNull(image, "image", "ExtractPlane");
            InteropUtils.ValidatePositive(samplesPerPixel, "samplesPerPixel", "ExtractPlane");
            if (planeNdx < 0 || planeNdx >= samplesPerPixel) throw new ArgumentOutOfRangeException("planeNdx");
            int n = imSize.Width * imSize.Height;
            if (image.Length < (long)n * samplesPerPixel) throw new ArgumentException("image is smaller than imSize in ExtractPlane");
            if (plane == null || plane.Length < n || ReferenceEquals(plane, image)) plane = new byte[n];
            if (n == 0) return;
            fixed (byte* pOut = &plane[0], pIn = &image[0])
                ExtractPlaneB(pOut, pIn, imSize.ToSizePI(), (uint)samplesPerPixel, (uint)planeNdx);
        }

        /// <summary>
        /// Sets each listed pixel (Point.X column, Point.Y row) of image to val.
        /// </summary>
        public static unsafe void AssignValueToPixels(ref byte[,] image, Point[] pixels, byte val)
        {
            InteropUtils.ValidateNotNull(image, "image", "AssignValueToPixels");
            InteropUtils.ValidateNotNull(pixels, "pixels", "AssignValueToPixels");
            var bounds = new Rectangle(0, 0, image.GetLength(1), image.GetLength(0));
            foreach (var p in pixels)
                if (!bounds.Contains(p)) throw new ArgumentOutOfRangeException("pixels", "pixel " + p + " lies outside the image in AssignValueToPixels");
            if (pixels.Length == 0) return;
            fixed (byte* pIm = &image[0, 0])
            fixed (Point* pPixels = &pixels[0])
                AssignValueToPixels(pIm, image.Size(), pPixels, (uint)pixels.Length, val);
        }

        /// <summary>
        /// Flat form: image holds 3-byte pixels (B, G, R); the first and third byte of each pixel are
        /// swapped in place.
        /// </summary>
        public static unsafe void SwapRedAndBlue(ref byte[] image)
        {
            InteropUtils.ValidateNotNull(image, "image", "SwapRedAndBlue");
            if (image.Length % 3 != 0) throw new ArgumentException("image must hold whole 3-byte pixels");
            if (image.Length == 0) return;
            // The native routine reads a separate input, so the pixels are read from a copy.
            var source = (byte[])image.Clone();
            fixed (byte* pOut = &image[0], pIn = &source[0])
                SwapRedAndBlueBB(pOut, pIn, new SizePI(image.Length / 3, 1));
        }
    }
}