using System;
using System.Drawing;

namespace Cyvirel.ImageMath {
  public static partial class Morphology {
    /// <summary>
    /// Performs a disc dilation.
    /// </summary>
    /// <param name="dil">Preallocated output output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of dilation disc</param>
    public static void DiscDilation(ref byte[,] dil, byte[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      // Disc runs through the rank-order filter, where rank 1.0 takes the neighbourhood maximum.
      // Only the other structuring elements reach the native library, with se passed as its enum
      // value.
      if(se == MORPHO_SE.Disc) {
        NonlinearFilters.DiscRankOrder(ref dil, im, radius, 1.0f);
        return;
      }
      InteropUtils.ValidateNotNull(im);
      // Close and Open pass a null output here, so dil may be null on entry and is set through
      // ref. It is sized from im, which is why im is checked first.
      Impl.Util.ValidateOutArray(ref dil, im, true);

      unsafe {
        // fixed pins both arrays so the collector cannot move them during the native call.
        // Indexing [0, 0] throws on an array with no elements.
        fixed(byte* imPtr = &im[0, 0], dilPtr = &dil[0, 0]) {
          DilateB(dilPtr, imPtr, InteropUtils.Size(im), (uint)radius, (uint)se);
        }
      }
    }
    /// <summary>
    /// The calling convention and parameter order must match the native export exactly. The B, I, W
    /// and U variants differ only in pixel type.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("SmilNative.dll",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void DilateB(byte* dil, byte* imp, SizePI sz, uint radius, uint se);

    /// <summary>
    /// Performs a disc dilation.
    /// </summary>
    /// <param name="dil">Preallocated output output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of dilation disc</param>
    public static void DiscDilation(ref int[,] dil, int[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      if(se == MORPHO_SE.Disc) {
        NonlinearFilters.DiscRankOrder(ref dil, im, radius, 1.0f);
        return;
      }
      InteropUtils.ValidateNotNull(im);
      Impl.Util.ValidateOutArray(ref dil, im, true);

      unsafe {
        fixed(int* imPtr = &im[0, 0], dilPtr = &dil[0, 0]) {
          DilateI(dilPtr, imPtr, InteropUtils.Size(im), (uint)radius, (uint)se);
        }
      }
    }
    [System.Runtime.InteropServices.DllImport("SmilNative.dll",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void DilateI(int* dil, int* imp, SizePI sz, uint radius, uint se);

    /// <summary>
    /// Performs a disc dilation.
    /// </summary>
    /// <param name="dil">Preallocated output output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of dilation disc</param>
    public static void DiscDilation(ref ushort[,] dil, ushort[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      if(se == MORPHO_SE.Disc) {
        NonlinearFilters.DiscRankOrder(ref dil, im, radius, 1.0f);
        return;
      }
      InteropUtils.ValidateNotNull(im);
      Impl.Util.ValidateOutArray(ref dil, im, true);

      unsafe {
        fixed(ushort* imPtr = &im[0, 0], dilPtr = &dil[0, 0]) {
          DilateW(dilPtr, imPtr, InteropUtils.Size(im), (uint)radius, (uint)se);
        }
      }
    }
    [System.Runtime.InteropServices.DllImport("SmilNative.dll",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void DilateW(ushort* dil, ushort* imp, SizePI sz, uint radius, uint se);

    /// <summary>
    /// Performs a disc dilation.
    /// </summary>
    /// <param name="dil">Preallocated output output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of dilation disc</param>
    public static void DiscDilation(ref uint[,] dil, uint[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      if(se == MORPHO_SE.Disc) {
        NonlinearFilters.DiscRankOrder(ref dil, im, radius, 1.0f);
        return;
      }
      InteropUtils.ValidateNotNull(im);
      Impl.Util.ValidateOutArray(ref dil, im, true);

      unsafe {
        fixed(uint* imPtr = &im[0, 0], dilPtr = &dil[0, 0]) {
          DilateU(dilPtr, imPtr, InteropUtils.Size(im), (uint)radius, (uint)se);
        }
      }
    }
    [System.Runtime.InteropServices.DllImport("SmilNative.dll",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void DilateU(uint* dil, uint* imp, SizePI sz, uint radius, uint se);

    /// <summary>
    /// Performs a disc dilation.
    /// </summary>
    /// <param name="dil">Preallocated output output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of dilation disc</param>
    public static void DiscDilation(ref float[,] dil, float[,] im, int radius) {
      // Float has no se parameter and no native path, so this is always a disc through the
      // rank-order filter.
      NonlinearFilters.DiscRankOrder(ref dil, im, radius, 1.0f);
    }

    /// <summary>
    /// Performs a disc erosion.
    /// </summary>
    /// <param name="eroded">Preallocated eroded output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of diation disc</param>
    public static void DiscErosion(ref byte[,] eroded, byte[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      if(se == MORPHO_SE.Disc) {
        // Rank 0.0 takes the neighbourhood minimum, the counterpart of the 1.0 used for dilation.
        NonlinearFilters.DiscRankOrder(ref eroded, im, radius, 0.0f);
        return;
      }
      InteropUtils.ValidateNotNull(im);
      Impl.Util.ValidateOutArray(ref eroded, im, true);

      unsafe {
        fixed(byte* imPtr = &im[0, 0], erodedPtr = &eroded[0, 0]) {
          ErodeB(erodedPtr, imPtr, InteropUtils.Size(im), (uint)radius, (uint)se);
        }
      }
    }
    [System.Runtime.InteropServices.DllImport("SmilNative.dll",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void ErodeB(byte* er, byte* imp, SizePI sz, uint radius, uint se);

    /// <summary>
    /// Performs a disc erosion.
    /// </summary>
    /// <param name="eroded">Preallocated eroded output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of diation disc</param>
    public static void DiscErosion(ref ushort[,] eroded, ushort[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      if(se == MORPHO_SE.Disc) {
        NonlinearFilters.DiscRankOrder(ref eroded, im, radius, 0.0f);
        return;
      }
      InteropUtils.ValidateNotNull(im);
      Impl.Util.ValidateOutArray(ref eroded, im, true);

      unsafe {
        fixed(ushort* imPtr = &im[0, 0], erodedPtr = &eroded[0, 0]) {
          ErodeW(erodedPtr, imPtr, InteropUtils.Size(im), (uint)radius, (uint)se);
        }
      }
    }
    [System.Runtime.InteropServices.DllImport("SmilNative.dll",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void ErodeW(ushort* er, ushort* imp, SizePI sz, uint radius, uint se);

    /// <summary>
    /// Performs a disc erosion.
    /// </summary>
    /// <param name="eroded">Preallocated eroded output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of diation disc</param>
    public static void DiscErosion(ref int[,] eroded, int[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      if(se == MORPHO_SE.Disc) {
        NonlinearFilters.DiscRankOrder(ref eroded, im, radius, 0.0f);
        return;
      }
      InteropUtils.ValidateNotNull(im);
      Impl.Util.ValidateOutArray(ref eroded, im, true);

      unsafe {
        fixed(int* imPtr = &im[0, 0], erodedPtr = &eroded[0, 0]) {
          ErodeI(erodedPtr, imPtr, InteropUtils.Size(im), (uint)radius, (uint)se);
        }
      }
    }
    [System.Runtime.InteropServices.DllImport("SmilNative.dll",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void ErodeI(int* er, int* imp, SizePI sz, uint radius, uint se);

    /// <summary>
    /// Performs a disc erosion.
    /// </summary>
    /// <param name="eroded">Preallocated eroded output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of diation disc</param>
    public static void DiscErosion(ref uint[,] eroded, uint[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      if(se == MORPHO_SE.Disc) {
        NonlinearFilters.DiscRankOrder(ref eroded, im, radius, 0.0f);
        return;
      }
      InteropUtils.ValidateNotNull(im);
      Impl.Util.ValidateOutArray(ref eroded, im, true);

      unsafe {
        fixed(uint* imPtr = &im[0, 0], erodedPtr = &eroded[0, 0]) {
          ErodeU(erodedPtr, imPtr, InteropUtils.Size(im), (uint)radius, (uint)se);
        }
      }
    }

    [System.Runtime.InteropServices.DllImport("SmilNative.dll",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void ErodeU(uint* er, uint* imp, SizePI sz, uint radius, uint se);

    /// <summary>
    /// Performs a disc erosion.
    /// </summary>
    /// <param name="dil">Preallocated eroded output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of diation disc</param>
    public static void DiscErosion(ref float[,] dil, float[,] im, int radius) {
      NonlinearFilters.DiscRankOrder(ref dil, im, radius, 0.0f);
    }

    /// <summary>
    /// Performs a disc median filter.
    /// </summary>
    /// <param name="dil">Preallocated output output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of dilation disc</param>
    public static void DiscMedian(ref byte[,] dil, byte[,] im, int radius) {
      // Rank 0.5 picks the middle value of the disc neighbourhood.
      NonlinearFilters.DiscRankOrder(ref dil, im, radius, 0.5f);
    }
    /// <summary>
    /// Performs a disc median filter.
    /// </summary>
    /// <param name="dil">Preallocated output output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of dilation disc</param>
    public static void DiscMedian(ref ushort[,] dil, ushort[,] im, int radius) {
      NonlinearFilters.DiscRankOrder(ref dil, im, radius, 0.5f);
    }

    /// <summary>
    /// Performs a disc closing.
    /// </summary>
    /// <param name="closed">Preallocated closed output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of closing disc</param>
    public static void Close(ref byte[,] closed, byte[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      // Closing is dilation followed by erosion with the same radius and element. Swapping the
      // order gives an opening. The intermediate image is allocated on every call.
      byte[,] dilated = null;
      DiscDilation(ref dilated, im, radius, se);
      DiscErosion(ref closed, dilated, radius, se);
    }

    /// <summary>
    /// Performs a disc closing.
    /// </summary>
    /// <param name="closed">Preallocated closed output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of closing disc</param>
    public static void Close(ref ushort[,] closed, ushort[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      ushort[,] dilated = null;
      DiscDilation(ref dilated, im, radius, se);
      DiscErosion(ref closed, dilated, radius, se);
    }



    /// <summary>
    /// Performs a disc opening.
    /// </summary>
    /// <param name="opened">Preallocated opened output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of opening disc</param>
    public static void Open(ref byte[,] opened, byte[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      // This is the reverse order of Close: erode first, then dilate with the same radius and
      // element.
      byte[,] eroded = null;
      DiscErosion(ref eroded, im, radius, se);
      DiscDilation(ref opened, eroded, radius, se);
    }

    /// <summary>
    /// Performs a disc opening.
    /// </summary>
    /// <param name="opened">Preallocated opened output</param>
    /// <param name="im">Input image</param>
    /// <param name="radius">Radius of opening disc</param>
    public static void Open(ref ushort[,] opened, ushort[,] im, int radius, MORPHO_SE se = MORPHO_SE.Disc) {
      ushort[,] eroded = null;
      DiscErosion(ref eroded, im, radius, se);
      DiscDilation(ref opened, eroded, radius, se);
    }

    /// <summary>
    /// Grows the mask by radius. It takes a Euclidean distance transform, thresholds and inverts it
    /// into a strip, and joins the strip to the original mask.
    /// </summary>
    public static void MaskInflate(ref byte[,] res, byte[,] maskIm, int radius) {
      byte[,] maskStrip = null;
      float[,] floatBuff = null;
      Transform.DistanceTransform(ref floatBuff, maskIm, 0, NORMTYPES.Euclidean);
      // The cutoff sits just above radius, so a distance that comes out as exactly the radius is
      // not split by float rounding. For radius 3 the cutoff is 3.0001, so 3.0 falls below it.
      Segmentation.Threshold(ref maskStrip, floatBuff, radius + 0.0001f);
      // This drops the only reference to the float buffer before the remaining byte steps.
      floatBuff = null;
      // This inverts in place: the strip array is both source and destination.
      Transform.Invert(ref maskStrip, maskStrip, false);
      Combine.GreaterOf(ref res, maskIm, maskStrip);
      // Thresholding the union at 0 gives the result Threshold's output form, whatever nonzero
      // values maskIm held.
      Segmentation.Threshold(ref res, res, (byte)0);
    }

    /// <summary>
    /// Flat-array variant for repeated calls. The caller owns both buffers, and mask is overwritten
    /// with the result. The default Manhattan norm differs from the Euclidean one in MaskInflate,
    /// so the same radius can grow a different shape.
    /// </summary>
    public static void MaskInflateInPlace(ref byte[] mask, Size imSize, int radius,
      ref byte[] distanceFromMaskBuffer, ref byte[] stripBuffer, NORMTYPES normType = NORMTYPES.Manhattan) {
      Transform.DistanceTransform(ref distanceFromMaskBuffer, mask, imSize, 0, normType);
      Segmentation.ThresholdFloat(ref stripBuffer, distanceFromMaskBuffer, imSize, radius + 0.0001f);
      Transform.Invert(ref stripBuffer, stripBuffer, imSize, false);
      Combine.GreaterOf(ref mask, mask, stripBuffer, imSize);
      Segmentation.Threshold(ref mask, mask, imSize, (byte)0);
    }

    /// <summary>
    /// result is reused. It first holds the mask thresholded at 0, which the Euclidean distance
    /// transform reads with Byte.MaxValue as its value. It is then overwritten by thresholding
    /// those distances just above radius.
    /// </summary>
    public static void MaskDeflate(ref byte[,] result, byte[,] mask, int radius) {
      Segmentation.Threshold(ref result, mask, (byte)0);
      float[,] distToOut = null;
      Transform.DistanceTransform(ref distToOut, result, Byte.MaxValue, NORMTYPES.Euclidean);
      Segmentation.Threshold(ref result, distToOut, radius + 0.0001f);
    }
  }
}
