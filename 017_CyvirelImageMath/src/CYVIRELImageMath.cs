/*
 * Declares the enumerations shared by the image math code and the private native entry points that
 * Select uses. Several enums come in pairs, such as BORDER and BorderType or RESAMPLETYPES and
 * ResampleTypes, whose shared members carry the same numbers. The upper-case enums add alias
 * members bound to existing values, so code written with other spellings compiles to the same
 * numbers. The imports in Select bind by name to functions in the ImageMathNative library with the
 * cdecl convention and take raw pointers, so each caller has to keep its buffers pinned and alive
 * for the length of the call.
 */
using System;
using System.Runtime.InteropServices;
using FenteRia;
using Cyvirel.ImageMath;

namespace Cyvirel.ImageMath
{
  #region Enum(s)
  /// <summary>
  /// Zero, Nearest, Mirror and MaskTrue are 0 to 3, and every alias after them is bound to one of
  /// these. An alias adds no new behaviour, and Enum.ToString on a shared value may print any of
  /// the names that share it.
  /// </summary>
  public enum BORDER : int { Zero, Nearest, Mirror, MaskTrue,
    // The spellings other parts use:
    ZERO = Zero, BORDER_ZERO = Zero, CONSTANT = Zero, FILLED = Zero, ZEROFILL = Zero, ZeroPad = Zero, RIGHT_OUTSIDE = Zero, bNONE = Zero, None = Zero,
    REPLICATE = Nearest, ReplicateBorder = Nearest, BORDER_COPY = Nearest, Copy = Nearest, BPIXELS = Nearest,
    REFLECT = Mirror }
  /// <summary>
  /// Has the same four values 0 to 3 as BORDER but no aliases, so a cast between the two keeps the
  /// meaning.
  /// </summary>
  public enum BorderType : int { Zero, Nearest, Mirror, MaskTrue }
  /// <summary>
  /// The values are explicit, so Left, Top, Right and Bottom stay 0, 1, 2 and 3 even if the members
  /// are reordered.
  /// </summary>
  public enum EDGES : int { Left = 0, Top = 1, Right = 2, Bottom = 3 }
  public enum FilterTypes : int { Canny, CannyWithThinning, Shen_Castan, Sobel }
  /// <summary>
  /// Warp passes this to the native functions as its int value, so reordering the members changes
  /// the numbers the native code receives: NearestPixel is 0, Bilinear 1 and Bicubic 2.
  /// </summary>
  public enum INTERPOLATIONTYPES : int { NearestPixel, Bilinear, Bicubic }
  public enum MORPHO_SE : int
  {
    /// <summary>
    /// Disc is 0 through VertLine at 7. BOX and CONNECTED_8 reuse Box (3), and OCTAGONAL reuses
    /// Disc (0).
    /// </summary>
    Disc, Hex, Hex0, Box, Box0, Cross, HorLine, VertLine,
    // The spellings other parts use:
    BOX = Box, CONNECTED_8 = Box, OCTAGONAL = Disc
  }
  /// <summary>
  /// Chessboard is 0, Manhattan 1 and Euclidean 2, the same as NormTypes. NORM_L1 and NORM_L2 map
  /// onto Manhattan and Euclidean.
  /// </summary>
  public enum NORMTYPES : int { Chessboard, Manhattan, Euclidean,
    // The spellings other parts use:
    MANHATTAN = Manhattan, NORM_L1 = Manhattan, NORM_L2 = Euclidean }
  public enum NormTypes : int { Chessboard, Manhattan, Euclidean }
  public enum PROJECTION : int { Row = 0, Column = 1 }
  public enum Projection : int { Row = 0, Column = 1 }

  public enum REORIENTATIONTYPES : int
  {
    /// <summary>
    /// None is -1, outside the range that starts with Rotate180 at 0. RotateCW90 is 1, RotateCCW90
    /// 2, MirrorLeftRight 3 and MirrorTopBottom 4, and ROTATE90CW equals 1.
    /// </summary>
    None = -1, Rotate180 = 0, RotateCW90, RotateCCW90, MirrorLeftRight, MirrorTopBottom,
    // The spelling another part uses:
    ROTATE90CW = RotateCW90
  }
  public enum ReorientationTypes : int
  {
    None = -1, Rotate180 = 0, RotateCW90, RotateCCW90, MirrorLeftRight, MirrorTopBottom
  }
  public enum RESAMPLETYPES : int
   {
   /// <summary>
   /// DownSample through UpPyramid are 0 to 4, and DownBin through DownBinUnnormalized are 5 to 8.
   /// The aliases fold many reduction names onto DownBin (5), so asking for Median or MAXIMUM gives
   /// the same value as MEAN. SUM maps to 8.
   /// </summary>
   DownSample, UpSample, UpSampleSparse, DownPyramid, UpPyramid,
   DownBin, DownBinVertical, DownBinHorizontal, DownBinUnnormalized,
   // The spellings other parts use (averaging, median, maximum and interpolating reductions all
   // bin to the block mean; the fluorescence reference's bilinear resample restores a binned size):
   RESAMPLE_SAMPLE = DownSample, rs_Sample = DownSample,
   RESAMPLE_EXPAND = UpSample, BicubicSharp = UpPyramid, BILINEAR_AVERAGE = UpPyramid,
   AVERAGING = DownBin, BOXAVG = DownBin, MEAN = DownBin, MEAN8 = DownBin,
   RESAMPLE_MEAN = DownBin, RES_BILINEAR = DownBin, RES_LAYER_LINEAR = DownBin, MEDIUM_LINEAR = DownBin,
   rs_Lowpass = DownBin, MEDGREY = DownBin, Median = DownBin, MAXIMUM = DownBin,
   SUM = DownBinUnnormalized
   }
  public enum ResampleTypes : int
   {
   /// <summary>
   /// Matches RESAMPLETYPES for 0 to 7 but has no member for 8, so casting DownBinUnnormalized into
   /// this type gives an unnamed value.
   /// </summary>
   DownSample, UpSample, UpSampleSparse, DownPyramid, UpPyramid, DownBin,
   DownBinVertical, DownBinHorizontal
   }
  public enum CHANNELSELECTIONTYPES : int { Brightest, Dimmest, Median }
  public enum SimplexTerminationReason : int { MaxFunctionEvaluations, Converged, Unspecified }
  /// <summary>
  /// Optimal is 0 and Otsu 1, as in Threshold; hiValues_objects is another name for Otsu.
  /// </summary>
  public enum THRESHOLDTYPE : int { Optimal, Otsu,
    // The spelling another part uses:
    hiValues_objects = Otsu }
  public enum Threshold : int { Optimal, Otsu }
  #endregion Enum(s)


