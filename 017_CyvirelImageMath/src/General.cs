/*
 * Wraps a native image library behind typed managed methods that copy and convert pixel arrays,
 * fill images whole or by region or mask, move planes in and out of multi-layer cubes, and turn
 * masks into pixel lists and back. Each public method follows the same path: it checks its inputs
 * through InteropUtils, lets Util.ValidateOutArray size or replace the output array it receives by
 * ref, pins the arrays with fixed, and hands raw pointers plus a SizePI and layer count to a
 * DllImport entry point. The output is validated before pinning because the array actually written
 * must be the one the pointer comes from. Cubes are 3D arrays whose last index is the layer, so
 * the layers of each pixel sit next to each other in memory. Larger operations such as
 * ConcatenateCubes are built from the single-plane ExtractPlane and InsertPlane calls.
 */
using System;
using Cyvirel.ImageMath.Interop;
using System.Linq;
using System.Runtime.InteropServices;
using System.Drawing;

using FenteRia;
using ArrayUtil = FenteRia.ArrayUtil;

using Array = System.Array;

namespace Cyvirel.ImageMath {
    using Util = Cyvirel.ImageMath.Impl.Util;

    public static partial class General {
        /// <summary>
        /// Name of the native library that every ImageMath DllImport in this class binds to; the
        /// runtime resolves the actual file by its platform search rules the first time one of
        /// these functions is called.
        /// </summary>
        private const string dllName = "ImageMathNative";

