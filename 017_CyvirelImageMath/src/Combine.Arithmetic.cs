using System;
using System.Drawing;
using Cyvirel.ImageMath.Interop;
using Cyvirel.ImageMath.Impl;

namespace Cyvirel.ImageMath
{
  // The helpers and wrappers Combine's public methods and other parts call; each validates, pins and
  // calls its native routine like the wrappers in Combine.cs.
  public static partial class Combine
  {
    private static unsafe void MaskCore(ref byte[,] outIm, byte[,] inIm, byte[,] mask, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      InteropUtils.ValidateSizeMatches(inIm, mask, "inIm", "mask", fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (byte* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskB(pOut, pIn, pMask, inIm.Size(), 1, complement.ToBoolPI());
    }

    private static unsafe void MaskCore(ref ushort[,] outIm, ushort[,] inIm, byte[,] mask, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      InteropUtils.ValidateSizeMatches(inIm, mask, "inIm", "mask", fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (ushort* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskW(pOut, pIn, pMask, inIm.Size(), 1, complement.ToBoolPI());
    }

    private static unsafe void MaskCore(ref uint[,] outIm, uint[,] inIm, byte[,] mask, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      InteropUtils.ValidateSizeMatches(inIm, mask, "inIm", "mask", fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (uint* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskU(pOut, pIn, pMask, inIm.Size(), 1, complement.ToBoolPI());
    }

    private static unsafe void MaskCore(ref int[,] outIm, int[,] inIm, byte[,] mask, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      InteropUtils.ValidateSizeMatches(inIm, mask, "inIm", "mask", fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (int* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskI(pOut, pIn, pMask, inIm.Size(), 1, complement.ToBoolPI());
    }

    private static unsafe void MaskCore(ref float[,] outIm, float[,] inIm, byte[,] mask, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      InteropUtils.ValidateSizeMatches(inIm, mask, "inIm", "mask", fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (float* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskF(pOut, pIn, pMask, inIm.Size(), 1, complement.ToBoolPI());
    }

    private static unsafe void MaskCore(ref byte[,,] outIm, byte[,,] inIm, byte[,] mask, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      InteropUtils.ValidateSizesMatch(inIm, mask, "inIm", "mask", fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (byte* pOut = &outIm[0, 0, 0], pIn = &inIm[0, 0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskB(pOut, pIn, pMask, inIm.Size(), inIm.Layers(), complement.ToBoolPI());
    }

    private static unsafe void MaskRegionCore(ref byte[,] outIm, byte[,] inIm, byte[,] mask, Rectangle region, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      CheckContains(inIm, region);
      RectanglePI rect = region.ToRectPI();
      MaskRegionError(inIm, mask, rect, fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (byte* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskRegionB(pOut, pIn, inIm.Size(), pMask, rect, 1, complement.ToBoolPI());
    }

    private static unsafe void MaskRegionCore(ref ushort[,] outIm, ushort[,] inIm, byte[,] mask, Rectangle region, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      CheckContains(inIm, region);
      RectanglePI rect = region.ToRectPI();
      MaskRegionError(inIm, mask, rect, fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (ushort* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskRegionW(pOut, pIn, inIm.Size(), pMask, rect, 1, complement.ToBoolPI());
    }

    private static unsafe void MaskRegionCore(ref uint[,] outIm, uint[,] inIm, byte[,] mask, Rectangle region, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      CheckContains(inIm, region);
      RectanglePI rect = region.ToRectPI();
      MaskRegionError(inIm, mask, rect, fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (uint* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskRegionU(pOut, pIn, inIm.Size(), pMask, rect, 1, complement.ToBoolPI());
    }

    private static unsafe void MaskRegionCore(ref float[,] outIm, float[,] inIm, byte[,] mask, Rectangle region, bool complement, string fun)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", fun);
      CheckContains(inIm, region);
      RectanglePI rect = region.ToRectPI();
      MaskRegionError(inIm, mask, rect, fun);
      Util.ValidateOutArray(ref outIm, inIm);
      fixed (float* pOut = &outIm[0, 0], pIn = &inIm[0, 0])
      fixed (byte* pMask = &mask[0, 0])
        MaskRegionF(pOut, pIn, inIm.Size(), pMask, rect, 1, complement.ToBoolPI());
    }

    public static unsafe void AddRegion(ref byte[,] outIm, byte[,] a, byte[,] b, Rectangle region, Point offset, byte llim, byte ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Add");
      Util.ValidateOutArray(ref outIm, a);
      fixed (byte* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AddBB(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void AddRegion(ref ushort[,] outIm, ushort[,] a, ushort[,] b, Rectangle region, Point offset, ushort llim, ushort ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Add");
      Util.ValidateOutArray(ref outIm, a);
      fixed (ushort* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AddWW(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void AddRegion(ref int[,] outIm, int[,] a, int[,] b, Rectangle region, Point offset, int llim, int ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Add");
      Util.ValidateOutArray(ref outIm, a);
      fixed (int* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AddII(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void AddRegion(ref uint[,] outIm, uint[,] a, uint[,] b, Rectangle region, Point offset, uint llim, uint ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Add");
      Util.ValidateOutArray(ref outIm, a);
      fixed (uint* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AddUU(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void AddRegion(ref float[,] outIm, float[,] a, float[,] b, Rectangle region, Point offset, float llim, float ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Add");
      Util.ValidateOutArray(ref outIm, a);
      fixed (float* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AddFF(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void SubtractRegion(ref byte[,] outIm, byte[,] a, byte[,] b, Rectangle region, Point offset, byte llim, byte ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Subtract");
      Util.ValidateOutArray(ref outIm, a);
      fixed (byte* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        SubtractBB(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void SubtractRegion(ref ushort[,] outIm, ushort[,] a, ushort[,] b, Rectangle region, Point offset, ushort llim, ushort ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Subtract");
      Util.ValidateOutArray(ref outIm, a);
      fixed (ushort* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        SubtractWW(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void SubtractRegion(ref int[,] outIm, int[,] a, int[,] b, Rectangle region, Point offset, int llim, int ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Subtract");
      Util.ValidateOutArray(ref outIm, a);
      fixed (int* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        SubtractII(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void SubtractRegion(ref float[,] outIm, float[,] a, float[,] b, Rectangle region, Point offset, float llim, float ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Subtract");
      Util.ValidateOutArray(ref outIm, a);
      fixed (float* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        SubtractFF(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void MultiplyRegion(ref byte[,] outIm, byte[,] a, byte[,] b, Rectangle region, Point offset, byte llim, byte ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Multiply");
      Util.ValidateOutArray(ref outIm, a);
      fixed (byte* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        MultiplyBB(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void MultiplyRegion(ref ushort[,] outIm, ushort[,] a, ushort[,] b, Rectangle region, Point offset, ushort llim, ushort ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Multiply");
      Util.ValidateOutArray(ref outIm, a);
      fixed (ushort* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        MultiplyWW(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void MultiplyRegion(ref float[,] outIm, float[,] a, float[,] b, Rectangle region, Point offset, float llim, float ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Multiply");
      Util.ValidateOutArray(ref outIm, a);
      fixed (float* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        MultiplyFF(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void DivideRegion(ref byte[,] outIm, byte[,] a, byte[,] b, Rectangle region, Point offset, byte llim, byte ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Divide");
      Util.ValidateOutArray(ref outIm, a);
      fixed (byte* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        DivideBB(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void DivideRegion(ref ushort[,] outIm, ushort[,] a, ushort[,] b, Rectangle region, Point offset, ushort llim, ushort ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Divide");
      Util.ValidateOutArray(ref outIm, a);
      fixed (ushort* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        DivideWW(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    public static unsafe void DivideRegion(ref float[,] outIm, float[,] a, float[,] b, Rectangle region, Point offset, float llim, float ulim)
    {
      ValidateRegionArgs(a, b, region, offset, "Divide");
      Util.ValidateOutArray(ref outIm, a);
      fixed (float* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        DivideFF(pOut, pA, a.Size(), pB, b.Size(), region.ToRectPI(), new PointPI(offset.X - region.X, offset.Y - region.Y), llim, ulim);
    }

    /// <summary>
    /// Region arithmetic: out is a's size and equals a outside region; inside it, out = a op b, where
    /// region's top-left pixel pairs with pixel offset of b, clamped to [llim, ulim]. region must lie
    /// in a, and a region of its size at offset must lie in b. The native routine reads b at each
    /// point moved by (offset - region.Location).
    /// </summary>
    private static void ValidateRegionArgs<T>(T[,] a, T[,] b, Rectangle region, Point offset, string fun)
    {
      InteropUtils.ValidateNotNull(a, "a", fun);
      InteropUtils.ValidateNotNull(b, "b", fun);
      CheckContains(a, region);
      CheckContains(b, new Rectangle(offset, region.Size));
    }

    private static unsafe double[] CorrelationMask(float[,,] cube, float[,] weightImage, byte[,] mask)
    {
      InteropUtils.ValidateNotNull(cube, "cube", "Correlation");
      InteropUtils.ValidateSizesMatch(cube, weightImage, "cube", "weightImage", "Correlation");
      if (mask != null) InteropUtils.ValidateSizesMatch(cube, mask, "cube", "mask", "Correlation");
      uint layers = cube.Layers();
      double[] results = new double[layers];
      if (layers == 0 || cube.Length == 0) return results;
      fixed (double* pResults = &results[0])
      fixed (float* pCube = &cube[0, 0, 0], pWeight = &weightImage[0, 0])
      fixed (byte* pMask = mask)
        CorrelationByPlaneF(pResults, pCube, pWeight, mask == null ? null : pMask, cube.Size(), layers);
      return results;
    }

    public static unsafe void GreaterOf(ref byte[,] outIm, byte[,] a, byte[,] b)
    {
      InteropUtils.ValidateNotNull(a, "a", "GreaterOf");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "GreaterOf");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        GreaterOfBB(pOut, pA, pB, a.Size());
    }

    public static unsafe void GreaterOf(ref ushort[,] outIm, ushort[,] a, ushort[,] b)
    {
      InteropUtils.ValidateNotNull(a, "a", "GreaterOf");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "GreaterOf");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (ushort* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        GreaterOfWW(pOut, pA, pB, a.Size());
    }

    public static unsafe void GreaterOf(ref uint[,] outIm, uint[,] a, uint[,] b)
    {
      InteropUtils.ValidateNotNull(a, "a", "GreaterOf");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "GreaterOf");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (uint* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        GreaterOfUU(pOut, pA, pB, a.Size());
    }

    public static unsafe void GreaterOf(ref float[,] outIm, float[,] a, float[,] b)
    {
      InteropUtils.ValidateNotNull(a, "a", "GreaterOf");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "GreaterOf");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (float* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        GreaterOfFF(pOut, pA, pB, a.Size());
    }

    public static unsafe void LesserOf(ref byte[,] outIm, byte[,] a, byte[,] b)
    {
      InteropUtils.ValidateNotNull(a, "a", "LesserOf");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "LesserOf");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        LesserOfBB(pOut, pA, pB, a.Size());
    }

    public static unsafe void LesserOf(ref ushort[,] outIm, ushort[,] a, ushort[,] b)
    {
      InteropUtils.ValidateNotNull(a, "a", "LesserOf");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "LesserOf");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (ushort* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        LesserOfWW(pOut, pA, pB, a.Size());
    }

    public static unsafe void LesserOf(ref float[,] outIm, float[,] a, float[,] b)
    {
      InteropUtils.ValidateNotNull(a, "a", "LesserOf");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "LesserOf");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (float* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        LesserOfFF(pOut, pA, pB, a.Size());
    }

    /// <summary>
    /// Flat form over imSize pixels in row order.
    /// </summary>
    public static unsafe void GreaterOf(ref byte[] outIm, byte[] a, byte[] b, Size imSize)
    {
      int n = imSize.Width * imSize.Height;
      InteropUtils.ValidateVectorLength(a, n, "a", "GreaterOf");
      InteropUtils.ValidateVectorLength(b, n, "b", "GreaterOf");
      Util.ValidateOutArray(ref outIm, a);
      if (n == 0) return;
      fixed (byte* pOut = &outIm[0], pA = &a[0], pB = &b[0])
        GreaterOfBB(pOut, pA, pB, imSize.ToSizePI());
    }

    public static unsafe void AbsDifference(ref byte[,] outIm, byte[,] a, byte[,] b, byte llim, byte ulim)
    {
      InteropUtils.ValidateNotNull(a, "a", "AbsDifference");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "AbsDifference");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AbsDifferenceB(pOut, pA, pB, a.Size(), 1, llim, ulim);
    }

    public static unsafe void AbsDifference(ref byte[,,] outIm, byte[,,] a, byte[,,] b, byte llim, byte ulim)
    {
      InteropUtils.ValidateSizesMatch(a, b, "a", "b", "AbsDifference");
      InteropUtils.ValidateLayers(b, (int)a.Layers(), "b", "AbsDifference");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0, 0], pA = &a[0, 0, 0], pB = &b[0, 0, 0])
        AbsDifferenceB(pOut, pA, pB, a.Size(), a.Layers(), llim, ulim);
    }

    public static unsafe void AbsDifference(ref ushort[,] outIm, ushort[,] a, ushort[,] b, ushort llim, ushort ulim)
    {
      InteropUtils.ValidateNotNull(a, "a", "AbsDifference");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "AbsDifference");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (ushort* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AbsDifferenceW(pOut, pA, pB, a.Size(), 1, llim, ulim);
    }

    public static unsafe void AbsDifference(ref ushort[,,] outIm, ushort[,,] a, ushort[,,] b, ushort llim, ushort ulim)
    {
      InteropUtils.ValidateSizesMatch(a, b, "a", "b", "AbsDifference");
      InteropUtils.ValidateLayers(b, (int)a.Layers(), "b", "AbsDifference");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (ushort* pOut = &outIm[0, 0, 0], pA = &a[0, 0, 0], pB = &b[0, 0, 0])
        AbsDifferenceW(pOut, pA, pB, a.Size(), a.Layers(), llim, ulim);
    }

    public static unsafe void AbsDifference(ref uint[,] outIm, uint[,] a, uint[,] b, uint llim, uint ulim)
    {
      InteropUtils.ValidateNotNull(a, "a", "AbsDifference");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "AbsDifference");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (uint* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AbsDifferenceU(pOut, pA, pB, a.Size(), 1, llim, ulim);
    }

    public static unsafe void AbsDifference(ref uint[,,] outIm, uint[,,] a, uint[,,] b, uint llim, uint ulim)
    {
      InteropUtils.ValidateSizesMatch(a, b, "a", "b", "AbsDifference");
      InteropUtils.ValidateLayers(b, (int)a.Layers(), "b", "AbsDifference");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (uint* pOut = &outIm[0, 0, 0], pA = &a[0, 0, 0], pB = &b[0, 0, 0])
        AbsDifferenceU(pOut, pA, pB, a.Size(), a.Layers(), llim, ulim);
    }

    public static unsafe void AbsDifference(ref float[,] outIm, float[,] a, float[,] b, float llim, float ulim)
    {
      InteropUtils.ValidateNotNull(a, "a", "AbsDifference");
      InteropUtils.ValidateSizeMatches(a, b, "a", "b", "AbsDifference");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (float* pOut = &outIm[0, 0], pA = &a[0, 0], pB = &b[0, 0])
        AbsDifferenceF(pOut, pA, pB, a.Size(), 1, llim, ulim);
    }

    public static unsafe void AbsDifference(ref float[,,] outIm, float[,,] a, float[,,] b, float llim, float ulim)
    {
      InteropUtils.ValidateSizesMatch(a, b, "a", "b", "AbsDifference");
      InteropUtils.ValidateLayers(b, (int)a.Layers(), "b", "AbsDifference");
      Util.ValidateOutArray(ref outIm, a);
      if (a.Length == 0) return;
      fixed (float* pOut = &outIm[0, 0, 0], pA = &a[0, 0, 0], pB = &b[0, 0, 0])
        AbsDifferenceF(pOut, pA, pB, a.Size(), a.Layers(), llim, ulim);
    }

    /// <summary>
    /// Divides each column of strip by its weight (weights has one entry per column).
    /// </summary>
    public static unsafe void StripNormalizeByColumn(ref ushort[,] outStrip, ushort[,] strip, byte[] weights)
    {
      InteropUtils.ValidateNotNull(strip, "strip", "StripNormalizeByColumn");
      InteropUtils.ValidateVectorLength(weights, strip.GetLength(1), "weights", "StripNormalizeByColumn");
      Util.ValidateOutArray(ref outStrip, strip);
      if (strip.Length == 0) return;
      fixed (ushort* pOut = &outStrip[0, 0])
      fixed (ushort* pStrip = &strip[0, 0])
      fixed (byte* pWeights = &weights[0])
        StripNormalizeByColumnW(pOut, pStrip, pWeights, strip.Size());
    }

    /// <summary>
    /// Divides each column of strip by its weight (weights has one entry per column).
    /// </summary>
    public static unsafe void StripNormalizeByColumn(ref ushort[,] outStrip, uint[,] strip, byte[] weights)
    {
      InteropUtils.ValidateNotNull(strip, "strip", "StripNormalizeByColumn");
      InteropUtils.ValidateVectorLength(weights, strip.GetLength(1), "weights", "StripNormalizeByColumn");
      Util.ValidateOutArray(ref outStrip, strip);
      if (strip.Length == 0) return;
      fixed (ushort* pOut = &outStrip[0, 0])
      fixed (uint* pStrip = &strip[0, 0])
      fixed (byte* pWeights = &weights[0])
        StripNormalizeByColumnWU(pOut, pStrip, pWeights, strip.Size());
    }

    /// <summary>
    /// Divides each column of strip by its weight (weights has one entry per column).
    /// </summary>
    public static unsafe void StripNormalizeByColumn(ref float[,] outStrip, float[,] strip, float[] weights)
    {
      InteropUtils.ValidateNotNull(strip, "strip", "StripNormalizeByColumn");
      InteropUtils.ValidateVectorLength(weights, strip.GetLength(1), "weights", "StripNormalizeByColumn");
      Util.ValidateOutArray(ref outStrip, strip);
      if (strip.Length == 0) return;
      fixed (float* pOut = &outStrip[0, 0])
      fixed (float* pStrip = &strip[0, 0])
      fixed (float* pWeights = &weights[0])
        StripNormalizeByColumnF(pOut, pStrip, pWeights, strip.Size());
    }

    /// <summary>
    /// Divides each row of strip by its weight (weights has one entry per row).
    /// </summary>
    public static unsafe void StripNormalizeByRow(ref float[,] outStrip, float[,] strip, float[] weights)
    {
      InteropUtils.ValidateNotNull(strip, "strip", "StripNormalizeByRow");
      InteropUtils.ValidateVectorLength(weights, strip.GetLength(0), "weights", "StripNormalizeByRow");
      Util.ValidateOutArray(ref outStrip, strip);
      if (strip.Length == 0) return;
      fixed (float* pOut = &outStrip[0, 0])
      fixed (float* pStrip = &strip[0, 0])
      fixed (float* pWeights = &weights[0])
        StripNormalizeByRowF(pOut, pStrip, pWeights, strip.Size());
    }

    public static unsafe void NormalizeWithOffset(ref byte[,] outIm, byte[,] image, byte inImOffset, byte[,] normalizeBy, byte normScale)
    {
      InteropUtils.ValidateNotNull(image, "image", "NormalizeWithOffset");
      InteropUtils.ValidateSizeMatches(image, normalizeBy, "image", "normalizeBy", "NormalizeWithOffset");
      Util.ValidateOutArray(ref outIm, image);
      if (image.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0], pIn = &image[0, 0])
      fixed (byte* pNorm = &normalizeBy[0, 0])
        NormalizeWithOffsetBB(pOut, pIn, inImOffset, pNorm, image.Size(), 1, normScale);
    }

    public static unsafe void NormalizeWithOffset(ref ushort[,] outIm, ushort[,] image, ushort inImOffset, byte[,] normalizeBy, byte normScale)
    {
      InteropUtils.ValidateNotNull(image, "image", "NormalizeWithOffset");
      InteropUtils.ValidateSizeMatches(image, normalizeBy, "image", "normalizeBy", "NormalizeWithOffset");
      Util.ValidateOutArray(ref outIm, image);
      if (image.Length == 0) return;
      fixed (ushort* pOut = &outIm[0, 0], pIn = &image[0, 0])
      fixed (byte* pNorm = &normalizeBy[0, 0])
        NormalizeWithOffsetWB(pOut, pIn, inImOffset, pNorm, image.Size(), 1, normScale);
    }

    public static unsafe void NormalizeWithOffset(ref ushort[,] outIm, ushort[,] image, ushort inImOffset, ushort[,] normalizeBy, ushort normScale)
    {
      InteropUtils.ValidateNotNull(image, "image", "NormalizeWithOffset");
      InteropUtils.ValidateSizeMatches(image, normalizeBy, "image", "normalizeBy", "NormalizeWithOffset");
      Util.ValidateOutArray(ref outIm, image);
      if (image.Length == 0) return;
      fixed (ushort* pOut = &outIm[0, 0], pIn = &image[0, 0])
      fixed (ushort* pNorm = &normalizeBy[0, 0])
        NormalizeWithOffsetWW(pOut, pIn, inImOffset, pNorm, image.Size(), 1, normScale);
    }

    /// <summary>
    /// Every layer of image is normalized by the one plane normalizeBy.
    /// </summary>
    public static unsafe void NormalizeWithOffset(ref float[,,] outIm, float[,,] image, float inImOffset, float[,] normalizeBy, float normScale)
    {
      InteropUtils.ValidateNotNull(image, "image", "NormalizeWithOffset");
      InteropUtils.ValidateSizesMatch(image, normalizeBy, "image", "normalizeBy", "NormalizeWithOffset");
      Util.ValidateOutArray(ref outIm, image);
      if (image.Length == 0) return;
      fixed (float* pOut = &outIm[0, 0, 0], pIn = &image[0, 0, 0], pNorm = &normalizeBy[0, 0])
        NormalizeWithOffsetFF(pOut, pIn, inImOffset, pNorm, image.Size(), image.Layers(), normScale);
    }

    /// <summary>
    /// Each element of image is normalized by the same element of normalizeBy (same size and layers).
    /// </summary>
    public static unsafe void NormalizeWithOffset(ref byte[,,] outIm, byte[,,] image, byte inImOffset, byte[,,] normalizeBy, byte normScale)
    {
      InteropUtils.ValidateSizesMatch(image, normalizeBy, "image", "normalizeBy", "NormalizeWithOffset");
      InteropUtils.ValidateLayers(normalizeBy, (int)image.Layers(), "normalizeBy", "NormalizeWithOffset");
      Util.ValidateOutArray(ref outIm, image);
      if (image.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0, 0], pIn = &image[0, 0, 0], pNorm = &normalizeBy[0, 0, 0])
        NormalizeWithOffsetBB(pOut, pIn, inImOffset, pNorm, image.Size(), image.Layers(), normScale);
    }

    /// <summary>
    /// Layer l of image is normalized by layer l of normalizeBy with scale normScale[l].
    /// </summary>
    public static unsafe void NormalizeWithOffset(ref ushort[,,] outIm, ushort[,,] image, ushort inImOffset, ushort[,,] normalizeBy, ushort[] normScale)
    {
      InteropUtils.ValidateSizesMatch(image, normalizeBy, "image", "normalizeBy", "NormalizeWithOffset");
      InteropUtils.ValidateLayers(normalizeBy, (int)image.Layers(), "normalizeBy", "NormalizeWithOffset");
      InteropUtils.ValidateVectorLength(normScale, (int)image.Layers(), "normScale", "NormalizeWithOffset");
      Util.ValidateOutArray(ref outIm, image);
      if (image.Length == 0) return;
      fixed (ushort* pOut = &outIm[0, 0, 0], pIn = &image[0, 0, 0], pNorm = &normalizeBy[0, 0, 0], pScale = &normScale[0])
        NormalizeCubeWithOffsetWW(pOut, pIn, inImOffset, image.Size(), image.Layers(), pNorm, pScale);
    }

    /// <summary>
    /// Correlation of imA with imB shifted by (offX, offY); both images must be the same size.
    /// </summary>
    public static unsafe double Correlation(byte[,] imA, byte[,] imB, double offX, double offY, bool symmetric = false)
    {
      InteropUtils.ValidateNotNull(imA, "imA", "Correlation");
      InteropUtils.ValidateSizeMatches(imA, imB, "imA", "imB", "Correlation");
      if (imA.Length == 0) throw new ArgumentException("Correlation needs non-empty images.");
      fixed (byte* qA = &imA[0, 0], qB = &imB[0, 0])
        return CorrelationAtOffsetB(qA, qB, imA.Size(), offX, offY, symmetric.ToBoolPI());
    }

    /// <summary>
    /// Correlation of imA with imB shifted by (offX, offY); both images must be the same size.
    /// </summary>
    public static unsafe double Correlation(ushort[,] imA, ushort[,] imB, double offX, double offY, bool symmetric = false)
    {
      InteropUtils.ValidateNotNull(imA, "imA", "Correlation");
      InteropUtils.ValidateSizeMatches(imA, imB, "imA", "imB", "Correlation");
      if (imA.Length == 0) throw new ArgumentException("Correlation needs non-empty images.");
      fixed (ushort* qA = &imA[0, 0], qB = &imB[0, 0])
        return CorrelationAtOffsetW(qA, qB, imA.Size(), offX, offY, symmetric.ToBoolPI());
    }

    /// <summary>
    /// Correlation of imA with imB shifted by (offX, offY); both images must be the same size.
    /// </summary>
    public static unsafe double Correlation(float[,] imA, float[,] imB, double offX, double offY, bool symmetric = false)
    {
      InteropUtils.ValidateNotNull(imA, "imA", "Correlation");
      InteropUtils.ValidateSizeMatches(imA, imB, "imA", "imB", "Correlation");
      if (imA.Length == 0) throw new ArgumentException("Correlation needs non-empty images.");
      fixed (float* qA = &imA[0, 0], qB = &imB[0, 0])
        return CorrelationAtOffsetF(qA, qB, imA.Size(), offX, offY, symmetric.ToBoolPI());
    }
  }
}