using Cyvirel.ImageMath.Impl;
using Cyvirel.ImageMath.Interop;

namespace Cyvirel.ImageMath
{
    public static partial class SelectObject
    {
        /// <summary>
        /// Marks the pixels of labelled regions smaller than maxSize pixels.
        /// </summary>
        public static unsafe void SmallerThan(ref byte[,] result, int[,] im, int maxSize)
        {
            InteropUtils.ValidateNotNull(im, "im", "SmallerThan");
            Impl.Util.ValidateOutArray(ref result, im, false);
            if (im.Length == 0) return;
            fixed (int* inPtr = &im[0, 0])
            fixed (byte* outPtr = &result[0, 0])
                SmallerThanIB(outPtr, inPtr, null, im.Size(), maxSize);
        }

        /// <summary>
        /// Marks the pixels of labelled regions smaller than maxSize pixels.
        /// </summary>
        public static unsafe void SmallerThan(ref byte[,] result, ushort[,] im, int maxSize)
        {
            InteropUtils.ValidateNotNull(im, "im", "SmallerThan");
            Impl.Util.ValidateOutArray(ref result, im, false);
            if (im.Length == 0) return;
            fixed (ushort* inPtr = &im[0, 0])
            fixed (byte* outPtr = &result[0, 0])
                SmallerThanWB(outPtr, inPtr, null, im.Size(), maxSize);
        }

        public static unsafe void SmallerThan(ref uint[,] result, uint[,] im, int maxSize, bool binarize)
        {
            InteropUtils.ValidateNotNull(im, "im", "SmallerThan");
            Impl.Util.ValidateOutArray(ref result, im, false);
            if (im.Length == 0) return;
            fixed (uint* inPtr = &im[0, 0], outPtr = &result[0, 0])
                SmallerThanDD(outPtr, inPtr, null, im.Size(), maxSize, binarize.ToBoolPI());
        }

        public static unsafe void SmallerThan(ref ushort[,] result, ushort[,] im, int maxSize, bool binarize)
        {
            InteropUtils.ValidateNotNull(im, "im", "SmallerThan");
            Impl.Util.ValidateOutArray(ref result, im, false);
            if (im.Length == 0) return;
            fixed (ushort* inPtr = &im[0, 0], outPtr = &result[0, 0])
                SmallerThanWW(outPtr, inPtr, null, im.Size(), maxSize, binarize.ToBoolPI());
        }

    }
}