        #region Utility
        #region CopyImage
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageBB(byte* outIm, byte* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageBW(ushort* outIm, byte* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageBF(float* outIm, byte* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageBU(uint* outIm, byte* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageBS(short* outIm, byte* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageBI(int* outIm, byte* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageBD(double* outIm, byte* inIm, SizePI imSize, uint nLayers);
        /// <summary>
        /// The W-input group reads 16-bit unsigned pixels; CopyImageWW is the same-type copy that
        /// Copy uses for ushort arrays, while the rest widen or narrow into the other element
        /// types.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageWB(byte* outIm, ushort* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageWW(ushort* outIm, ushort* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageWF(float* outIm, ushort* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageWU(uint* outIm, ushort* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageWS(short* outIm, ushort* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageWI(int* outIm, ushort* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageWD(double* outIm, ushort* inIm, SizePI imSize, uint nLayers);
        /// <summary>
        /// Float-input conversions: how fractional or out-of-range values, such as 300.7 going into
        /// a byte, end up in the output is decided inside the native routine, not by these
        /// declarations or their wrappers.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageFB(byte* outIm, float* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageFW(ushort* outIm, float* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageFF(float* outIm, float* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageFU(uint* outIm, float* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageFS(short* outIm, float* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageFI(int* outIm, float* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageFD(double* outIm, float* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageUB(byte* outIm, uint* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageUW(ushort* outIm, uint* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageUF(float* outIm, uint* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageUU(uint* outIm, uint* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageUS(short* outIm, uint* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageUI(int* outIm, uint* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageUD(double* outIm, uint* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageSB(byte* outIm, short* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageSW(ushort* outIm, short* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageSF(float* outIm, short* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageSU(uint* outIm, short* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageSS(short* outIm, short* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageSI(int* outIm, short* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageSD(double* outIm, short* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageIB(byte* outIm, int* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageIW(ushort* outIm, int* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageIF(float* outIm, int* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageIU(uint* outIm, int* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageIS(short* outIm, int* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageII(int* outIm, int* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageID(double* outIm, int* inIm, SizePI imSize, uint nLayers);
        /// <summary>
        /// Double-input conversions, including CopyImageDF, which narrows to float and so can lose
        /// precision and range.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageDB(byte* outIm, double* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageDW(ushort* outIm, double* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageDF(float* outIm, double* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageDU(uint* outIm, double* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageDS(short* outIm, double* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageDI(int* outIm, double* inIm, SizePI imSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CopyImageDD(double* outIm, double* inIm, SizePI imSize, uint nLayers);
        /// <summary>
        /// memcpy from the C runtime copies count raw bytes with no type conversion; FromNative and
        /// FromNativeWord compute count as pixels times bytes per pixel, and count is an int so it
        /// is limited to int.MaxValue bytes.
        /// </summary>
        [DllImport("msvcrt.dll")]
        private static extern IntPtr memcpy(IntPtr dest, IntPtr src, int count);
        /// <summary>
        /// The swap routines take no layer count; the managed SwapRedAndBlue wrappers call them
        /// only after confirming the input has exactly 3 layers.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SwapRedAndBlueBB(byte* outIm, byte* inIm, SizePI imSize);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SwapRedAndBlueWW(ushort* outIm, ushort* inIm, SizePI imSize);
        #endregion // CopyImage

        #region set/clear/etc
        /// <summary>
        /// Takes a single byte mask and its size and works on it in place; there is only a byte
        /// version.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ClearPerimeterB(byte* mask, SizePI imSize);

        /// <summary>
        /// Region fills for single-plane images take one scalar value and a RectanglePI that the
        /// managed wrappers have already checked against the image size with
        /// InteropUtils.ValidateRegion.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllRegionB(byte* image, SizePI imSize, RectanglePI region, byte val);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllRegionW(ushort* image, SizePI imSize, RectanglePI region, ushort val);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllRegionF(float* image, SizePI imSize, RectanglePI region, float val);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllRegionU(uint* image, SizePI imSize, RectanglePI region, uint val);
        /// <summary>
        /// Cube variants add nPlanes and a pointer to the fill values, one per plane, so the val
        /// array behind the pointer must hold at least nPlanes entries.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllRegionCubeB(byte* image, SizePI imSize, uint nPlanes, RectanglePI region, byte* val);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllRegionCubeW(ushort* image, SizePI imSize, uint nPlanes, RectanglePI region, ushort* val);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllRegionCubeF(float* image, SizePI imSize, uint nPlanes, RectanglePI region, float* val);

        /// <summary>
        /// The SetAllMask routines receive invertMask as an int produced by ToBoolPI. The managed
        /// SetAll overloads pass a null mask pointer, while SetAllMask passes a real byte mask of
        /// the same size as the image.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllMaskB(byte* image, byte* mask, SizePI imSize, byte val, int invertMask);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllMaskW(ushort* image, byte* mask, SizePI imSize, ushort val, int invertMask);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllMaskI(int* image, byte* mask, SizePI imSize, int val, int invertMask);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllMaskF(float* image, byte* mask, SizePI imSize, float val, int invertMask);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllMaskU(uint* image, byte* mask, SizePI imSize, uint val, int invertMask);
        /// <summary>
        /// Cube mask fills take the plane count and a vals pointer holding one value per plane,
        /// alongside the byte mask that is shared by all planes.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllMaskCubeB(byte* image, byte* maskIm, SizePI imSize, uint nPlanes, byte* vals, int invertMask);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllMaskCubeW(ushort* image, byte* maskIm, SizePI imSize, uint nPlanes, ushort* vals, int invertMask);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void SetAllMaskCubeF(float* image, byte* maskIm, SizePI imSize, uint nPlanes, float* vals, int invertMask);

        #endregion // set/clear/etc

        #region plane/cube related
        /// <summary>
        /// Reads layer planeNdx out of a cube whose pixels each hold nLayers interleaved values,
        /// writing one plane of cubeSize into outPlane.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ExtractPlaneB(byte* outPlane, byte* inCube, SizePI cubeSize, uint nLayers, uint planeNdx);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ExtractPlaneW(ushort* outPlane, ushort* inCube, SizePI cubeSize, uint nLayers, uint planeNdx);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ExtractPlaneS(short* outPlane, short* inCube, SizePI cubeSize, uint nLayers, uint planeNdx);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ExtractPlaneF(float* outPlane, float* inCube, SizePI cubeSize, uint nLayers, uint planeNdx);

        /// <summary>
        /// Writes a plane into layer planeNdx of a cube with nLayers interleaved layers; planeSize
        /// is the 2D size shared by the plane and the cube.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void InsertPlaneB(byte* outCube, byte* inPlane, SizePI planeSize, uint nLayers, uint planeNdx);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void InsertPlaneW(ushort* outCube, ushort* inPlane, SizePI planeSize, uint nLayers, uint planeNdx);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void InsertPlaneS(short* outCube, short* inPlane, SizePI planeSize, uint nLayers, uint planeNdx);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void InsertPlaneF(float* outCube, float* inPlane, SizePI planeSize, uint nLayers, uint planeNdx);

        /// <summary>
        /// Takes an array of pointers (IntPtr*) to nLayers separate planes and interleaves them
        /// into outCube.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CubeFromPlanesB(byte* outCube, IntPtr* pPlanes, SizePI planeSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CubeFromPlanesW(ushort* outCube, IntPtr* pPlanes, SizePI planeSize, uint nLayers);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void CubeFromPlanesF(float* outCube, IntPtr* pPlanes, SizePI planeSize, uint nLayers);

        /// <summary>
        /// Takes nMinPlane and an int array of plane indices; ExtractCube_CheckSizes sizes the
        /// output to the number of planes selected by a bool flag per input layer.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ExtractCubeB(byte* outCube, byte* inCube, SizePI cubeSize, uint nLayers, uint nMinPlane, int* ndxPlanesToGet);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ExtractCubeW(ushort* outCube, ushort* inCube, SizePI cubeSize, uint nLayers, uint nMinPlane, int* ndxPlanesToGet);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void ExtractCubeF(float* outCube, float* inCube, SizePI cubeSize, uint nLayers, uint nMinPlane, int* ndxPlanesToGet);
        #endregion // plane/cube related

        #region pixels/mask
        /// <summary>
        /// Point here is System.Drawing.Point, a struct of two ints, so the native side receives an
        /// array of X, Y int pairs.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void PixelsFromMask(Point* pixels, byte* mask, SizePI imSize);
        /// <summary>
        /// Both routines take the pixel list with an explicit count, nPixels, so the Point pointer
        /// can be null when the count is zero.
        /// </summary>
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void MaskFromPixels(byte* mask, SizePI imSize, Point* pixels, uint nPixels, byte maskSetVal);
        [DllImport(dllName, CallingConvention = CallingConvention.Cdecl)]
        unsafe static extern void AssignValueToPixels(byte* image, SizePI imSize, Point* pixels, uint nPixels, byte val);
        #endregion pixels/mask
        #endregion // Utility

        #region CopyImage
        // takes pixels of one type and converts them to another
        // take an image pixels of specified type and copy them, changing the pixel type of the output to the specified
        public static unsafe void Copy(ref byte[,] outIm, byte[,] inIm) {
            // Validation comes before fixed because ValidateOutArray receives outIm by ref and may
            // hand back a different array; the pointer must be taken from the array that is
            // actually written.
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            // arraysMustDiffer: true is passed, so the output and input are not to be the same array.
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            // Both arrays stay pinned for the whole native call so the garbage collector cannot
            // move them; the pointers are not valid outside this block. Taking &arr[0, 0] throws
            // IndexOutOfRangeException if either array has no elements.
            fixed (byte* outPtr = &outIm[0, 0], inPtr = &inIm[0,0]) {
                // Only the input's size is passed, so the native routine relies on outIm holding
                // at least as many elements, which is why the output is validated first. nLayers
                // is 1 because a 2D array holds one value per pixel.
                CopyImageBB(outPtr, inPtr, inIm.Size<byte>(), 1);
            }
        }
        /// <summary>
        /// Widening: every byte value 0 to 255 fits in ushort, so the output range equals the input
        /// range.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,] outIm, byte[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            // Nested fixed statements are needed here because the two pointers have different
            // types; one fixed statement can declare several pointers only when they share a type,
            // as in the byte Copy above.
            fixed (ushort* outPtr = &outIm[0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0]) {
                    // The size comes from the input, so a 640×480 byte image produces a 640×480
                    // ushort image.
                    CopyImageBW(outPtr, inPtr, inIm.Size<byte>(), 1);
                }
            }
        }
        /// <summary>
        /// float stores every byte value exactly, so this conversion loses no information.
        /// </summary>
        public static unsafe void ToFloat(ref float[,] outIm, byte[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0]) {
                    CopyImageBF(outPtr, inPtr, inIm.Size<byte>(), 1);
                }
            }
        }
        /// <summary>
        /// Widening to uint; values 0 to 255 are kept as they are.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,] outIm, byte[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0]) {
                    CopyImageBU(outPtr, inPtr, inIm.Size<byte>(), 1);
                }
            }
        }
        /// <summary>
        /// short covers 0 to 255, so no byte value falls outside the output type.
        /// </summary>
        public static unsafe void ToInt16(ref short[,] outIm, byte[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0]) {
                    CopyImageBS(outPtr, inPtr, inIm.Size<byte>(), 1);
                }
            }
        }
        /// <summary>
        /// Widening to int; every byte value fits.
        /// </summary>
        public static unsafe void ToInt(ref int[,] outIm, byte[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0]) {
                    CopyImageBI(outPtr, inPtr, inIm.Size<byte>(), 1);
                }
            }
        }
        /// <summary>
        /// double stores every byte value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,] outIm, byte[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0]) {
                    CopyImageBD(outPtr, inPtr, inIm.Size<byte>(), 1);
                }
            }
        }
        /// <summary>
        /// Narrowing: ushort values above 255, such as 1000, have no byte representation; how
        /// CopyImageWB maps them is left to the native routine.
        /// </summary>
        public static unsafe void ToByte(ref byte[,] outIm, ushort[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0]) {
                    CopyImageWB(outPtr, inPtr, inIm.Size<ushort>(), 1);
                }
            }
        }
        /// <summary>
        /// Same-type copy of 16-bit pixels into a separate output array.
        /// </summary>
        public static unsafe void Copy(ref ushort[,] outIm, ushort[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0]) {
                    CopyImageWW(outPtr, inPtr, inIm.Size<ushort>(), 1);
                }
            }
        }
        /// <summary>
        /// float's 24-bit significand covers 0 to 65535, so every ushort value converts exactly.
        /// </summary>
        public static unsafe void ToFloat(ref float[,] outIm, ushort[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0]) {
                    CopyImageWF(outPtr, inPtr, inIm.Size<ushort>(), 1);
                }
            }
        }
        /// <summary>
        /// Widening to uint; every ushort value fits.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,] outIm, ushort[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0]) {
                    CopyImageWU(outPtr, inPtr, inIm.Size<ushort>(), 1);
                }
            }
        }
        /// <summary>
        /// ushort values above 32767, such as 40000, lie outside short; CopyImageWS decides what is
        /// written for them.
        /// </summary>
        public static unsafe void ToInt16(ref short[,] outIm, ushort[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0]) {
                    CopyImageWS(outPtr, inPtr, inIm.Size<ushort>(), 1);
                }
            }
        }
        /// <summary>
        /// Widening to int; every ushort value fits.
        /// </summary>
        public static unsafe void ToInt(ref int[,] outIm, ushort[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0]) {
                    CopyImageWI(outPtr, inPtr, inIm.Size<ushort>(), 1);
                }
            }
        }
        /// <summary>
        /// double stores every ushort value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,] outIm, ushort[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0]) {
                    CopyImageWD(outPtr, inPtr, inIm.Size<ushort>(), 1);
                }
            }
        }
        /// <summary>
        /// Float to byte narrows both range and precision: fractions such as 12.5 and values
        /// outside 0 to 255 are handled by CopyImageFB.
        /// </summary>
        public static unsafe void ToByte(ref byte[,] outIm, float[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0]) {
                fixed (float* inPtr = &inIm[0, 0]) {
                    CopyImageFB(outPtr, inPtr, inIm.Size<float>(), 1);
                }
            }
        }
        /// <summary>
        /// Float values that are negative, fractional or above 65535 have no exact ushort form; the
        /// native routine decides the result.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,] outIm, float[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0]) {
                fixed (float* inPtr = &inIm[0, 0]) {
                    CopyImageFW(outPtr, inPtr, inIm.Size<float>(), 1);
                }
            }
        }
        /// <summary>
        /// Same-type float copy into a separate output array.
        /// </summary>
        public static unsafe void Copy(ref float[,] outIm, float[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0]) {
                fixed (float* inPtr = &inIm[0, 0]) {
                    CopyImageFF(outPtr, inPtr, inIm.Size<float>(), 1);
                }
            }
        }
        /// <summary>
        /// Negative or fractional floats have no exact uint form; CopyImageFU decides the result.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,] outIm, float[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0]) {
                fixed (float* inPtr = &inIm[0, 0]) {
                    CopyImageFU(outPtr, inPtr, inIm.Size<float>(), 1);
                }
            }
        }
        /// <summary>
        /// Fractional floats and values outside −32768 to 32767 have no exact short form.
        /// </summary>
        public static unsafe void ToInt16(ref short[,] outIm, float[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0]) {
                fixed (float* inPtr = &inIm[0, 0]) {
                    CopyImageFS(outPtr, inPtr, inIm.Size<float>(), 1);
                }
            }
        }
        /// <summary>
        /// Fractional floats and values beyond the int range have no exact int form; CopyImageFI
        /// decides the result.
        /// </summary>
        public static unsafe void ToInt(ref int[,] outIm, float[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0]) {
                fixed (float* inPtr = &inIm[0, 0]) {
                    CopyImageFI(outPtr, inPtr, inIm.Size<float>(), 1);
                }
            }
        }
        /// <summary>
        /// Widening: double represents every float value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,] outIm, float[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0]) {
                fixed (float* inPtr = &inIm[0, 0]) {
                    CopyImageFD(outPtr, inPtr, inIm.Size<float>(), 1);
                }
            }
        }
        /// <summary>
        /// Narrowing: uint values above 255, such as 70000, do not fit in a byte; CopyImageUB
        /// decides their result.
        /// </summary>
        public static unsafe void ToByte(ref byte[,] outIm, uint[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0]) {
                    CopyImageUB(outPtr, inPtr, inIm.Size<uint>(), 1);
                }
            }
        }
        /// <summary>
        /// uint values above 65535 do not fit in ushort.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,] outIm, uint[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0]) {
                    CopyImageUW(outPtr, inPtr, inIm.Size<uint>(), 1);
                }
            }
        }
        /// <summary>
        /// float has a 24-bit significand, so uint values above 16777216, such as 16777217, cannot
        /// be stored exactly in the output.
        /// </summary>
        public static unsafe void ToFloat(ref float[,] outIm, uint[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0]) {
                    CopyImageUF(outPtr, inPtr, inIm.Size<uint>(), 1);
                }
            }
        }
        /// <summary>
        /// Same-type uint copy into a separate output array.
        /// </summary>
        public static unsafe void Copy(ref uint[,] outIm, uint[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0]) {
                    CopyImageUU(outPtr, inPtr, inIm.Size<uint>(), 1);
                }
            }
        }
        /// <summary>
        /// uint values above 32767 lie outside short.
        /// </summary>
        public static unsafe void ToInt16(ref short[,] outIm, uint[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0]) {
                    CopyImageUS(outPtr, inPtr, inIm.Size<uint>(), 1);
                }
            }
        }
        /// <summary>
        /// uint values above int.MaxValue, such as 3000000000, lie outside int; CopyImageUI decides
        /// their result.
        /// </summary>
        public static unsafe void ToInt(ref int[,] outIm, uint[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0]) {
                    CopyImageUI(outPtr, inPtr, inIm.Size<uint>(), 1);
                }
            }
        }
        /// <summary>
        /// double stores every uint value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,] outIm, uint[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0]) {
                    CopyImageUD(outPtr, inPtr, inIm.Size<uint>(), 1);
                }
            }
        }
        /// <summary>
        /// short values below zero, such as −5, or above 255 fall outside byte; CopyImageSB decides
        /// their result.
        /// </summary>
        public static unsafe void ToByte(ref byte[,] outIm, short[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0]) {
                fixed (short* inPtr = &inIm[0, 0]) {
                    CopyImageSB(outPtr, inPtr, inIm.Size<short>(), 1);
                }
            }
        }
        /// <summary>
        /// Negative short values have no ushort representation; CopyImageSW decides their result.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,] outIm, short[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0]) {
                fixed (short* inPtr = &inIm[0, 0]) {
                    CopyImageSW(outPtr, inPtr, inIm.Size<short>(), 1);
                }
            }
        }
        /// <summary>
        /// float stores every short value exactly.
        /// </summary>
        public static unsafe void ToFloat(ref float[,] outIm, short[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0]) {
                fixed (short* inPtr = &inIm[0, 0]) {
                    CopyImageSF(outPtr, inPtr, inIm.Size<short>(), 1);
                }
            }
        }
        /// <summary>
        /// Note the spelling ToUint32: callers converting short arrays must use this name, while
        /// the other input types use ToUInt32. Negative short values have no uint form.
        /// </summary>
        public static unsafe void ToUint32(ref uint[,] outIm, short[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUint32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0]) {
                fixed (short* inPtr = &inIm[0, 0]) {
                    CopyImageSU(outPtr, inPtr, inIm.Size<short>(), 1);
                }
            }
        }
        /// <summary>
        /// Same-type short copy into a separate output array.
        /// </summary>
        public static unsafe void Copy(ref short[,] outIm, short[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0]) {
                fixed (short* inPtr = &inIm[0, 0]) {
                    CopyImageSS(outPtr, inPtr, inIm.Size<short>(), 1);
                }
            }
        }
        /// <summary>
        /// Widening to int; every short value fits, sign included.
        /// </summary>
        public static unsafe void ToInt(ref int[,] outIm, short[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0]) {
                fixed (short* inPtr = &inIm[0, 0]) {
                    CopyImageSI(outPtr, inPtr, inIm.Size<short>(), 1);
                }
            }
        }
        /// <summary>
        /// double stores every short value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,] outIm, short[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0]) {
                fixed (short* inPtr = &inIm[0, 0]) {
                    CopyImageSD(outPtr, inPtr, inIm.Size<short>(), 1);
                }
            }
        }
        /// <summary>
        /// int values outside 0 to 255 have no byte form; CopyImageIB decides their result.
        /// </summary>
        public static unsafe void ToByte(ref byte[,] outIm, int[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0]) {
                fixed (int* inPtr = &inIm[0, 0]) {
                    CopyImageIB(outPtr, inPtr, inIm.Size<int>(), 1);
                }
            }
        }
        /// <summary>
        /// int values that are negative or above 65535 have no ushort form.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,] outIm, int[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0]) {
                fixed (int* inPtr = &inIm[0, 0]) {
                    CopyImageIW(outPtr, inPtr, inIm.Size<int>(), 1);
                }
            }
        }
        /// <summary>
        /// float has a 24-bit significand, so int values beyond ±16777216, such as 16777217, cannot
        /// be stored exactly.
        /// </summary>
        public static unsafe void ToFloat(ref float[,] outIm, int[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0]) {
                fixed (int* inPtr = &inIm[0, 0]) {
                    CopyImageIF(outPtr, inPtr, inIm.Size<int>(), 1);
                }
            }
        }
        /// <summary>
        /// Negative int values have no uint form; CopyImageIU decides their result.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,] outIm, int[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0]) {
                fixed (int* inPtr = &inIm[0, 0]) {
                    CopyImageIU(outPtr, inPtr, inIm.Size<int>(), 1);
                }
            }
        }
        /// <summary>
        /// int values outside −32768 to 32767 have no short form.
        /// </summary>
        public static unsafe void ToInt16(ref short[,] outIm, int[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0]) {
                fixed (int* inPtr = &inIm[0, 0]) {
                    CopyImageIS(outPtr, inPtr, inIm.Size<int>(), 1);
                }
            }
        }
        /// <summary>
        /// Same-type int copy into a separate output array.
        /// </summary>
        public static unsafe void Copy(ref int[,] outIm, int[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0]) {
                fixed (int* inPtr = &inIm[0, 0]) {
                    CopyImageII(outPtr, inPtr, inIm.Size<int>(), 1);
                }
            }
        }
        /// <summary>
        /// double's 53-bit significand holds every int value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,] outIm, int[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0]) {
                fixed (int* inPtr = &inIm[0, 0]) {
                    CopyImageID(outPtr, inPtr, inIm.Size<int>(), 1);
                }
            }
        }
        /// <summary>
        /// Narrowing: fractions and values outside 0 to 255 are handled by CopyImageDB.
        /// </summary>
        public static unsafe void ToByte(ref byte[,] outIm, double[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0]) {
                fixed (double* inPtr = &inIm[0, 0]) {
                    CopyImageDB(outPtr, inPtr, inIm.Size<double>(), 1);
                }
            }
        }
        /// <summary>
        /// Fractions and values outside 0 to 65535 are handled by CopyImageDW.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,] outIm, double[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0]) {
                fixed (double* inPtr = &inIm[0, 0]) {
                    CopyImageDW(outPtr, inPtr, inIm.Size<double>(), 1);
                }
            }
        }
        /// <summary>
        /// Narrowing to float can round values, e.g. 0.1 differs slightly, and doubles beyond
        /// float's range cannot be represented.
        /// </summary>
        public static unsafe void ToFloat(ref float[,] outIm, double[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0]) {
                fixed (double* inPtr = &inIm[0, 0]) {
                    CopyImageDF(outPtr, inPtr, inIm.Size<double>(), 1);
                }
            }
        }
        /// <summary>
        /// Negative, fractional or too-large doubles have no exact uint form.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,] outIm, double[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0]) {
                fixed (double* inPtr = &inIm[0, 0]) {
                    CopyImageDU(outPtr, inPtr, inIm.Size<double>(), 1);
                }
            }
        }
        /// <summary>
        /// Fractions and values outside −32768 to 32767 have no exact short form.
        /// </summary>
        public static unsafe void ToInt16(ref short[,] outIm, double[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0]) {
                fixed (double* inPtr = &inIm[0, 0]) {
                    CopyImageDS(outPtr, inPtr, inIm.Size<double>(), 1);
                }
            }
        }
        /// <summary>
        /// Fractions and values beyond the int range have no exact int form; CopyImageDI decides
        /// the result.
        /// </summary>
        public static unsafe void ToInt(ref int[,] outIm, double[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0]) {
                fixed (double* inPtr = &inIm[0, 0]) {
                    CopyImageDI(outPtr, inPtr, inIm.Size<double>(), 1);
                }
            }
        }
        /// <summary>
        /// Same-type double copy into a separate output array.
        /// </summary>
        public static unsafe void Copy(ref double[,] outIm, double[,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0]) {
                fixed (double* inPtr = &inIm[0, 0]) {
                    CopyImageDD(outPtr, inPtr, inIm.Size<double>(), 1);
                }
            }
        }

        #region for 3D/cube arrays
        /// <summary>
        /// For cubes the third dimension is the layer count. C# multidimensional arrays are
        /// row-major, so the last index varies fastest and all layers of one pixel are stored next
        /// to each other, which is the interleaved layout the native routines take.
        /// </summary>
        public static unsafe void Copy(ref byte[,,] outIm, byte[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            // Same-typed pointers share one fixed statement's type only when declared together;
            // here they are nested instead, and both stay pinned until the call returns.
            fixed (byte* outPtr = &outIm[0, 0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0, 0]) {
                    // The values handled are the plane size times GetLength(2); for dimensions
                    // 100×50×3 that is 15000 values converted in one native call.
                    CopyImageBB(outPtr, inPtr, inIm.Size<byte>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Byte to ushort widening applied to every layer; new byte[a, b, 3] gives a ushort cube
        /// with the same dimensions.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,,] outIm, byte[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0, 0]) {
                    CopyImageBW(outPtr, inPtr, inIm.Size<byte>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Every layer is converted with the same rule, and float holds all byte values exactly.
        /// </summary>
        public static unsafe void ToFloat(ref float[,,] outIm, byte[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0, 0]) {
                    CopyImageBF(outPtr, inPtr, inIm.Size<byte>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Widening every layer of a byte cube into uint.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,,] outIm, byte[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0, 0]) {
                    CopyImageBU(outPtr, inPtr, inIm.Size<byte>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Every byte value in every layer fits into short.
        /// </summary>
        public static unsafe void ToInt16(ref short[,,] outIm, byte[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0, 0]) {
                    CopyImageBS(outPtr, inPtr, inIm.Size<byte>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Every byte value in every layer fits into int.
        /// </summary>
        public static unsafe void ToInt(ref int[,,] outIm, byte[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0, 0]) {
                    CopyImageBI(outPtr, inPtr, inIm.Size<byte>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Every byte value in every layer converts exactly to double.
        /// </summary>
        public static unsafe void ToDouble(ref double[,,] outIm, byte[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0, 0]) {
                fixed (byte* inPtr = &inIm[0, 0, 0]) {
                    CopyImageBD(outPtr, inPtr, inIm.Size<byte>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Narrowing: ushort values above 255 in any layer have no byte form; the native routine
        /// decides their result.
        /// </summary>
        public static unsafe void ToByte(ref byte[,,] outIm, ushort[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0, 0]) {
                    CopyImageWB(outPtr, inPtr, inIm.Size<ushort>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Same-type copy of a 16-bit cube; the layer count travels with GetLength(2).
        /// </summary>
        public static unsafe void Copy(ref ushort[,,] outIm, ushort[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0, 0]) {
                    CopyImageWW(outPtr, inPtr, inIm.Size<ushort>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// float holds every ushort value exactly, so each layer converts without loss.
        /// </summary>
        public static unsafe void ToFloat(ref float[,,] outIm, ushort[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0, 0]) {
                    CopyImageWF(outPtr, inPtr, inIm.Size<ushort>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Widening each layer of a ushort cube into uint.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,,] outIm, ushort[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0, 0]) {
                    CopyImageWU(outPtr, inPtr, inIm.Size<ushort>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// ushort values above 32767 in any layer lie outside short.
        /// </summary>
        public static unsafe void ToInt16(ref short[,,] outIm, ushort[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0, 0]) {
                    CopyImageWS(outPtr, inPtr, inIm.Size<ushort>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Every ushort value fits into int.
        /// </summary>
        public static unsafe void ToInt(ref int[,,] outIm, ushort[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0, 0]) {
                    CopyImageWI(outPtr, inPtr, inIm.Size<ushort>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Every ushort value converts exactly to double.
        /// </summary>
        public static unsafe void ToDouble(ref double[,,] outIm, ushort[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0, 0]) {
                fixed (ushort* inPtr = &inIm[0, 0, 0]) {
                    CopyImageWD(outPtr, inPtr, inIm.Size<ushort>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Narrowing float layers to byte; fractions and out-of-range values are handled by
        /// CopyImageFB.
        /// </summary>
        public static unsafe void ToByte(ref byte[,,] outIm, float[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0, 0]) {
                fixed (float* inPtr = &inIm[0, 0, 0]) {
                    CopyImageFB(outPtr, inPtr, inIm.Size<float>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Float layers narrowed to ushort; negative, fractional or too-large values are decided
        /// natively.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,,] outIm, float[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0, 0]) {
                fixed (float* inPtr = &inIm[0, 0, 0]) {
                    CopyImageFW(outPtr, inPtr, inIm.Size<float>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Same-type copy of a float cube.
        /// </summary>
        public static unsafe void Copy(ref float[,,] outIm, float[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0, 0]) {
                fixed (float* inPtr = &inIm[0, 0, 0]) {
                    CopyImageFF(outPtr, inPtr, inIm.Size<float>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Negative or fractional float values have no exact uint form.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,,] outIm, float[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0, 0]) {
                fixed (float* inPtr = &inIm[0, 0, 0]) {
                    CopyImageFU(outPtr, inPtr, inIm.Size<float>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Fractions and values outside the short range have no exact short form.
        /// </summary>
        public static unsafe void ToInt16(ref short[,,] outIm, float[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0, 0]) {
                fixed (float* inPtr = &inIm[0, 0, 0]) {
                    CopyImageFS(outPtr, inPtr, inIm.Size<float>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Fractions and values beyond the int range have no exact int form.
        /// </summary>
        public static unsafe void ToInt(ref int[,,] outIm, float[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0, 0]) {
                fixed (float* inPtr = &inIm[0, 0, 0]) {
                    CopyImageFI(outPtr, inPtr, inIm.Size<float>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// double represents every float value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,,] outIm, float[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0, 0]) {
                fixed (float* inPtr = &inIm[0, 0, 0]) {
                    CopyImageFD(outPtr, inPtr, inIm.Size<float>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// uint values above 255 in any layer do not fit in a byte.
        /// </summary>
        public static unsafe void ToByte(ref byte[,,] outIm, uint[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0, 0]) {
                    CopyImageUB(outPtr, inPtr, inIm.Size<uint>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// uint values above 65535 do not fit in ushort.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,,] outIm, uint[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0, 0]) {
                    CopyImageUW(outPtr, inPtr, inIm.Size<uint>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// uint values above 16777216 may be rounded when stored as float.
        /// </summary>
        public static unsafe void ToFloat(ref float[,,] outIm, uint[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0, 0]) {
                    CopyImageUF(outPtr, inPtr, inIm.Size<uint>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Same-type copy of a uint cube.
        /// </summary>
        public static unsafe void Copy(ref uint[,,] outIm, uint[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0, 0]) {
                    CopyImageUU(outPtr, inPtr, inIm.Size<uint>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// uint values above 32767 lie outside short.
        /// </summary>
        public static unsafe void ToInt16(ref short[,,] outIm, uint[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0, 0]) {
                    CopyImageUS(outPtr, inPtr, inIm.Size<uint>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// uint values above int.MaxValue lie outside int.
        /// </summary>
        public static unsafe void ToInt(ref int[,,] outIm, uint[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0, 0]) {
                    CopyImageUI(outPtr, inPtr, inIm.Size<uint>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// double stores every uint value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,,] outIm, uint[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0, 0]) {
                fixed (uint* inPtr = &inIm[0, 0, 0]) {
                    CopyImageUD(outPtr, inPtr, inIm.Size<uint>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Negative short values or values above 255 fall outside byte.
        /// </summary>
        public static unsafe void ToByte(ref byte[,,] outIm, short[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0, 0]) {
                fixed (short* inPtr = &inIm[0, 0, 0]) {
                    CopyImageSB(outPtr, inPtr, inIm.Size<short>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Negative short values have no ushort form.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,,] outIm, short[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0, 0]) {
                fixed (short* inPtr = &inIm[0, 0, 0]) {
                    CopyImageSW(outPtr, inPtr, inIm.Size<short>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// float stores every short value exactly.
        /// </summary>
        public static unsafe void ToFloat(ref float[,,] outIm, short[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0, 0]) {
                fixed (short* inPtr = &inIm[0, 0, 0]) {
                    CopyImageSF(outPtr, inPtr, inIm.Size<short>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Unlike the 2D short overload, this one is spelled ToUInt32; negative short values have
        /// no uint form.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,,] outIm, short[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0, 0]) {
                fixed (short* inPtr = &inIm[0, 0, 0]) {
                    CopyImageSU(outPtr, inPtr, inIm.Size<short>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Same-type copy of a short cube.
        /// </summary>
        public static unsafe void Copy(ref short[,,] outIm, short[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0, 0]) {
                fixed (short* inPtr = &inIm[0, 0, 0]) {
                    CopyImageSS(outPtr, inPtr, inIm.Size<short>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Every short value fits into int.
        /// </summary>
        public static unsafe void ToInt(ref int[,,] outIm, short[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0, 0]) {
                fixed (short* inPtr = &inIm[0, 0, 0]) {
                    CopyImageSI(outPtr, inPtr, inIm.Size<short>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Every short value converts exactly to double.
        /// </summary>
        public static unsafe void ToDouble(ref double[,,] outIm, short[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0, 0]) {
                fixed (short* inPtr = &inIm[0, 0, 0]) {
                    CopyImageSD(outPtr, inPtr, inIm.Size<short>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// int values outside 0 to 255 have no byte form.
        /// </summary>
        public static unsafe void ToByte(ref byte[,,] outIm, int[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0, 0]) {
                fixed (int* inPtr = &inIm[0, 0, 0]) {
                    CopyImageIB(outPtr, inPtr, inIm.Size<int>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Negative int values or values above 65535 have no ushort form.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,,] outIm, int[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0, 0]) {
                fixed (int* inPtr = &inIm[0, 0, 0]) {
                    CopyImageIW(outPtr, inPtr, inIm.Size<int>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// int values beyond ±16777216 may be rounded when stored as float.
        /// </summary>
        public static unsafe void ToFloat(ref float[,,] outIm, int[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0, 0]) {
                fixed (int* inPtr = &inIm[0, 0, 0]) {
                    CopyImageIF(outPtr, inPtr, inIm.Size<int>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Negative int values have no uint form.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,,] outIm, int[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0, 0]) {
                fixed (int* inPtr = &inIm[0, 0, 0]) {
                    CopyImageIU(outPtr, inPtr, inIm.Size<int>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// int values outside −32768 to 32767 have no short form.
        /// </summary>
        public static unsafe void ToInt16(ref short[,,] outIm, int[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0, 0]) {
                fixed (int* inPtr = &inIm[0, 0, 0]) {
                    CopyImageIS(outPtr, inPtr, inIm.Size<int>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Same-type copy of an int cube.
        /// </summary>
        public static unsafe void Copy(ref int[,,] outIm, int[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0, 0]) {
                fixed (int* inPtr = &inIm[0, 0, 0]) {
                    CopyImageII(outPtr, inPtr, inIm.Size<int>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// double holds every int value exactly.
        /// </summary>
        public static unsafe void ToDouble(ref double[,,] outIm, int[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToDouble");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0, 0]) {
                fixed (int* inPtr = &inIm[0, 0, 0]) {
                    CopyImageID(outPtr, inPtr, inIm.Size<int>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Fractions and values outside 0 to 255 are handled by CopyImageDB.
        /// </summary>
        public static unsafe void ToByte(ref byte[,,] outIm, double[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToByte");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (byte* outPtr = &outIm[0, 0, 0]) {
                fixed (double* inPtr = &inIm[0, 0, 0]) {
                    CopyImageDB(outPtr, inPtr, inIm.Size<double>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Fractions and values outside 0 to 65535 are handled by CopyImageDW.
        /// </summary>
        public static unsafe void ToUInt16(ref ushort[,,] outIm, double[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (ushort* outPtr = &outIm[0, 0, 0]) {
                fixed (double* inPtr = &inIm[0, 0, 0]) {
                    CopyImageDW(outPtr, inPtr, inIm.Size<double>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Narrowing double layers to float can round values and cannot hold doubles beyond float's
        /// range.
        /// </summary>
        public static unsafe void ToFloat(ref float[,,] outIm, double[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToFloat");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (float* outPtr = &outIm[0, 0, 0]) {
                fixed (double* inPtr = &inIm[0, 0, 0]) {
                    CopyImageDF(outPtr, inPtr, inIm.Size<double>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Negative, fractional or too-large doubles have no exact uint form.
        /// </summary>
        public static unsafe void ToUInt32(ref uint[,,] outIm, double[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToUInt32");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (uint* outPtr = &outIm[0, 0, 0]) {
                fixed (double* inPtr = &inIm[0, 0, 0]) {
                    CopyImageDU(outPtr, inPtr, inIm.Size<double>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Fractions and values outside the short range have no exact short form.
        /// </summary>
        public static unsafe void ToInt16(ref short[,,] outIm, double[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt16");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (short* outPtr = &outIm[0, 0, 0]) {
                fixed (double* inPtr = &inIm[0, 0, 0]) {
                    CopyImageDS(outPtr, inPtr, inIm.Size<double>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Fractions and values beyond the int range have no exact int form.
        /// </summary>
        public static unsafe void ToInt(ref int[,,] outIm, double[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "ToInt");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (int* outPtr = &outIm[0, 0, 0]) {
                fixed (double* inPtr = &inIm[0, 0, 0]) {
                    CopyImageDI(outPtr, inPtr, inIm.Size<double>(), (uint)inIm.GetLength(2));
                }
            }
        }
        /// <summary>
        /// Same-type copy of a double cube.
        /// </summary>
        public static unsafe void Copy(ref double[,,] outIm, double[,,] inIm) {
            InteropUtils.ValidateNotNull(inIm, "image to copy from", "Copy");
            Util.ValidateOutArray(ref outIm, inIm, arraysMustDiffer: true);

            fixed (double* outPtr = &outIm[0, 0, 0]) {
                fixed (double* inPtr = &inIm[0, 0, 0]) {
                    CopyImageDD(outPtr, inPtr, inIm.Size<double>(), (uint)inIm.GetLength(2));
                }
            }
        }
        #endregion // 3D/cube arrays

        #region from/to native
        /// <summary>
        /// Copies Height × Width raw bytes from unmanaged memory, e.g. 640×480 reads 307200 bytes;
        /// nativePtr must address at least that many readable bytes, and it is not checked for
        /// null. The output is sized from imSize alone.
        /// </summary>
        public static unsafe void FromNative(ref byte[,] outIm, IntPtr nativePtr, Size imSize) {
            Util.ValidateOutArray(ref outIm, imSize);

            // The pinned address is wrapped in an IntPtr because memcpy is declared with IntPtr
            // parameters; the array cannot move while memcpy writes into it.
            fixed (byte* outPtr = &outIm[0, 0]) {
                memcpy(new IntPtr(outPtr), nativePtr, imSize.Height * imSize.Width);
            }
        }

        /// <summary>
        /// Copies the pixels as raw bytes into a flat byte array, each 16-bit pixel becoming two
        /// consecutive bytes in the source's byte order; 100 pixels give a 200-byte array.
        /// </summary>
        public static unsafe void FromNativeWord(ref byte[] outIm, IntPtr nativePtr, int pixels) {
            var size = pixels * 2; // each pixel will have 2 bytes

            Util.ValidateOutArray(ref outIm, size);

            // If the validated array is empty, for example when pixels is 0, &outIm[0] throws
            // because a zero-length array has no first element.
            fixed (byte* outPtr = &outIm[0]) {
                memcpy(new IntPtr(outPtr), nativePtr, size);
            }
        }

        /// <summary>
        /// memcpy counts bytes, so the length is doubled for 16-bit pixels: a 640×480 image copies
        /// 614400 bytes into the ushort array.
        /// </summary>
        public static unsafe void FromNative(ref ushort[,] outIm, IntPtr nativePtr, Size imSize) {
            Util.ValidateOutArray(ref outIm, imSize);

            fixed (ushort* outPtr = &outIm[0, 0]) {
                memcpy(new IntPtr(outPtr), nativePtr, imSize.Height * imSize.Width * 2);
            }
        }
        #endregion // from/to native
        #endregion // CopyImage

        #region swap red and blue
        /// <summary>
        /// Exactly 3 layers are required, so a 4-layer cube is rejected here. The input is checked
        /// before the output is touched, so a bad call leaves result as it was.
        /// </summary>
        public static unsafe void SwapRedAndBlue(ref byte[,,] result, byte[,,] inputIm) {
            InteropUtils.ValidateNotNull(inputIm, "input", "SwapRedAndBlue");
            if (InteropUtils.Layers(inputIm) != 3)
                throw new ArgumentException("input must have 3 planes");

            // The layer check comes first, so ValidateOutArray only runs, and may replace result,
            // for input that will actually be processed.
            Util.ValidateOutArray(ref result, inputIm, arraysMustDiffer: true);
            fixed (byte* res = &result[0, 0, 0], inPtr = &inputIm[0, 0, 0]) {
                // The size is read from result, which has been validated against the input by this
                // point; both pointers share the byte type and are pinned in one fixed statement.
                SwapRedAndBlueBB(res, inPtr, result.Size<byte>());
            }
        }
        /// <summary>
        /// 16-bit version with the same 3-layer requirement and the same order of checks before the
        /// native swap.
        /// </summary>
        public static unsafe void SwapRedAndBlue(ref ushort[,,] result, ushort[,,] inputIm) {
            InteropUtils.ValidateNotNull(inputIm, "input", "SwapRedAndBlue");
            if (InteropUtils.Layers(inputIm) != 3)
                throw new ArgumentException("input must have 3 planes");

            Util.ValidateOutArray(ref result, inputIm, arraysMustDiffer: true);
            fixed (ushort* res = &result[0, 0, 0], inPtr = &inputIm[0, 0, 0]) {
                SwapRedAndBlueWW(res, inPtr, result.Size<ushort>());
            }
        }
        #endregion // swap red and blue

        #region set/clear/etc
        /// <summary>
        /// Modifies mask in place through the pinned pointer; the reference itself is never
        /// reassigned. Which pixels count as the perimeter is determined by ClearPerimeterB.
        /// </summary>
        public static unsafe void ClearPerimeter(ref byte[,] mask) {
            InteropUtils.ValidateNotNull(mask, "mask", "ClearPerimeter");

            fixed (byte* maskPtr = &mask[0,0]) {
                ClearPerimeterB(maskPtr, mask.Size<byte>());
            }
        }
        // for consistency (and arrays smaller than .Size()
        public static void Clear(ref byte[,] im) { Clear((Array)im); }
        /// <summary>
        /// Each typed overload casts to Array so that the private Clear(Array) is chosen rather
        /// than a typed overload: the typed ones all take ref parameters, which a plain Array
        /// argument cannot match.
        /// </summary>
        public static void Clear(ref ushort[,] im) { Clear((Array)im); }
        public static void Clear(ref short[,] im) { Clear((Array)im); }
        public static void Clear(ref float[,] im) { Clear((Array)im); }
        public static void Clear(ref double[,] im) { Clear((Array)im); }
        public static void Clear(ref int[,] im) { Clear((Array)im); }
        public static void Clear(ref uint[,] im) { Clear((Array)im); }

        /// <summary>
        /// Array.Clear zeroes every element across all dimensions, so every layer of a cube is
        /// cleared, not only the first plane.
        /// </summary>
        public static void Clear(ref byte[,,] im) { Clear((Array)im); }
        public static void Clear(ref ushort[,,] im) { Clear((Array)im); }
        public static void Clear(ref short[,,] im) { Clear((Array)im); }
        public static void Clear(ref float[,,] im) { Clear((Array)im); }
        public static void Clear(ref double[,,] im) { Clear((Array)im); }
        public static void Clear(ref int[,,] im) { Clear((Array)im); }

        /// <summary>
        /// A null array is ignored rather than rejected. Using a.Length covers every element, e.g.
        /// 3 × 4 × 2 = 24 for a cube, with no call into the native library.
        /// </summary>
        private static void Clear(Array a) { if (a != null) { Array.Clear(a, 0, a.Length); } }

        #region SetAll
        #region 1D arrays
        /// <summary>
        /// A 1D array is described to the native routine by a SizePI built from im.Length and 1, so
        /// the pixel count equals the array length. No mask array is supplied, a null pointer is
        /// passed, and invertMask is false.
        /// </summary>
        public static unsafe void SetAll(ref byte[] im, byte val) {                     
            InteropUtils.ValidateNotNull(im, "image", "SetAll");

            // An empty array throws on &im[0], since it has no first element.
            fixed (byte* imPtr = &im[0]) {
                SetAllMaskB(imPtr, null, new SizePI(im.Length, 1), val, false.ToBoolPI());
            }
        }
        /// <summary>
        /// Same single-row fill for 16-bit arrays through SetAllMaskW.
        /// </summary>
        public static unsafe void SetAll(ref ushort[] im, ushort val) {                     
            InteropUtils.ValidateNotNull(im, "image", "SetAll");

            fixed (ushort* imPtr = &im[0]) {
                SetAllMaskW(imPtr, null, new SizePI(im.Length, 1), val, false.ToBoolPI());
            }
        }
        /// <summary>
        /// Same single-row fill for float arrays through SetAllMaskF.
        /// </summary>
        public static unsafe void SetAll(ref float[] im, float val) {                       
            InteropUtils.ValidateNotNull(im, "image", "SetAll");

            fixed (float* imPtr = &im[0]) {
                SetAllMaskF(imPtr, null, new SizePI(im.Length, 1), val, false.ToBoolPI());
            }
        }
        #endregion // 1D arrays

        #region 2D arrays
        /// <summary>
        /// The whole 2D image is filled through the masked routine with a null mask pointer; im is
        /// filled in place and is not reallocated.
        /// </summary>
        public static unsafe void SetAll(ref byte[,] im, byte val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAll");

            fixed (byte* imPtr = &im[0, 0]) {
                SetAllMaskB(imPtr, null, im.Size<byte>(), val, false.ToBoolPI());
            }
        }
        /// <summary>
        /// 16-bit version of the in-place fill.
        /// </summary>
        public static unsafe void SetAll(ref ushort[,] im, ushort val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAll");

            fixed (ushort* imPtr = &im[0, 0]) {
                SetAllMaskW(imPtr, null, im.Size<ushort>(), val, false.ToBoolPI());
            }
        }
        /// <summary>
        /// Float version of the in-place fill.
        /// </summary>
        public static unsafe void SetAll(ref float[,] im, float val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAll");

            fixed (float* imPtr = &im[0, 0]) {
                SetAllMaskF(imPtr, null, im.Size<float>(), val, false.ToBoolPI());
            }
        }
        /// <summary>
        /// uint version of the in-place fill, through SetAllMaskU.
        /// </summary>
        public static unsafe void SetAll(ref uint[,] im, uint val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAll");

            fixed (uint* imPtr = &im[0, 0]) {
                SetAllMaskU(imPtr, null, im.Size<uint>(), val, false.ToBoolPI());
            }
        }

        /// <summary>
        /// The region is checked against the image size before anything is pinned, so an invalid
        /// rectangle throws without changing im. The rectangle is converted with ToRectPI twice:
        /// once for the check and once for the native call.
        /// </summary>
        public static unsafe void SetAllRegion(ref byte[,] im, Rectangle region, byte val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAllRegion");
            InteropUtils.ValidateRegion(im.Size<byte>(), region.ToRectPI());

            fixed (byte* imPtr = &im[0, 0]) {
                // Only pixels inside the region receive val; the image size is passed as well, so
                // the native code can work out each row's position in the flat array.
                SetAllRegionB(imPtr, im.Size<byte>(), region.ToRectPI(), val);
            }
        }
        /// <summary>
        /// 16-bit region fill with the same check-then-pin order.
        /// </summary>
        public static unsafe void SetAllRegion(ref ushort[,] im, Rectangle region, ushort val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAllRegion");
            InteropUtils.ValidateRegion(im.Size<ushort>(), region.ToRectPI());

            fixed (ushort* imPtr = &im[0, 0]) {
                SetAllRegionW(imPtr, im.Size<ushort>(), region.ToRectPI(), val);
            }
        }
        /// <summary>
        /// Float region fill with the same check-then-pin order.
        /// </summary>
        public static unsafe void SetAllRegion(ref float[,] im, Rectangle region, float val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAllRegion");
            InteropUtils.ValidateRegion(im.Size<float>(), region.ToRectPI());

            fixed (float* imPtr = &im[0, 0]) {
                SetAllRegionF(imPtr, im.Size<float>(), region.ToRectPI(), val);
            }
        }
        /// <summary>
        /// uint region fill with the same check-then-pin order.
        /// </summary>
        public static unsafe void SetAllRegion(ref uint[,] im, Rectangle region, uint val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAllRegion");
            InteropUtils.ValidateRegion(im.Size<uint>(), region.ToRectPI());

            fixed (uint* imPtr = &im[0, 0]) {
                SetAllRegionU(imPtr, im.Size<uint>(), region.ToRectPI(), val);
            }
        }
        #endregion // 2D arrays

        #region 3D arrays
        /// <summary>
        /// Every pixel gets val, one value per layer.
        /// </summary>
        public static unsafe void SetAll(ref byte[,,] im, byte[] val) {
            // The image is checked first, then val is checked against the layer count
            // GetLength(2), e.g. {10, 20, 30} for a 3-layer cube puts 10, 20 and 30 into layers 0,
            // 1 and 2 of every pixel.
            InteropUtils.ValidateNotNull(im, "image", "SetAll");
            InteropUtils.ValidateVectorLength(val, im.GetLength(2), "val", "SetAll");

            // Both pointers are byte-typed, so one fixed statement pins the cube and the value
            // array; no mask is passed and invertMask is false.
            fixed (byte* imPtr = &im[0, 0, 0], valPtr = &val[0]) {
                SetAllMaskCubeB(imPtr, null, im.Size<byte>(), im.Layers<byte>(), valPtr, false.ToBoolPI());
            }
        }

        /// <summary>
        /// The region is validated against the cube's 2D size, so it applies to every layer at
        /// once.
        /// </summary>
        public static unsafe void SetAllRegion(ref byte[,,] im, Rectangle region, byte[] val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAllRegion");
            InteropUtils.ValidateRegion(im.Size<byte>(), region.ToRectPI());

            // Unlike SetAll for cubes, val is checked with a plain length test: fewer values than
            // layers, e.g. 2 values for a 3-layer cube, throws, while a longer val passes.
            if (val.Length < im.Layers<byte>()) throw new ArgumentException("val must have one value per layer");
            fixed (byte* imPtr = &im[0, 0, 0], valPtr = &val[0]) {
                SetAllRegionCubeB(imPtr, im.Size<byte>(), im.Layers<byte>(), region.ToRectPI(), valPtr);
            }
        }
        /// <summary>
        /// 16-bit cube region fill with the same per-layer value rule.
        /// </summary>
        public static unsafe void SetAllRegion(ref ushort[,,] im, Rectangle region, ushort[] val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAllRegion");
            InteropUtils.ValidateRegion(im.Size<ushort>(), region.ToRectPI());

            if (val.Length < im.Layers<ushort>()) throw new ArgumentException("val must have one value per layer");
            fixed (ushort* imPtr = &im[0, 0, 0], valPtr = &val[0]) {
                SetAllRegionCubeW(imPtr, im.Size<ushort>(), im.Layers<ushort>(), region.ToRectPI(), valPtr);
            }
        }
        /// <summary>
        /// Float cube region fill with the same per-layer value rule.
        /// </summary>
        public static unsafe void SetAllRegion(ref float[,,] im, Rectangle region, float[] val) {
            InteropUtils.ValidateNotNull(im, "image", "SetAllRegion");
            InteropUtils.ValidateRegion(im.Size<float>(), region.ToRectPI());

            if (val.Length < im.Layers<float>()) throw new ArgumentException("val must have one value per layer");
            fixed (float* imPtr = &im[0, 0, 0], valPtr = &val[0]) {
                SetAllRegionCubeF(imPtr, im.Size<float>(), im.Layers<float>(), region.ToRectPI(), valPtr);
            }
        }
        #endregion // 3D arrays


        /// <summary>
        /// image is validated against mask, which supplies the size, and then filled through it;
        /// invertMask becomes an int flag through ToBoolPI. Which pixels receive val is decided by
        /// SetAllMaskB from the mask and the flag.
        /// </summary>
        public static unsafe void SetAllMask(ref byte[,] image, byte[,] mask, byte val, bool invertMask = false) {
            InteropUtils.ValidateNotNull(mask, "mask", "SetAllMask");
            Util.ValidateOutArray(ref image, mask, arraysMustDiffer: true);

            fixed (byte* imPtr = &image[0, 0], maskPtr = &mask[0, 0]) {
                // The size passed is the mask's, so the mask decides how many pixels are visited;
                // both pointers are byte-typed and share one fixed statement.
                SetAllMaskB(imPtr, maskPtr, mask.Size<byte>(), val, invertMask.ToBoolPI());
            }
        }
        /// <summary>
        /// 16-bit image, byte mask: the differing pointer types need nested fixed statements.
        /// </summary>
        public static unsafe void SetAllMask(ref ushort[,] image, byte[,] mask, ushort val, bool invertMask = false) {
            InteropUtils.ValidateNotNull(mask, "mask", "SetAllMask");
            Util.ValidateOutArray(ref image, mask, arraysMustDiffer: true);

            fixed (ushort* imPtr = &image[0, 0]) {
                fixed (byte* maskPtr = &mask[0, 0]) {
                    // The mask's size is used for the image as well, which relies on the preceding
                    // validation against mask.
                    SetAllMaskW(imPtr, maskPtr, mask.Size<byte>(), val, invertMask.ToBoolPI());
                }
            }
        }
        /// <summary>
        /// int image filled through a byte mask; same order of validation, pinning and call.
        /// </summary>
        public static unsafe void SetAllMask(ref int[,] image, byte[,] mask, int val, bool invertMask = false) {
            InteropUtils.ValidateNotNull(mask, "mask", "SetAllMask");
            Util.ValidateOutArray(ref image, mask, arraysMustDiffer: true);

            fixed (int* imPtr = &image[0, 0]) {
                fixed (byte* maskPtr = &mask[0, 0]) {
                    SetAllMaskI(imPtr, maskPtr, mask.Size<byte>(), val, invertMask.ToBoolPI());
                }
            }
        }
        /// <summary>
        /// uint image filled through a byte mask.
        /// </summary>
        public static unsafe void SetAllMask(ref uint[,] image, byte[,] mask, uint val, bool invertMask = false) {
            InteropUtils.ValidateNotNull(mask, "mask", "SetAllMask");
            Util.ValidateOutArray(ref image, mask, arraysMustDiffer: true);

            fixed (uint* imPtr = &image[0, 0]) {
                fixed (byte* maskPtr = &mask[0, 0]) {
                    SetAllMaskU(imPtr, maskPtr, mask.Size<byte>(), val, invertMask.ToBoolPI());
                }
            }
        }
        /// <summary>
        /// Float image filled through a byte mask.
        /// </summary>
        public static unsafe void SetAllMask(ref float[,] image, byte[,] mask, float val, bool invertMask = false) {
            InteropUtils.ValidateNotNull(mask, "mask", "SetAllMask");
            Util.ValidateOutArray(ref image, mask, arraysMustDiffer: true);

            fixed (float* imPtr = &image[0, 0]) {
                fixed (byte* maskPtr = &mask[0, 0]) {
                    SetAllMaskF(imPtr, maskPtr, mask.Size<byte>(), val, invertMask.ToBoolPI());
                }
            }
        }
        #endregion SetAll
        #endregion // set/clear/etc

        #region plane/cube related
        #region extract plane
        // extract a single plane from a cube - there's a number of different ways to specify the source/dest.
        public static unsafe void ExtractPlane(ref byte[,] plane, byte[,,] cube, int planeNdx) {
            // The cube must exist before its layer count can be read for the index check.
            InteropUtils.ValidateNotNull(cube, "cube", "ExtractPlane");
            // planeNdx must address an existing layer: for a 3-layer cube the valid indices are 0,
            // 1 and 2, and 3 throws.
            if (planeNdx < 0 || planeNdx >= cube.Layers<byte>()) {
                throw new ArgumentOutOfRangeException("Trying to extract a non-existent plane");
            }
            // The plane is sized from the cube's 2D dimensions, so one plane of an a × b × L cube
            // is a × b.
            Util.ValidateOutArray(ref plane, ArrayUtil.Size(cube));

            fixed (byte* planePtr = &plane[0, 0], cubePtr = &cube[0, 0, 0]) {
                // planeNdx is cast to uint only after the range check, so a negative index never
                // reaches the native call as a large unsigned value.
                ExtractPlaneB(planePtr, cubePtr, cube.Size<byte>(), cube.Layers<byte>(), (uint)planeNdx);
            }
        }

        /// <summary>
        /// short version: same index range check and plane sizing.
        /// </summary>
        public static unsafe void ExtractPlane(ref short[,] plane, short[,,] cube, int planeNdx) {
            InteropUtils.ValidateNotNull(cube, "cube", "ExtractPlane");
            if (planeNdx < 0 || planeNdx >= cube.Layers<short>()) {
                throw new ArgumentOutOfRangeException("Trying to extract a non-existent plane");
            }
            Util.ValidateOutArray(ref plane, ArrayUtil.Size(cube));

            fixed (short* planePtr = &plane[0, 0], cubePtr = &cube[0, 0, 0]) {
                ExtractPlaneS(planePtr, cubePtr, cube.Size<short>(), cube.Layers<short>(), (uint)planeNdx);
            }
        }

        /// <summary>
        /// 16-bit version: same index range check and plane sizing.
        /// </summary>
        public static unsafe void ExtractPlane(ref ushort[,] plane, ushort[,,] cube, int planeNdx) {
            InteropUtils.ValidateNotNull(cube, "cube", "ExtractPlane");
            if (planeNdx < 0 || planeNdx >= cube.Layers<ushort>()) {
                throw new ArgumentOutOfRangeException("Trying to extract a non-existent plane");
            }
            Util.ValidateOutArray(ref plane, ArrayUtil.Size(cube));

            fixed (ushort* planePtr = &plane[0, 0], cubePtr = &cube[0, 0, 0]) {
                ExtractPlaneW(planePtr, cubePtr, cube.Size<ushort>(), cube.Layers<ushort>(), (uint)planeNdx);
            }
        }
        /// <summary>
        /// Float version: same index range check and plane sizing.
        /// </summary>
        public static unsafe void ExtractPlane(ref float[,] plane, float[,,] cube, int planeNdx) {
            InteropUtils.ValidateNotNull(cube, "cube", "ExtractPlane");
            if (planeNdx < 0 || planeNdx >= cube.Layers<float>()) {
                throw new ArgumentOutOfRangeException("Trying to extract a non-existent plane");
            }
            Util.ValidateOutArray(ref plane, ArrayUtil.Size(cube));

            fixed (float* planePtr = &plane[0, 0], cubePtr = &cube[0, 0, 0]) {
                ExtractPlaneF(planePtr, cubePtr, cube.Size<float>(), cube.Layers<float>(), (uint)planeNdx);
            }
        }
        #endregion extract plane

        #region insert plane
        /// <summary>
        /// The plane is checked for null before InsertPlane_CheckSizes, which may replace cube with
        /// a larger array, so the pointers are taken only after that call.
        /// </summary>
        public static unsafe void InsertPlane(ref byte[,,] cube, byte[,] plane, int planeNdx) {
            InteropUtils.ValidateNotNull(plane, "plane", "InsertPlane");

            InsertPlane_CheckSizes(ref cube, plane, planeNdx);
            fixed (byte* planePtr = &plane[0, 0], cubePtr = &cube[0, 0, 0]) {
                // Size and layer count are read from the cube after resizing, so the native call
                // sees the new layer count.
                InsertPlaneB(cubePtr, planePtr, cube.Size<byte>(), cube.Layers<byte>(), (uint)planeNdx);
            }
        }

        /// <summary>
        /// 16-bit plane insertion with the same resize-then-pin order.
        /// </summary>
        public static unsafe void InsertPlane(ref ushort[,,] cube, ushort[,] plane, int planeNdx) {
            InteropUtils.ValidateNotNull(plane, "plane", "InsertPlane");

            InsertPlane_CheckSizes(ref cube, plane, planeNdx);
            fixed (ushort* planePtr = &plane[0, 0], cubePtr = &cube[0, 0, 0]) {
                InsertPlaneW(cubePtr, planePtr, cube.Size<ushort>(), cube.Layers<ushort>(), (uint)planeNdx);
            }
        }

        /// <summary>
        /// short plane insertion with the same resize-then-pin order.
        /// </summary>
        public static unsafe void InsertPlane(ref short[,,] cube, short[,] plane, int planeNdx) {
            InteropUtils.ValidateNotNull(plane, "plane", "InsertPlane");

            InsertPlane_CheckSizes(ref cube, plane, planeNdx);
            fixed (short* planePtr = &plane[0, 0], cubePtr = &cube[0, 0, 0]) {
                InsertPlaneS(cubePtr, planePtr, cube.Size<short>(), cube.Layers<short>(), (uint)planeNdx);
            }
        }

        /// <summary>
        /// Float plane insertion with the same resize-then-pin order.
        /// </summary>
        public static unsafe void InsertPlane(ref float[,,] cube, float[,] plane, int planeNdx) {
            InteropUtils.ValidateNotNull(plane, "plane", "InsertPlane");

            InsertPlane_CheckSizes(ref cube, plane, planeNdx);
            fixed (float* planePtr = &plane[0, 0], cubePtr = &cube[0, 0, 0]) {
                InsertPlaneF(cubePtr, planePtr, cube.Size<float>(), cube.Layers<float>(), (uint)planeNdx);
            }
        }

        /// <summary>
        /// An index past the last layer grows the cube: a 3-layer cube with planeNdx 5 gets max(3,
        /// 6) = 6 layers, while planeNdx 1 keeps 3. The 2D size follows the plane passed in.
        /// </summary>
        private static void InsertPlane_CheckSizes<T, U>(ref T[,,] cube, U[,] plane, int planeNdx) {
            // The negative check must precede the uint cast below, where −1 would otherwise become
            // 4294967295.
            if (planeNdx < 0) throw new ArgumentOutOfRangeException("Can't insert to a negative index");

            uint nLayers = Math.Max(cube.Layers<T>(), (uint)planeNdx + 1);
            Util.ValidateOutArray(ref cube, plane, (int)nLayers);
        }

        /// <summary>
        /// Pointer version: the unmanaged plane must hold imSize's worth of bytes, which cannot be
        /// checked here; only a zero pointer is rejected.
        /// </summary>
        public static unsafe void InsertPlane(ref byte[,,] cube, IntPtr ipPlane, Size imSize, int planeNdx) {
            if (ipPlane == IntPtr.Zero) throw new ArgumentNullException("Plane must not be null pointer");
            if (planeNdx < 0) throw new ArgumentOutOfRangeException("Can't insert to a negative index");

            // Computed in long and cast back to int for ValidateOutArray; a 2-layer cube with
            // planeNdx 4 gives 5 layers.
            long nLayers = Math.Max((long)cube.Layers<byte>(), planeNdx + 1);

            Util.ValidateOutArray(ref cube, imSize, (int)nLayers);
            fixed (byte* cubePtr = &cube[0, 0, 0]) {
                // (byte*)ipPlane reinterprets the raw address as byte pixels; only the cube needs
                // pinning because the plane is already unmanaged memory.
                InsertPlaneB(cubePtr, (byte*)ipPlane, cube.Size<byte>(), cube.Layers<byte>(), (uint)planeNdx);
            }
        }
        /// <summary>
        /// 16-bit pointer version: ipPlane must point to imSize's worth of 16-bit pixels.
        /// </summary>
        public static unsafe void InsertPlane(ref ushort[,,] cube, IntPtr ipPlane, Size imSize, int planeNdx) {
            if (ipPlane == IntPtr.Zero) throw new ArgumentNullException("Plane must not be null pointer");
            if (planeNdx < 0) throw new ArgumentOutOfRangeException("Can't insert to a negative index");

            // A 2-layer cube with planeNdx 4 gives max(2, 5) = 5 layers here as well.
            uint nLayers = Math.Max(cube.Layers<ushort>(), (uint)planeNdx + 1);

            Util.ValidateOutArray(ref cube, imSize, (int)nLayers);
            fixed (ushort* cubePtr = &cube[0, 0, 0]) {
                // (ushort*)ipPlane reads the unmanaged data as 16-bit pixels in machine byte
                // order.
                InsertPlaneW(cubePtr, (ushort*)ipPlane, cube.Size<ushort>(), cube.Layers<ushort>(), (uint)planeNdx);
            }
        }

        // 1D overloads
        public static unsafe void InsertPlane(ref byte[] cube, byte[] plane, Size imSize, int nPlanes, int planeNdx) {
            // kPlaneLen is the length of the whole cube, not of one plane: imSize 4×3 with nPlanes
            // 3 gives 12 × 3 = 36 bytes.
            var kPlaneLen = InsertPlane_CheckSizes1D(plane, imSize, nPlanes, planeNdx, 1);

            // A null cube or one of any other length is replaced by a new zero-filled array, so
            // its earlier contents are lost; a cube of exactly the right length is written into in
            // place.
            if (cube == null || cube.Length != kPlaneLen)
                cube = new byte[kPlaneLen];

            fixed (byte* plnPtr = &plane[0], cubePtr = &cube[0]) {
                // The flat arrays carry no shape, so imSize and nPlanes supply it; planeNdx was
                // range-checked before the uint casts.
                InsertPlaneB(cubePtr, plnPtr, imSize.ToSizePI(), (uint)nPlanes, (uint)planeNdx);
            }
        }
        /// <summary>
        /// Bytes carry 16-bit pixels here: factor 2 makes a 4×3 plane 24 bytes, and 3 planes make a
        /// 72-byte cube.
        /// </summary>
        public static unsafe void InsertPlaneWord(ref byte[] cube, byte[] plane, Size imSize, int nPlanes, int planeNdx) {
            var kPlaneLen = InsertPlane_CheckSizes1D(plane, imSize, nPlanes, planeNdx, 2);

            if (cube == null || cube.Length != kPlaneLen)
                cube = new byte[kPlaneLen];

            fixed (byte* plnPtr = &plane[0], cubePtr = &cube[0]) {
                // The byte pointers are reinterpreted as ushort*, so each pair of bytes is read
                // and written as one 16-bit pixel in machine byte order; imSize is in pixels, not
                // bytes.
                InsertPlaneW((ushort*)cubePtr, (ushort*)plnPtr, imSize.ToSizePI(), (uint)nPlanes, (uint)planeNdx);
            }
        }
        /// <summary>
        /// properNLayers turns the pixel count into a byte count: 1 for byte pixels, 2 for 16-bit
        /// pixels stored in bytes. The plane length must match exactly, and the return value is
        /// planeSize × nPlanes bytes.
        /// </summary>
        private static int InsertPlane_CheckSizes1D(byte[] plane, Size imSize, int nPlanes, int planeNdx, int properNLayers) {
            InteropUtils.ValidateNotNull(plane, "plane", "InsertPlane");

            var planeSize = imSize.Height * imSize.Width * properNLayers;
            if (plane.Length != planeSize) throw new ArgumentException("Size information must match the size of the input plane");
            // Unlike the 3D overloads, this one never grows the cube: planeNdx must lie in 0 to
            // nPlanes − 1.
            if (planeNdx < 0 || planeNdx >= nPlanes) throw new ArgumentOutOfRangeException("Trying to set a non-existent plane");

            return planeSize * nPlanes;
        }
        #endregion insert plane

        #region cube from planes
        #region native <-> 3D
        /// <summary>
        /// Checks a set of equally sized planes and the cube layer each goes to, then sizes cube to
        /// maxNdx layers; T and U let the cube and plane element types differ.
        /// </summary>
        private static void CubeFromPlanes_CheckSizes<T, U>(ref T[,,] cube, U[][,] planes, int[] planeNdxs, int maxNdx) {
            InteropUtils.ValidateNotEmpty(planes, "planes", "CubeFromPlanes");
            InteropUtils.ValidateVectorLengthsMatch(planes, planeNdxs, "planes", "planeNdxs", "CubeFromPlanes");
            foreach(var plnU in planes) InteropUtils.ValidateNotNull(plnU, "plane", "CubeFromPlanes");
            if (planeNdxs.Length != planes.Length) throw new ArgumentException("Number of plane indices must match number of planes");
            // Duplicate indices are rejected: {0, 2, 2} has 2 distinct values for 3 entries and
            // throws.
            if (planeNdxs.Distinct().Count() != planeNdxs.Length) throw new ArgumentException("Must have unique planes");
            // Every index must be in 0 to maxNdx − 1; maxNdx also becomes the cube's layer count
            // below.
            foreach (var e in planeNdxs) {
                if (e < 0 || e >= maxNdx) throw new ArgumentException("Got invalid plane indices. Check planeNdxs");
            }

            // The first plane's size is the reference that every other plane must match, and it
            // becomes the cube's 2D size.
            var sz0 = ArrayUtil.Size(planes[0]);
            foreach(var plnU in planes.Skip(1)) { if (ArrayUtil.Size(plnU) != sz0) throw new ArgumentException("Planes must all have same size"); }

            // Keeps the caller's reference so the next step can tell whether ValidateOutArray kept
            // the same array or allocated a new one.
            var cubeNp = cube; // in case we're assigning to this specific variable
            Util.ValidateOutArray(ref cube, sz0, maxNdx);
            // Reference comparison: if the caller's array was kept, it is zeroed so that layers
            // with no plane assigned hold no old values; a newly allocated C# array is already
            // zero. E.g. planeNdxs {0, 2} with maxNdx 3 leaves layer 1 at zero.
            if (cubeNp == cube) Array.Clear(cube, 0, cube.Length);
        }
        /// <summary>
        /// The cube gets one layer per pointer, planes.Length layers of the given size; the
        /// pointers themselves are not checked here.
        /// </summary>
        private static void CubeFromPlanes_CheckSizes<T>(ref T[,,] cube, IntPtr[] planes, Size size) {
            InteropUtils.ValidateNotNull(planes, "plane", "CubeFromPlanes");
            Util.ValidateOutArray(ref cube, size, planes.Length);
        }
        #endregion native <-> 3D

        /// <summary>
        /// planesToGet holds one flag per input layer, and the output gets as many layers as there
        /// are true flags, e.g. {true, false, true} over a 3-layer cube gives 2.
        /// </summary>
        private static void ExtractCube_CheckSizes<T>(ref T[,,] outCube, T[,,] inCube, bool[] planesToGet) {
            InteropUtils.ValidateNotNull(inCube, "inCube", "ExtractCube");
            InteropUtils.ValidateNotNull(planesToGet, "planesToGet", "ExtractCube");
            InteropUtils.ValidateVectorLength(planesToGet, (int)inCube.Layers<T>(), "planesToGet", "ExtractCube");

            int nPlanes = planesToGet.Count(get => get);
            Util.ValidateOutArray(ref outCube, ArrayUtil.Size(inCube), nPlanes);
        }

        #region 3D <-> 3D
        /// <summary>
        /// Planes are copied one at a time through a reused 2D buffer: ExtractPlane sizes it on the
        /// first pass, and InsertPlane writes each plane into the next free layer. For cubes with 3
        /// and 2 layers, result layers 0–2 come from the first cube and 3–4 from the second.
        /// </summary>
        public static void ConcatenateCubes(ref byte[,,] result, byte[][,,] fromCubes) {
            ConcatenateCubes_CheckSizes(ref result, fromCubes);

            // plnNdx runs on across all cubes and is not reset per cube, which puts each cube's
            // planes after the previous one's.
            int plnNdx = 0; // accumulate planes
            byte[,] plane = null;// no need for this to be fixed at first
            foreach (var cube in fromCubes) {
                for (int i = 0; i < cube.Layers<byte>(); ++i) {
                    ExtractPlane(ref plane, cube, i);
                    // plnNdx ends at the sum of all input layers, the same total used to size
                    // result in ConcatenateCubes_CheckSizes.
                    InsertPlane(ref result, plane, plnNdx++);
                }
            }
        }

        /// <summary>
        /// 16-bit concatenation, plane by plane, in the same order.
        /// </summary>
        public static void ConcatenateCubes(ref ushort[,,] result, ushort[][,,] fromCubes) {
            ConcatenateCubes_CheckSizes(ref result, fromCubes);

            int plnNdx = 0; // accumulate planes
            ushort[,] plane = null;// no need for this to be fixed at first
            foreach (var cube in fromCubes) {
                for (int i = 0; i < cube.Layers<ushort>(); ++i) {
                    ExtractPlane(ref plane, cube, i);
                    InsertPlane(ref result, plane, plnNdx++);
                }
            }
        }
        /// <summary>
        /// Float concatenation, plane by plane, in the same order.
        /// </summary>
        public static void ConcatenateCubes(ref float[,,] result, float[][,,] fromCubes) {
            ConcatenateCubes_CheckSizes(ref result, fromCubes);

            int plnNdx = 0; // accumulate planes
            float[,] plane = null;// no need for this to be fixed at first
            foreach (var cube in fromCubes) {
                for (int i = 0; i < cube.Layers<float>(); ++i) {
                    ExtractPlane(ref plane, cube, i);
                    InsertPlane(ref result, plane, plnNdx++);
                }
            }
        }
        /// <summary>
        /// With no cubes the result is an empty 0×0×0 array and the caller's loop does nothing.
        /// With one, result becomes that same array, not a copy, so later writes through result
        /// change the input, and the caller's loop writes each plane back onto its own index.
        /// </summary>
        private static void ConcatenateCubes_CheckSizes<T>(ref T[,,] result, T[][,,] fromCubes) {
            InteropUtils.ValidateNotNull(fromCubes, "cubes", "ConcatenateCubes");
            switch (fromCubes.Length) {
                case 0: result = new T[0, 0, 0]; return;
                case 1: result = fromCubes[0]; return;
            }
            // Summed as long, then cast to int for ValidateOutArray; cubes of 3, 2 and 4 layers
            // give 9.
            long totalPlanes = fromCubes.Sum(c => (long)c.Layers<T>());
            var sz0 = ArrayUtil.Size(fromCubes.First());
            // All cubes must share the first cube's 2D size; their layer counts may differ.
            if (fromCubes.Skip(1).Any(cubU => ArrayUtil.Size(cubU) != sz0)) throw new ArgumentException("cubes must all have same size");

            // result is sized once for all planes, so the per-plane InsertPlane calls in the
            // caller work within this size.
            Util.ValidateOutArray(ref result, sz0, (int)totalPlanes);
        }
        #endregion 3D <-> 3D
        #endregion cube from planes
        #endregion plane/cube related

        #region pixels/mask
        /// <summary>
        /// Works in two passes: Inspect.PixelsAboveThresh(mask, 0) counts the pixels to size the
        /// array, then the native routine writes their coordinates. The count and the native
        /// selection must pick the same pixels for the array to fit.
        /// </summary>
        public static unsafe void PixelsFromMask(ref Point[] pixels, byte[,] mask) {
            InteropUtils.ValidateNotNull(mask, "mask", "PixelsFromMask");
            var ppsArraySize = Inspect.PixelsAboveThresh(mask, 0);

            Util.ValidateOutArray(ref pixels, ppsArraySize);
            // Returning on zero matters: &pixels[0] on an empty array would throw.
            if (ppsArraySize == 0) return;

            fixed (byte* maskPtr = &mask[0, 0]) {
                fixed (Point* pixelsPtr = &pixels[0]) {
                    // Differing pointer types need nested fixed statements; the size passed is the
                    // mask's, and the pixel array length comes from the count above.
                    PixelsFromMask(pixelsPtr, maskPtr, mask.Size<byte>());
                }
            }
        }

        /// <summary>
        /// mask is sized from imSize, not from the pixel coordinates. maskSetVal, 255 by default,
        /// is passed for the native routine to write at the listed pixels.
        /// </summary>
        public static unsafe void MaskFromPixels(ref byte[,] mask, Point[] pixels, Size imSize, byte maskSetVal = 255) {
            InteropUtils.ValidateNotNull(pixels, "pixels", "MaskFromPixels");
            Util.ValidateOutArray(ref mask, imSize);

            fixed (byte* maskPtr = &mask[0, 0]) {
                // fixed on the array itself, rather than &pixels[0], yields a null pointer for an
                // empty array instead of throwing, and nPixels is then 0.
                fixed (Point* pixelsPtr = pixels) {
                    MaskFromPixels(maskPtr, imSize.ToSizePI(), pixelsPtr, (uint)pixels.Length, maskSetVal);
                }
            }
        }
        #endregion pixels/mask
    }
}
