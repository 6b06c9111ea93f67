using System;
using System.Collections.Generic;
using System.Linq;
using Cyvirel.ImageMath.Impl;
using Cyvirel.ImageMath.Interop;

namespace Cyvirel.ImageMath
{
  // Public wrappers over Select's native routines; each validates, pins and calls its native routine
  // like the wrappers beside the other classes. Selected pixels are written as "true" (255 in a byte
  // output, the input value in a same-type output) when replaceIf is true; the others get
  // replaceWith.
  public static partial class Select
  {
    /// <summary>
    /// Selects the pixels of inIm equal to val.
    /// </summary>
    public static unsafe void PixelValue(ref byte[,] outIm, byte[,] inIm, byte val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "PixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (byte* pIn = &inIm[0, 0])
        PixelValueBB(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm equal to val.
    /// </summary>
    public static unsafe void PixelValue(ref byte[,] outIm, ushort[,] inIm, ushort val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "PixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (ushort* pIn = &inIm[0, 0])
        PixelValueBW(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm equal to val.
    /// </summary>
    public static unsafe void PixelValue(ref byte[,] outIm, int[,] inIm, int val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "PixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (int* pIn = &inIm[0, 0])
        PixelValueBI(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm equal to val.
    /// </summary>
    public static unsafe void PixelValue(ref byte[,] outIm, uint[,] inIm, uint val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "PixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (uint* pIn = &inIm[0, 0])
        PixelValueBU(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm equal to val.
    /// </summary>
    public static unsafe void PixelValue(ref byte[,] outIm, float[,] inIm, float val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "PixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (float* pIn = &inIm[0, 0])
        PixelValueBF(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm equal to val.
    /// </summary>
    public static unsafe void PixelValue(ref uint[,] outIm, uint[,] inIm, uint val, bool replaceIf = true, uint replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "PixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (uint* pOut = &outIm[0, 0])
      fixed (uint* pIn = &inIm[0, 0])
        PixelValueUU(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref byte[,] outIm, byte[,] inIm, byte val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (byte* pIn = &inIm[0, 0])
        PixelValueExceptBB(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref ushort[,] outIm, ushort[,] inIm, ushort val, bool replaceIf = true, ushort replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (ushort* pOut = &outIm[0, 0])
      fixed (ushort* pIn = &inIm[0, 0])
        PixelValueExceptWW(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref int[,] outIm, int[,] inIm, int val, bool replaceIf = true, int replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (int* pOut = &outIm[0, 0])
      fixed (int* pIn = &inIm[0, 0])
        PixelValueExceptII(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref uint[,] outIm, uint[,] inIm, uint val, bool replaceIf = true, uint replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (uint* pOut = &outIm[0, 0])
      fixed (uint* pIn = &inIm[0, 0])
        PixelValueExceptUU(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref float[,] outIm, float[,] inIm, float val, bool replaceIf = true, float replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (float* pOut = &outIm[0, 0])
      fixed (float* pIn = &inIm[0, 0])
        PixelValueExceptFF(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref byte[,] outIm, uint[,] inIm, uint val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (uint* pIn = &inIm[0, 0])
        PixelValueExceptUB(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref byte[,] outIm, int[,] inIm, int val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (int* pIn = &inIm[0, 0])
        PixelValueExceptIB(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref byte[,] outIm, ushort[,] inIm, ushort val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (ushort* pIn = &inIm[0, 0])
        PixelValueExceptWB(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels of inIm not equal to val.
    /// </summary>
    public static unsafe void ExceptPixelValue(ref byte[,] outIm, float[,] inIm, float val, bool replaceIf = true, byte replaceWith = 0)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "ExceptPixelValue");
      Util.ValidateOutArray(ref outIm, inIm);
      if (inIm.Length == 0) return;
      fixed (byte* pOut = &outIm[0, 0])
      fixed (float* pIn = &inIm[0, 0])
        PixelValueExceptFB(pOut, pIn, null, inIm.Size(), val, replaceIf, replaceWith);
    }

    /// <summary>
    /// Selects the pixels whose label's entry in values lies in [minValue, maxValue] (e.g. labels by
    /// region size); labels missing from values are not selected. The native call gets the labels
    /// (ascending) as ranges, 1 (selected) or 0 per label as rangeIndexInArray, pixelIndexToSet 1 and
    /// backgroundLutIndex 0.
    /// </summary>
    public static unsafe void PixelIndexRange(ref byte[,] outIm, ushort[,] labelIm, IDictionary<ushort, int> values, int minValue, int maxValue)
    {
      InteropUtils.ValidateNotNull(labelIm, "labelIm", "PixelIndexRange");
      InteropUtils.ValidateNotNull(values, "values", "PixelIndexRange");
      Util.ValidateOutArray(ref outIm, labelIm);
      if (labelIm.Length == 0) return;
      var labels = values.Keys.OrderBy(k => k).ToArray();
      var lut = labels.Select(k => values[k] >= minValue && values[k] <= maxValue ? 1 : 0).ToArray();
      if (labels.Length == 0) { Array.Clear(outIm, 0, outIm.Length); return; }
      fixed (byte* pOut = &outIm[0, 0])
      fixed (ushort* pIn = &labelIm[0, 0], pRanges = &labels[0])
      fixed (int* pLut = &lut[0])
        PixelIndexRangeWB(pOut, pIn, null, labelIm.Size(), pRanges, pLut, (uint)labels.Length, 1, 0, true, 0);
    }

    /// <summary>
    /// Selects the pixels whose label's entry in values lies in [minValue, maxValue] (e.g. labels by
    /// region size); labels missing from values are not selected. The native call gets the labels
    /// (ascending) as ranges, 1 (selected) or 0 per label as rangeIndexInArray, pixelIndexToSet 1 and
    /// backgroundLutIndex 0.
    /// </summary>
    public static unsafe void PixelIndexRange(ref byte[,] outIm, int[,] labelIm, IDictionary<int, int> values, int minValue, int maxValue)
    {
      InteropUtils.ValidateNotNull(labelIm, "labelIm", "PixelIndexRange");
      InteropUtils.ValidateNotNull(values, "values", "PixelIndexRange");
      Util.ValidateOutArray(ref outIm, labelIm);
      if (labelIm.Length == 0) return;
      var labels = values.Keys.OrderBy(k => k).ToArray();
      var lut = labels.Select(k => values[k] >= minValue && values[k] <= maxValue ? 1 : 0).ToArray();
      if (labels.Length == 0) { Array.Clear(outIm, 0, outIm.Length); return; }
      fixed (byte* pOut = &outIm[0, 0])
      fixed (int* pIn = &labelIm[0, 0], pRanges = &labels[0])
      fixed (int* pLut = &lut[0])
        PixelIndexRangeIB(pOut, pIn, null, labelIm.Size(), pRanges, pLut, (uint)labels.Length, 1, 0, true, 0);
    }

    /// <summary>
    /// Selects the pixels whose label's entry in values lies in [minValue, maxValue] (e.g. labels by
    /// region size); labels missing from values are not selected. The native call gets the labels
    /// (ascending) as ranges, 1 (selected) or 0 per label as rangeIndexInArray, pixelIndexToSet 1 and
    /// backgroundLutIndex 0.
    /// </summary>
    public static unsafe void PixelIndexRange(ref byte[,] outIm, uint[,] labelIm, IDictionary<uint, int> values, int minValue, int maxValue)
    {
      InteropUtils.ValidateNotNull(labelIm, "labelIm", "PixelIndexRange");
      InteropUtils.ValidateNotNull(values, "values", "PixelIndexRange");
      Util.ValidateOutArray(ref outIm, labelIm);
      if (labelIm.Length == 0) return;
      var labels = values.Keys.OrderBy(k => k).ToArray();
      var lut = labels.Select(k => values[k] >= minValue && values[k] <= maxValue ? 1 : 0).ToArray();
      if (labels.Length == 0) { Array.Clear(outIm, 0, outIm.Length); return; }
      fixed (byte* pOut = &outIm[0, 0])
      fixed (uint* pIn = &labelIm[0, 0], pRanges = &labels[0])
      fixed (int* pLut = &lut[0])
        PixelIndexRangeUB(pOut, pIn, null, labelIm.Size(), pRanges, pLut, (uint)labels.Length, 1, 0, true, 0);
    }

  }
}