  #region P/Invoking  functions
  public static partial class Select
  {
    /// <summary>
    /// Each import is resolved by name in ImageMathNative when it is first called. Each takes an
    /// output pointer, a typed first input, a byte-typed second input and the size by value, then a
    /// keepTrue flag and a background value. They are private, so only members of the partial
    /// Select class can reach them. DllImport marshals bool as a 4-byte BOOL by default.
    /// </summary>
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueBB(   byte* outIm, byte* inIm1, byte* inIm2,
      SizePI imSize, byte val, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueUU(  uint* outIm, uint* inIm1, byte* inIm2,
      SizePI imSize, uint val, bool keepTrue, uint backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueBW(   byte* outIm, ushort* inIm1, byte* inIm2,
      SizePI imSize, ushort val, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueBI(   byte* outIm, int* inIm1, byte* inIm2,
      SizePI imSize, int val, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueBU(   byte* outIm, uint* inIm1, byte* inIm2,
      SizePI imSize, uint val, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueBF(   byte* outIm, float* inIm1, byte* inIm2,
      SizePI imSize, float val, bool keepTrue, byte backGround);
    /// <summary>
    /// Take the pointer types from the signature, not the suffix: PixelValueExceptUB takes byte*
    /// output with uint* input, the same types as PixelValueBU.
    /// </summary>
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptBB(   byte* outIm, byte* inIm1, byte* inIm2,
      SizePI imSize, byte val, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptWW(   ushort* outIm, ushort* inIm1, byte* inIm2,
      SizePI imSize, ushort val, bool keepTrue, ushort backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptII(  int* outIm, int* inIm1, byte* inIm2,
      SizePI imSize, int val, bool keepTrue, int backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptUU(   uint* outIm, uint* inIm1, byte* inIm2,
      SizePI imSize, uint val, bool keepTrue, uint backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptFF(   float* outIm, float* inIm1, byte* inIm2,
      SizePI imSize, float val, bool keepTrue, float backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptUB(   byte* outIm, uint* inIm1, byte* inIm2,
      SizePI imSize, uint val, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptIB(   byte* outIm, int* inIm1, byte* inIm2,
      SizePI imSize, int val, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptWB(   byte* outIm, ushort* inIm1, byte* inIm2,
      SizePI imSize, ushort val, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelValueExceptFB(   byte* outIm, float* inIm1, byte* inIm2,
      SizePI imSize, float val, bool keepTrue, byte backGround);
    /// <summary>
    /// The range variants add a ranges pointer, a per-range index pointer and numRanges. numRanges
    /// is a uint, so it cannot carry a negative count.
    /// </summary>
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelIndexRangeWB(   byte* outIm, ushort* inIm1,
      byte* inIm2, SizePI imSize, ushort* ranges, int* rangeIndexInArray, uint numRanges,
      int pixelIndexToSet, int backgroundLutIndex, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelIndexRangeIB(   byte* outIm, int* inIm1,
      byte* inIm2, SizePI imSize, int* ranges, int* rangeIndexInArray, uint numRanges,
      int pixelIndexToSet, int backgroundLutIndex, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelIndexRangeUB(   byte* outIm, uint* inIm1,
      byte* inIm2, SizePI imSize, uint* ranges, int* rangeIndexInArray, uint numRanges,
      int pixelIndexToSet, int backgroundLutIndex, bool keepTrue, byte backGround);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelIndexRangeUU(  uint* outIm, uint* inIm1,
      byte* inIm2, SizePI imSize, uint* ranges, uint* rangeIndexInArray, uint numRanges,
      int pixelIndexToSet, int backgroundLutIndex, bool keepTrue, byte backGround);
    /// <summary>
    /// Takes a floorVal and a ceilVal instead of a single value or a range table.
    /// </summary>
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void PixelRangeFB(   byte* outIm, float* inIm1, byte* inIm2,
      SizePI imSize, float floorVal, float ceilVal, bool keepTrue, byte backGround);
  }
  #endregion P/Invoking functions
}
