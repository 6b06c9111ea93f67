/*
 * Wraps a native image library's combining routines behind managed overloads: masking, arithmetic
 * between two images with lower and upper limits, normalization, strip accumulation and
 * correlation. Each public method checks its arguments through InteropUtils, pins managed arrays
 * with fixed, converts sizes and rectangles to SizePI and RectanglePI, and calls the native entry
 * point whose pointer types match the element type. The whole-image Add, Subtract, Multiply and
 * Divide overloads first check that a and b match in size, then reuse their region forms with the
 * full rectangle of a and a zero offset. The methods that take an IntPtr read or write memory the
 * caller owns, and the code only checks that pointer against null, never its size.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Runtime.InteropServices;
using Cyvirel.ImageMath;

namespace Cyvirel.ImageMath
{
  public static partial class Combine
  {
    /// <summary>
    /// All native routines use the Cdecl calling convention and receive raw pointers, so every
    /// managed array passed in must stay pinned until the call returns. The wrappers below do this
    /// with fixed blocks around each call.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "MaskB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskB(byte* outIm, byte* inIm, byte* mask, SizePI size, uint layers, int complement);
    [DllImport("ImageMathNative", EntryPoint = "MaskW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskW(ushort* outIm, ushort* inIm, byte* mask, SizePI size, uint layers, int complement);
    [DllImport("ImageMathNative", EntryPoint = "MaskU", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskU(uint* outIm, uint* inIm, byte* mask, SizePI size, uint layers, int complement);
    [DllImport("ImageMathNative", EntryPoint = "MaskI", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskI(int* outIm, int* inIm, byte* mask, SizePI size, uint layers, int complement);
    [DllImport("ImageMathNative", EntryPoint = "MaskF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskF(float* outIm, float* inIm, byte* mask, SizePI size, uint layers, int complement);
    /// <summary>
    /// The region masking routines take the full image size plus a RectanglePI, so input and output
    /// are sized as whole images while the mask covers only the region.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "MaskRegionB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskRegionB(byte* outIm, byte* inIm, SizePI imSize, byte* mask, RectanglePI region, uint layers, int complement);
    [DllImport("ImageMathNative", EntryPoint = "MaskRegionW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskRegionW(ushort* outIm, ushort* inIm, SizePI imSize, byte* mask, RectanglePI region, uint layers, int complement);
    [DllImport("ImageMathNative", EntryPoint = "MaskRegionU", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskRegionU(uint* outIm, uint* inIm, SizePI imSize, byte* mask, RectanglePI region, uint layers, int complement);
    [DllImport("ImageMathNative", EntryPoint = "MaskRegionF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MaskRegionF(float* outIm, float* inIm, SizePI imSize, byte* mask, RectanglePI region, uint layers, int complement);
    [DllImport("ImageMathNative", EntryPoint = "CopyMaskedU", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void CopyMaskedU(uint* outIm, uint* a, uint* b, byte* mask, SizePI size, uint layers);
    /// <summary>
    /// The two-image arithmetic routines take each operand's own size, a region and an offset into
    /// b, plus lower and upper limits llim and ulim passed through unchanged from the managed
    /// overloads.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "AddBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AddBB(byte* outIm, byte* a, SizePI aSize, byte* b, SizePI bSize, RectanglePI region, PointPI offset, byte llim, byte ulim);
    [DllImport("ImageMathNative", EntryPoint = "AddWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AddWW(ushort* outIm, ushort* a, SizePI aSize, ushort* b, SizePI bSize, RectanglePI region, PointPI offset, ushort llim, ushort ulim);
    [DllImport("ImageMathNative", EntryPoint = "AddFF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AddFF(float* outIm, float* a, SizePI aSize, float* b, SizePI bSize, RectanglePI region, PointPI offset, float llim, float ulim);
    [DllImport("ImageMathNative", EntryPoint = "AddII", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AddII(int* outIm, int* a, SizePI aSize, int* b, SizePI bSize, RectanglePI region, PointPI offset, int llim, int ulim);
    [DllImport("ImageMathNative", EntryPoint = "AddUU", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AddUU(uint* outIm, uint* a, SizePI aSize, uint* b, SizePI bSize, RectanglePI region, PointPI offset, uint llim, uint ulim);
    /// <summary>
    /// These entry points have no wrapper in this class; any caller must pin its buffers the same
    /// way the wrappers below do.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "ScaledAddWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void ScaledAddWW(ushort* outIm, ushort* a, ushort* b, SizePI size, double scale, ushort llim, ushort ulim);
    [DllImport("ImageMathNative", EntryPoint = "MergeTilesW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MergeTilesW(ushort* outIm, ushort* tileA, ushort* tileB, ushort* tileC, ushort* tileD, SizePI size, PointPI offset);
    [DllImport("ImageMathNative", EntryPoint = "SubtractBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void SubtractBB(byte* outIm, byte* a, SizePI aSize, byte* b, SizePI bSize, RectanglePI region, PointPI offset, byte llim, byte ulim);
    [DllImport("ImageMathNative", EntryPoint = "SubtractWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void SubtractWW(ushort* outIm, ushort* a, SizePI aSize, ushort* b, SizePI bSize, RectanglePI region, PointPI offset, ushort llim, ushort ulim);
    [DllImport("ImageMathNative", EntryPoint = "SubtractII", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void SubtractII(int* outIm, int* a, SizePI aSize, int* b, SizePI bSize, RectanglePI region, PointPI offset, int llim, int ulim);
    [DllImport("ImageMathNative", EntryPoint = "SubtractFF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void SubtractFF(float* outIm, float* a, SizePI aSize, float* b, SizePI bSize, RectanglePI region, PointPI offset, float llim, float ulim);
    [DllImport("ImageMathNative", EntryPoint = "MultiplyBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MultiplyBB(byte* outIm, byte* a, SizePI aSize, byte* b, SizePI bSize, RectanglePI region, PointPI offset, byte llim, byte ulim);
    [DllImport("ImageMathNative", EntryPoint = "MultiplyWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MultiplyWW(ushort* outIm, ushort* a, SizePI aSize, ushort* b, SizePI bSize, RectanglePI region, PointPI offset, ushort llim, ushort ulim);
    [DllImport("ImageMathNative", EntryPoint = "MultiplyFF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MultiplyFF(float* outIm, float* a, SizePI aSize, float* b, SizePI bSize, RectanglePI region, PointPI offset, float llim, float ulim);
    [DllImport("ImageMathNative", EntryPoint = "DivideBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void DivideBB(byte* outIm, byte* a, SizePI aSize, byte* b, SizePI bSize, RectanglePI region, PointPI offset, byte llim, byte ulim);
    [DllImport("ImageMathNative", EntryPoint = "DivideWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void DivideWW(ushort* outIm, ushort* a, SizePI aSize, ushort* b, SizePI bSize, RectanglePI region, PointPI offset, ushort llim, ushort ulim);
    [DllImport("ImageMathNative", EntryPoint = "DivideFF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void DivideFF(float* outIm, float* a, SizePI aSize, float* b, SizePI bSize, RectanglePI region, PointPI offset, float llim, float ulim);
    [DllImport("ImageMathNative", EntryPoint = "MergeLabelImagesU", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void MergeLabelImagesU(uint* outIm, uint* a, uint* b, SizePI size, int mode);
    [DllImport("ImageMathNative", EntryPoint = "GreaterOfBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void GreaterOfBB(byte* outIm, byte* a, byte* b, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "GreaterOfWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void GreaterOfWW(ushort* outIm, ushort* a, ushort* b, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "GreaterOfUU", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void GreaterOfUU(uint* outIm, uint* a, uint* b, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "GreaterOfFF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void GreaterOfFF(float* outIm, float* a, float* b, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "LesserOfBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void LesserOfBB(byte* outIm, byte* a, byte* b, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "LesserOfWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void LesserOfWW(ushort* outIm, ushort* a, ushort* b, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "LesserOfFF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void LesserOfFF(float* outIm, float* a, float* b, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "ApplyScaledDifferenceBF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void ApplyScaledDifferenceBF(float* outIm, byte* a, byte* b, SizePI size, uint layersA, uint layersB, double scale);
    [DllImport("ImageMathNative", EntryPoint = "ApplyScaledDifferenceWF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void ApplyScaledDifferenceWF(float* outIm, ushort* a, ushort* b, SizePI size, uint layersA, uint layersB, double scale);
    [DllImport("ImageMathNative", EntryPoint = "ApplyScaledDifferenceFF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void ApplyScaledDifferenceFF(float* outIm, float* a, float* b, SizePI size, uint layersA, uint layersB, double scale);
    [DllImport("ImageMathNative", EntryPoint = "ApplyScaledDifferenceBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void ApplyScaledDifferenceBB(byte* outIm, byte* a, byte* b, SizePI size, uint layersA, uint layersB, double scale);
    /// <summary>
    /// Called only from the StripAccumulate overloads. The tile pointer arrives as an unpinned
    /// IntPtr from the caller, while strip and colWeights are pinned managed arrays.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "StripAccumulateW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void StripAccumulateW(ushort* strip, byte* colWeights, SizePI stripSize, ushort* tile, SizePI tileSize, int firstPixel, byte maxTileCount);
    [DllImport("ImageMathNative", EntryPoint = "StripAccumulateUW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void StripAccumulateUW(uint* strip, byte* colWeights, SizePI stripSize, ushort* tile, SizePI tileSize, int firstPixel, byte maxTileCount);
    [DllImport("ImageMathNative", EntryPoint = "StripNormalizeByColumnW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void StripNormalizeByColumnW(ushort* outStrip, ushort* strip, byte* weights, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "StripNormalizeByColumnWU", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void StripNormalizeByColumnWU(ushort* outStrip, uint* strip, byte* weights, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "StripNormalizeByColumnF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void StripNormalizeByColumnF(float* outStrip, float* strip, float* weights, SizePI size);
    [DllImport("ImageMathNative", EntryPoint = "StripNormalizeByRowF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void StripNormalizeByRowF(float* outStrip, float* strip, float* weights, SizePI size);
    /// <summary>
    /// NormalizeWithOffsetWB and NormalizeWithOffsetWW are called from the in-place wrappers with
    /// the same pointer for outIm and inIm, so the routine reads and writes one buffer.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "NormalizeWithOffsetBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void NormalizeWithOffsetBB(byte* outIm, byte* inIm, byte inImOffset, byte* normalizeBy, SizePI size, uint layers, byte normScale);
    [DllImport("ImageMathNative", EntryPoint = "NormalizeWithOffsetWB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void NormalizeWithOffsetWB(ushort* outIm, ushort* inIm, ushort inImOffset, byte* normalizeBy, SizePI size, uint layers, byte normScale);
    [DllImport("ImageMathNative", EntryPoint = "NormalizeWithOffsetWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void NormalizeWithOffsetWW(ushort* outIm, ushort* inIm, ushort inImOffset, ushort* normalizeBy, SizePI size, uint layers, ushort normScale);
    [DllImport("ImageMathNative", EntryPoint = "NormalizeWithOffsetFF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void NormalizeWithOffsetFF(float* outIm, float* inIm, float inImOffset, float* normalizeBy, SizePI size, uint layers, float normScale);
    [DllImport("ImageMathNative", EntryPoint = "NormalizeCubeWithOffsetBB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void NormalizeCubeWithOffsetBB(byte* outIm, byte* inIm, byte inImOffset, SizePI size, uint layers, byte* normalizeBy, byte* normScale);
    [DllImport("ImageMathNative", EntryPoint = "NormalizeCubeWithOffsetWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void NormalizeCubeWithOffsetWW(ushort* outIm, ushort* inIm, ushort inImOffset, SizePI size, uint layers, ushort* normalizeBy, ushort* normScale);
    /// <summary>
    /// Takes a single image pointer plus planeIndex, so it selects one plane of normalizeBy and
    /// updates the image in place.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "NormalizePlaneByCubeWithOffsetWW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void NormalizePlaneByCubeWithOffsetWW(ushort* image, ushort inImOffset, SizePI size, uint layers, uint planeIndex, ushort* normalizeBy, ushort normScale);
    /// <summary>
    /// symmetric is an int on the native side; the managed Correlation converts its bool with
    /// InteropUtils.ToBoolPI before the call.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "CorrelationAtOffsetB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe double CorrelationAtOffsetB(byte* imA, byte* imB, SizePI size, double offX, double offY, int symmetric);
    [DllImport("ImageMathNative", EntryPoint = "CorrelationAtOffsetW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe double CorrelationAtOffsetW(ushort* imA, ushort* imB, SizePI size, double offX, double offY, int symmetric);
    [DllImport("ImageMathNative", EntryPoint = "CorrelationAtOffsetF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe double CorrelationAtOffsetF(float* imA, float* imB, SizePI size, double offX, double offY, int symmetric);
    [DllImport("ImageMathNative", EntryPoint = "CorrelationByPlaneF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void CorrelationByPlaneF(double* results, float* cube, float* weightImage, byte* mask, SizePI size, uint layers);
    /// <summary>
    /// The wrapper reads the per-offset values from the results buffer, one double per entry in
    /// xOffsetToB, over calcWidth columns.
    /// </summary>
    [DllImport("ImageMathNative", EntryPoint = "StripCorrelationSeriesW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe double StripCorrelationSeriesW(double* results, byte* tileA, byte* tileB, SizePI tileSize, int* xOffsetToB, uint offsetCount, int sampleStride, uint calcWidth);
    [DllImport("ImageMathNative", EntryPoint = "AbsDifferenceB", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AbsDifferenceB(byte* outIm, byte* a, byte* b, SizePI size, uint layers, byte llim, byte ulim);
    [DllImport("ImageMathNative", EntryPoint = "AbsDifferenceF", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AbsDifferenceF(float* outIm, float* a, float* b, SizePI size, uint layers, float llim, float ulim);
    [DllImport("ImageMathNative", EntryPoint = "AbsDifferenceW", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AbsDifferenceW(ushort* outIm, ushort* a, ushort* b, SizePI size, uint layers, ushort llim, ushort ulim);
    [DllImport("ImageMathNative", EntryPoint = "AbsDifferenceU", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void AbsDifferenceU(uint* outIm, uint* a, uint* b, SizePI size, uint layers, uint llim, uint ulim);

    /// <summary>
    /// Each overload forwards to MaskCore, passing false for a plain mask and true for the
    /// complement form, plus its own public name for error messages. The byte[,,] overload applies
    /// a 2-D mask to a layered image. The int and byte[,,] types have no complement overload.
    /// </summary>
    public static void MaskImage(ref byte[,] outIm, byte[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, false, "MaskImage"); }
    public static void MaskComplementImage(ref byte[,] outIm, byte[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, true, "MaskComplementImage"); }
    public static void MaskImage(ref byte[,,] outIm, byte[,,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, false, "MaskImage"); }
    public static void MaskImage(ref ushort[,] outIm, ushort[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, false, "MaskImage"); }
    public static void MaskComplementImage(ref ushort[,] outIm, ushort[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, true, "MaskComplementImage"); }
    public static void MaskImage(ref uint[,] outIm, uint[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, false, "MaskImage"); }
    public static void MaskComplementImage(ref uint[,] outIm, uint[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, true, "MaskComplementImage"); }
    public static void MaskImage(ref int[,] outIm, int[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, false, "MaskImage"); }
    public static void MaskImage(ref float[,] outIm, float[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, false, "MaskImage"); }
    public static void MaskComplementImage(ref float[,] outIm, float[,] inIm, byte[,] mask) { MaskCore(ref outIm, inIm, mask, true, "MaskComplementImage"); }

    /// <summary>
    /// Region overloads forward to MaskRegionCore with the same false or true complement choice and
    /// their public name. The mask is sized to the region, not to the whole image, as
    /// MaskRegionError enforces.
    /// </summary>
    public static void MaskImageRegion(ref byte[,] outIm, byte[,] inIm, byte[,] mask, Rectangle region) { MaskRegionCore(ref outIm, inIm, mask, region, false, "MaskImageRegion"); }
    public static void MaskComplementImageRegion(ref byte[,] outIm, byte[,] inIm, byte[,] mask, Rectangle region) { MaskRegionCore(ref outIm, inIm, mask, region, true, "MaskComplementImageRegion"); }
    public static void MaskImageRegion(ref ushort[,] outIm, ushort[,] inIm, byte[,] mask, Rectangle region) { MaskRegionCore(ref outIm, inIm, mask, region, false, "MaskImageRegion"); }
    public static void MaskComplementImageRegion(ref ushort[,] outIm, ushort[,] inIm, byte[,] mask, Rectangle region) { MaskRegionCore(ref outIm, inIm, mask, region, true, "MaskComplementImageRegion"); }
    public static void MaskImageRegion(ref uint[,] outIm, uint[,] inIm, byte[,] mask, Rectangle region) { MaskRegionCore(ref outIm, inIm, mask, region, false, "MaskImageRegion"); }
    public static void MaskComplementImageRegion(ref uint[,] outIm, uint[,] inIm, byte[,] mask, Rectangle region) { MaskRegionCore(ref outIm, inIm, mask, region, true, "MaskComplementImageRegion"); }
    public static void MaskImageRegion(ref float[,] outIm, float[,] inIm, byte[,] mask, Rectangle region) { MaskRegionCore(ref outIm, inIm, mask, region, false, "MaskImageRegion"); }
    public static void MaskComplementImageRegion(ref float[,] outIm, float[,] inIm, byte[,] mask, Rectangle region) { MaskRegionCore(ref outIm, inIm, mask, region, true, "MaskComplementImageRegion"); }

    /// <summary>
    /// Checks that the output image and mask are non-null and that the mask's width and height
    /// equal the region's. For example, a 10 by 20 region needs a 10 by 20 mask whatever the image
    /// size. The input image is not checked here, and a size mismatch throws ArgumentException
    /// naming the public method.
    /// </summary>
    private static void MaskRegionError<T>(T[,] outIm, byte[,] mask, RectanglePI rect, string fun)
    {
      InteropUtils.ValidateNotNull(outIm, "output image", fun);
      InteropUtils.ValidateNotNull(mask, "mask", fun);
      SizePI mSiz = InteropUtils.Size(mask);
      if (mSiz.Width != rect.Width || mSiz.Height != rect.Height)
        throw new ArgumentException("MASK and image must be the same size. Error detected in " + fun);
    }

    /// <summary>
    /// Same checks for layered output images. Only the mask's 2-D size is compared with the region;
    /// the layer count is not examined.
    /// </summary>
    private static void MaskRegionError<T>(T[,,] outIm, byte[,] mask, RectanglePI rect, string fun)
    {
      InteropUtils.ValidateNotNull(outIm, "output image", fun);
      InteropUtils.ValidateNotNull(mask, "mask", fun);
      SizePI mSiz = InteropUtils.Size(mask);
      if (mSiz.Width != rect.Width || mSiz.Height != rect.Height)
        throw new ArgumentException("MASK and image must be the same size. Error detected in " + fun);
    }

    /// <summary>
    /// Add checks that a and b match in size, then calls AddRegion over the full rectangle of a
    /// with Point.Empty as offset. The whole-image case therefore takes the same path as a region
    /// call with no shift. The caller must always supply both limits.
    /// </summary>
    public static void Add(ref byte[,] outIm, byte[,] a, byte[,] b, byte llim, byte ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Add"); AddRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Add(ref ushort[,] outIm, ushort[,] a, ushort[,] b, ushort llim, ushort ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Add"); AddRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Add(ref int[,] outIm, int[,] a, int[,] b, int llim, int ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Add"); AddRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Add(ref uint[,] outIm, uint[,] a, uint[,] b, uint llim, uint ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Add"); AddRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Add(ref float[,] outIm, float[,] a, float[,] b, float llim, float ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Add"); AddRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }

    /// <summary>
    /// Only the byte overload has default limits, byte.MinValue and byte.MaxValue, which span the
    /// whole byte range. The ushort, int and float overloads need explicit limits, and there is no
    /// uint Subtract.
    /// </summary>
    public static void Subtract(ref byte[,] outIm, byte[,] a, byte[,] b, byte llim = byte.MinValue, byte ulim = byte.MaxValue) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Subtract"); SubtractRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Subtract(ref ushort[,] outIm, ushort[,] a, ushort[,] b, ushort llim, ushort ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Subtract"); SubtractRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Subtract(ref int[,] outIm, int[,] a, int[,] b, int llim, int ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Subtract"); SubtractRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Subtract(ref float[,] outIm, float[,] a, float[,] b, float llim, float ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Subtract"); SubtractRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }

    /// <summary>
    /// The byte and float overloads spell out the generic arguments to ValidateSizeMatches; the
    /// check and the forwarding to MultiplyRegion work the same as in the ushort overload.
    /// </summary>
    public static void Multiply(ref byte[,] outIm, byte[,] a, byte[,] b, byte llim, byte ulim) { InteropUtils.ValidateSizeMatches<byte, byte>(a, b, "a", "b", "Multiply"); MultiplyRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Multiply(ref ushort[,] outIm, ushort[,] a, ushort[,] b, ushort llim, ushort ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Multiply"); MultiplyRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Multiply(ref float[,] outIm, float[,] a, float[,] b, float llim, float ulim) { InteropUtils.ValidateSizeMatches<float, float>(a, b, "a", "b", "Multiply"); MultiplyRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }

    /// <summary>
    /// Divide follows the same pattern: a size check on a and b, then DivideRegion over the full
    /// rectangle of a at zero offset.
    /// </summary>
    public static void Divide(ref byte[,] outIm, byte[,] a, byte[,] b, byte llim, byte ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Divide"); DivideRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Divide(ref ushort[,] outIm, ushort[,] a, ushort[,] b, ushort llim, ushort ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Divide"); DivideRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }
    public static void Divide(ref float[,] outIm, float[,] a, float[,] b, float llim, float ulim) { InteropUtils.ValidateSizeMatches(a, b, "a", "b", "Divide"); DivideRegion(ref outIm, a, b, InteropUtils.ToRectangle(a), System.Drawing.Point.Empty, llim, ulim); }

    /// <summary>
    /// Throws unless the given rectangle lies wholly inside the image's rectangle from
    /// InteropUtils.ToRectangle. If that rectangle spans x from 0 to 100, a rectangle at x 90 with
    /// width 20 reaches 110 and is rejected. One touching the right edge exactly still passes.
    /// </summary>
    private static void CheckContains<T>(T[,] a, System.Drawing.Rectangle b) { if (!InteropUtils.ToRectangle<T>(a).Contains(b)) throw new ArgumentException("specified RECTANGLE must be within IMAGE bounds"); }

    /// <summary>
    /// Checks that strip, colWeights and tile are non-null, that colWeights has one entry per strip
    /// column, and that the strip's row count equals tileSize.Height. The tile's width and its
    /// buffer length are not checked. A strip with zero rows or columns fails at &amp;strip[0, 0]
    /// with IndexOutOfRangeException before the native call.
    /// </summary>
    public static unsafe void StripAccumulate(ushort[,] strip, byte[] colWeights, IntPtr tile, Size tileSize, int firstPixel, byte maxTileCount)
    {
      InteropUtils.ValidateNotNull(strip, "strip", "StripAccumulate");
      InteropUtils.ValidateNotNull(colWeights, "colWeights", "StripAccumulate");
      InteropUtils.ValidateNotNull(tile, "tile", "StripAccumulate");
      if (colWeights.Length != strip.GetLength(1))
        throw new ArgumentException("colWeights must have length tileSize.Width before padding");
      if (strip.GetLength(0) != tileSize.Height)
        throw new ArgumentException("strip must have height tileSize.Height");
      // strip and colWeights are pinned together so neither can move while the native routine
      // writes into the strip. The tile memory is not managed, so it needs no pinning.
      fixed (ushort* qStrip = &strip[0, 0])
        fixed (byte* qColWeights = &colWeights[0])
        {
          ushort* qTile = (ushort*)tile.ToPointer();
          StripAccumulateW(qStrip, qColWeights, InteropUtils.Size(strip), qTile, InteropUtils.ToSizePI(tileSize), firstPixel, maxTileCount);
        }
    }

    /// <summary>
    /// Same checks and call pattern as the ushort overload, but the strip is uint. The native
    /// StripAccumulateUW then adds 16-bit tile samples into 32-bit strip cells.
    /// </summary>
    public static unsafe void StripAccumulate(uint[,] strip, byte[] colWeights, IntPtr tile, Size tileSize, int firstPixel, byte maxTileCount)
    {
      InteropUtils.ValidateNotNull(strip, "strip", "StripAccumulate");
      InteropUtils.ValidateNotNull(colWeights, "colWeights", "StripAccumulate");
      InteropUtils.ValidateNotNull(tile, "tile", "StripAccumulate");
      if (colWeights.Length != strip.GetLength(1))
        throw new ArgumentException("colWeights must have length tileSize.Width before padding");
      if (strip.GetLength(0) != tileSize.Height)
        throw new ArgumentException("strip must have height tileSize.Height");
      fixed (uint* qStrip = &strip[0, 0])
        fixed (byte* qColWeights = &colWeights[0])
        {
          ushort* qTile = (ushort*)tile.ToPointer();
          StripAccumulateUW(qStrip, qColWeights, InteropUtils.Size(strip), qTile, InteropUtils.ToSizePI(tileSize), firstPixel, maxTileCount);
        }
    }

    /// <summary>
    /// Plain Normalize is NormalizeWithOffset with a zero offset cast to the element type, so the
    /// overload with the matching offset type is chosen. The float overload takes a layered image
    /// with a 2-D normalizeBy.
    /// </summary>
    public static void Normalize(ref byte[,] outIm, byte[,] image, byte[,] normalizeBy, byte normScale) { NormalizeWithOffset(ref outIm, image, (byte)0, normalizeBy, normScale); }
    public static void Normalize(ref ushort[,] outIm, ushort[,] image, byte[,] normalizeBy, byte normScale) { NormalizeWithOffset(ref outIm, image, (ushort)0, normalizeBy, normScale); }
    public static void Normalize(ref float[,,] outIm, float[,,] image, float[,] normalizeBy, float normScale) { NormalizeWithOffset(ref outIm, image, 0f, normalizeBy, normScale); }

    /// <summary>this sample is modified in-place</summary>
    public static unsafe void NormalizeWordInPlaceWithOffset(IntPtr image, Size imSize, ushort inImOffset, byte[,] normalizeBy, byte normScale)
    {
      // Checks the image pointer against null and that normalizeBy matches imSize, then pins
      // normalizeBy. The layer count comes from normalizeBy, not from the image, because the raw
      // pointer carries no shape.
      InteropUtils.ValidateNotNull(image, "image", "NormalizeWordInPlaceWithOffset");
      InteropUtils.ValidateSize(normalizeBy, InteropUtils.ToSizePI(imSize), "normalizeBy", "NormalizeWordInPlaceWithOffset");
      fixed (byte* qNormalizeBy = &normalizeBy[0, 0])
      {
        ushort* qImage = (ushort*)image.ToPointer();
        // Passing qImage as both output and input is what makes this call update the caller's
        // buffer in place.
        NormalizeWithOffsetWB(qImage, qImage, inImOffset, qNormalizeBy, InteropUtils.ToSizePI(imSize), InteropUtils.Layers(normalizeBy), normScale);
      }
    }

    /// <summary>this sample is modified in-place</summary>
    public static unsafe void NormalizeWordInPlaceWithOffset(IntPtr image, Size imSize, ushort inImOffset, ushort[,] normalizeBy, ushort normScale)
    {
      // Same as the byte form, but normalizeBy and normScale are ushort, so the native routine
      // used is NormalizeWithOffsetWW.
      InteropUtils.ValidateNotNull(image, "image", "NormalizeWordInPlaceWithOffset");
      InteropUtils.ValidateSize(normalizeBy, InteropUtils.ToSizePI(imSize), "normalizeBy", "NormalizeWordInPlaceWithOffset");
      fixed (ushort* qNormalizeBy = &normalizeBy[0, 0])
      {
        ushort* qImage = (ushort*)image.ToPointer();
        NormalizeWithOffsetWW(qImage, qImage, inImOffset, qNormalizeBy, InteropUtils.ToSizePI(imSize), InteropUtils.Layers(normalizeBy), normScale);
      }
    }

    /// <summary>this sample is modified in-place</summary>
    public static unsafe void NormalizeWordInPlaceWithOffset(IntPtr image, Size imSize, ushort inImOffset, ushort[,,] normalizeBy, int byPlaneIndex, ushort normScale)
    {
      // Here normalizeBy is a cube and byPlaneIndex picks one of its planes. The non-negative
      // check runs first, so the later (uint) cast keeps the value. With 3 planes, indices 0, 1
      // and 2 are accepted and 3 throws ArgumentOutOfRangeException.
      InteropUtils.ValidateNotNull(image, "image", "NormalizeWordInPlaceWithOffset");
      InteropUtils.ValidateSize(normalizeBy, InteropUtils.ToSizePI(imSize), "normalizeBy", "NormalizeWordInPlaceWithOffset");
      uint normByLayers = InteropUtils.Layers(normalizeBy);
      InteropUtils.ValidateNonNegative(byPlaneIndex, "byPlaneIndex", "NormalizeWordInPlaceWithOffset");
      if (byPlaneIndex >= normByLayers) throw new ArgumentOutOfRangeException(string.Format("{1} given byPlaneIndex {0} normalizeBy has {2} planes", byPlaneIndex, "NormalizeWordInPlaceWithOffset", normByLayers));
      // Pinning &normalizeBy[0, 0, 0] exposes the whole cube. The native routine gets the layer
      // count and plane index and locates the chosen plane itself.
      fixed (ushort* qNormalizeBy = &normalizeBy[0, 0, 0])
      {
        ushort* qImage = (ushort*)image.ToPointer();
        NormalizePlaneByCubeWithOffsetWW(qImage, inImOffset, InteropUtils.ToSizePI(imSize), InteropUtils.Layers(normalizeBy), (uint)byPlaneIndex, qNormalizeBy, normScale);
      }
    }

    public static void NormalizeWithOffset(ref ushort[,,] outIm, ushort[,,] image, ushort inImOffset, ushort[,,] normalizeBy, ushort normScale)
    {
      // image is checked before Layers(image) is read, because the scale vector's length comes
      // from the image's layer count.
      InteropUtils.ValidateNotNull(image, "image", "NormalizeWithOffset");
      // Builds one scale per layer, each set to normScale. A 4-layer image with normScale 1000
      // gives {1000, 1000, 1000, 1000}, which is passed to the overload taking a scale vector.
      ushort[] normScaleVector = new ushort[InteropUtils.Layers(image)];
      General.SetAll(ref normScaleVector, normScale);
      NormalizeWithOffset(ref outIm, image, inImOffset, normalizeBy, normScaleVector);
    }

    public static unsafe double Correlation(byte[] imA, byte[] imB, Size imSize, double offX, double offY, bool symmetric = false)
    {
      // Requires imA and imB to have equal length and imB to hold exactly imSize.Width times
      // imSize.Height bytes, so both match the size. For 640 by 480 that is 307200 bytes.
      // Zero-length arrays would fail at &imA[0] with IndexOutOfRangeException.
      InteropUtils.ValidateVectorLengthsMatch(imA, imB, "imA", "imB", "Correlation");
      InteropUtils.ValidateVectorLength(imB, imSize.Width * imSize.Height, "imA", "Correlation");
      // offX and offY are doubles passed through unchanged, so fractional offsets reach the native
      // routine as given.
      fixed (byte* qA = &imA[0], qB = &imB[0])
        return CorrelationAtOffsetB(qA, qB, InteropUtils.ToSizePI(imSize), offX, offY, InteropUtils.ToBoolPI(symmetric));
    }

    /// <summary>
    /// The unmasked form is CorrelationMask with a null mask.
    /// </summary>
    public static double[] Correlation(float[,,] cube, float[,] weightImage) { return CorrelationMask(cube, weightImage, null); }

    /// <summary>Computes the series of correlation values from tileA to tileB, one for each horizontal offset in xOffsetToB.
    /// The calculation width is narrowed so that every offset stays within both tiles.
    /// sampleStride is passed on to the native calculation.</summary>
    public static unsafe double[] StripCorrelationWord(byte[] tileA, byte[] tileB, Size tileSize, int[] xOffsetToB, int sampleStride)
    {
      // Each tile must hold two bytes per pixel, tileSize.Width times tileSize.Height times 2. A
      // 100 by 8 tile therefore needs 1600 bytes, and tileA and tileB must have equal length.
      InteropUtils.ValidateVectorLengthsMatch(tileA, tileB, "tileA", "tileB", "StripCorrelationWord");
      InteropUtils.ValidateVectorLength(tileA, tileSize.Width * tileSize.Height * 2, "tileA", "StripCorrelationWord");
      InteropUtils.ValidateNotNull(xOffsetToB, "xOffsetToB", "StripCorrelationWord");
      // Strict increase rejects duplicates and makes First() the smallest offset and Last() the
      // largest. An empty xOffsetToB skips this loop and then fails at First() with
      // InvalidOperationException.
      for (int i = 1; i < xOffsetToB.Length; i++)
        if (xOffsetToB[i - 1] >= xOffsetToB[i]) throw new ArgumentException("xOffsetToB must be strictly increasing");
      int minOffset = xOffsetToB.First(), maxOffset = xOffsetToB.Last();
      // If both end offsets have the same sign, the shift is one-sided and only the largest
      // magnitude is lost. Otherwise the full span is lost. With width 100, {3, 8} gives 92, {-9,
      // -2} gives 91, {-5, 0, 7} gives 88, and a single {0} gives 100.
      int resultWidth = Math.Sign(minOffset) == Math.Sign(maxOffset)
        ? tileSize.Width - Math.Max(Math.Abs(minOffset), Math.Abs(maxOffset))
        : tileSize.Width - (maxOffset - minOffset);
      // Rejects offset sets too wide for the tile. With width 10, {-6, 5} gives 10 - 11 = -1 and
      // throws ArgumentException.
      if (resultWidth < 1) throw new ArgumentException("calculation width tileSize.Width - |maxOffset-minOffset| insufficient to calculate correlations for all offsets");
      // One result slot per offset, allocated here and filled by the native routine through the
      // pinned pointer.
      double[] results = new double[xOffsetToB.Length];
      // The tiles, the offset array and the results buffer are pinned for the native call.
      // resultWidth is passed as the calculation width, and sampleStride is passed through
      // unchanged.
      fixed (byte* qTileA = &tileA[0], qTileB = &tileB[0])
        fixed (int* qOffset = &xOffsetToB[0])
          fixed (double* qResults = &results[0])
            StripCorrelationSeriesW(qResults, qTileA, qTileB, InteropUtils.ToSizePI(tileSize), qOffset, (uint)xOffsetToB.Length, sampleStride, (uint)resultWidth);
      // The native double return value is not used; the correlations come only from the results
      // array, in the same order as xOffsetToB.
      return results;
    }
  } // class
}
