/*
 * Filters objects in labeled images by pixel count through native routines in ImageMathNative, and
 * picks the largest labeled region. The LargerThan overloads size and pin the managed arrays, then
 * pass raw pointers, the image size and the threshold to the native code with no mask. LargestMask
 * builds on other library calls: it masks the labels, counts each region, chooses the biggest and
 * selects its pixels.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Cyvirel.ImageMath.Impl;
using FenteRia;

namespace Cyvirel.ImageMath
{
    public static partial class SelectObject
    {
        /// <summary>
        /// Each native entry point takes an output pointer, an input pointer, an optional byte mask
        /// pointer, the image size and a pixel-count threshold. The forms with a trailing int take
        /// binarize as 0 or 1.
        /// </summary>
        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void LargerThanIB(byte* outIm, int* labelIm, byte* maskIm, SizePI size, int minSize);

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void LargerThanUB(byte* outIm, uint* im, byte* maskIm, SizePI size, int minSize);

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void LargerThanUU(uint* outIm, uint* im, byte* maskIm, SizePI size, int minSize, int binarize);

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void LargerThanII(int* outIm, int* im, byte* maskIm, SizePI size, int minSize, int binarize);

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SmallerThanIB(byte* outIm, int* im, byte* maskIm, SizePI size, int maxSize);

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SmallerThanWB(byte* outIm, ushort* im, byte* maskIm, SizePI size, int maxSize);

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SmallerThanDD(uint* outIm, uint* im, byte* maskIm, SizePI size, int maxSize, int binarize);

        [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe void SmallerThanWW(ushort* outIm, ushort* im, byte* maskIm, SizePI size, int maxSize, int binarize);

        public static unsafe void LargerThan(ref uint[,] result, uint[,] im, int minSize, bool binarize)
        {
            // The output is validated against im before pinning, so result has a matching buffer
            // to point at. Taking &im[0, 0] throws on an empty array.
            Impl.Util.ValidateOutArray(ref result, im, false);
            fixed (uint* inPtr = &im[0, 0])
            fixed (uint* outPtr = &result[0, 0])
            {
                // A null mask pointer runs the filter over the whole image. ToBoolPI turns
                // binarize into the int flag the native call expects.
                LargerThanUU(outPtr, inPtr, null, InteropUtils.Size(im), minSize, InteropUtils.ToBoolPI(binarize));
            }
        }

        public static unsafe void LargerThan(ref byte[,] result, uint[,] im, int minSize)
        {
            Impl.Util.ValidateOutArray(ref result, im, false);
            fixed (uint* ptr = &im[0, 0])
            fixed (byte* o2 = &result[0, 0])
            {
                // This byte-output form has no binarize argument, unlike the same-type overloads.
                LargerThanUB(o2, ptr, null, InteropUtils.Size(im), minSize);
            }
        }

        public static unsafe void LargerThan(ref int[,] result, int[,] im, int minSize, bool binarize)
        {
            Impl.Util.ValidateOutArray(ref result, im, false);
            fixed (int* inPtr = &im[0, 0])
            fixed (int* outPtr = &result[0, 0])
            {
                LargerThanII(outPtr, inPtr, null, InteropUtils.Size(im), minSize, InteropUtils.ToBoolPI(binarize));
            }
        }

        public static void LargestMask(ref byte[,] outIm, ushort[,] labelIm, byte[,] maskIm, bool ignoreBkg)
        {
            ushort[,] im = null;
            if (maskIm != null)
            {
                // A non-null mask gives a masked copy of the labels. Pixels outside maskIm then
                // stop counting toward any region's size.
                Combine.MaskImage(ref im, labelIm, maskIm);
            }
            else
            {
                im = labelIm;
            }
            KeyValuePair<ushort, int> kvp = new KeyValuePair<ushort, int>(0, 0);
            Dictionary<ushort, int> outSizes = null;
            // Background label 0 is excluded from the counts, so it can never be chosen as the
            // largest.
            Inspect.RegionSizes(ref outSizes, im, true, (ushort)0);
            if (outSizes.Any())
            {
                // Aggregate keeps the current best on ties, so the first label in enumeration
                // order wins. For sizes {3: 40, 7: 90, 9: 90} it picks 7.
                kvp = outSizes.Aggregate(outSizes.First(), (a, b) => (b.Value > a.Value) ? b : a);
            }
            // A zero size means no region was found. kvp keeps its (0, 0) start in that case.
            if (kvp.Value > 0)
            {
                // Selection runs on labelIm rather than the masked copy.
                Select.PixelValue(ref outIm, labelIm, kvp.Key);
            }
            else
            {
                // With no region found, outIm is sized like labelIm and cleared, so callers always
                // get an image back.
                Impl.Util.ValidateOutArrayAndClear(ref outIm, ArrayUtil.Size(labelIm));
            }
        }
    }
}
