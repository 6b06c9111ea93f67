/*
 * Provides connected-component nearest-neighbour fill for byte, ushort and uint images, and
 * declares the native entry points that do such fills. Each WithinCC overload passes its arguments
 * unchanged to the matching WithinRadiusCC overload and adds only the class-wide radiusThreshold.
 * The extern declarations come in three families. Each family has B, W and U variants whose
 * pointer types match byte, ushort and uint elements. The mask or radius buffer is byte in every
 * variant, whatever the image type.
 */
using System;

namespace Cyvirel.ImageMath {
  public static partial class NearestNeighbor {
    /// <summary>
    /// Static and mutable, so any assignment changes it for every later use in the process; it
    /// starts at 0.
    /// </summary>
    static int changeThreshold = 0;
    /// <summary>
    /// UInt16.MaxValue, which is 65535, is the radius limit that every WithinCC overload passes on.
    /// It is static and not readonly, so changing it here changes all three overloads at once.
    /// </summary>
    static int radiusThreshold = UInt16.MaxValue;

    /// <summary>
    /// The mask is byte for every image element type. outIm is passed on by ref, so whatever array
    /// WithinRadiusCC leaves there reaches the caller.
    /// </summary>
    public static void WithinCC(ref byte[,] outIm, byte[,] neighbors, byte[,] maskIm, byte background, bool copyUnmasked) {
      NearestNeighbor.WithinRadiusCC(ref outIm, neighbors, maskIm, radiusThreshold, background, copyUnmasked);
    }
    /// <summary>
    /// Same forwarding as the byte overload, with ushort image and background values.
    /// </summary>
    public static void WithinCC(ref ushort[,] outIm, ushort[,] neighbors, byte[,] maskIm, ushort background, bool copyUnmasked) {
      NearestNeighbor.WithinRadiusCC(ref outIm, neighbors, maskIm, radiusThreshold, background, copyUnmasked);
    }
    /// <summary>
    /// Same forwarding as the byte overload, with uint image and background values.
    /// </summary>
    public static void WithinCC(ref uint[,] outIm, uint[,] neighbors, byte[,] maskIm, uint background, bool copyUnmasked) {
      NearestNeighbor.WithinRadiusCC(ref outIm, neighbors, maskIm, radiusThreshold, background, copyUnmasked);
    }

    /// <summary>
    /// Loaded from ImageMathNative on first call with the Cdecl convention. The native side gets
    /// raw pointers plus a SizePI, so callers must pin the arrays, for example with fixed, for the
    /// whole call.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborWithinRadiusChooseBackgroundB(
      byte* outIm, byte* neighborIm, byte* radiusSq, SizePI sz,
      int changeThreshold, byte backgroundValue, int radiusThreshold);
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborWithinRadiusChooseBackgroundW(
      ushort* outIm, ushort* neighborIm, byte* radiusSq, SizePI sz,
      int changeThreshold, ushort backgroundValue, int radiusThreshold);
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborWithinRadiusChooseBackgroundU(
      uint* outIm, uint* neighborIm, byte* radiusSq, SizePI sz,
      int changeThreshold, uint backgroundValue, int radiusThreshold);
    /// <summary>
    /// The CC family has the same parameter order and types as the ChooseBackground family, so a
    /// wrapper can switch between them by entry-point name alone.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborhoodWithinRadiusCCB(
      byte* outIm, byte* neighborIm, byte* radiusSq, SizePI sz,
      int changeThreshold, byte backgroundValue, int radiusThreshold);
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborhoodWithinRadiusCCW(
      ushort* outIm, ushort* neighborIm, byte* radiusSq, SizePI sz,
      int changeThreshold, ushort backgroundValue, int radiusThreshold);
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborhoodWithinRadiusCCU(
      uint* outIm, uint* neighborIm, byte* radiusSq, SizePI sz,
      int changeThreshold, uint backgroundValue, int radiusThreshold);
    /// <summary>
    /// The barrier family adds a byte barrier image. It takes backgroundValue as int, adds an outer
    /// background typed like the image, and takes inner and outer squared radii in place of a
    /// single radius threshold.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborWithinBarrierB(
      byte* outIm, byte* neighborIm, byte* barrierIm, byte* radiusSq, SizePI sz,
      int changeThreshold, int backgroundValue,
      byte outerBackgroundValue, int innerRadiusSq, int outerRadiusSq);
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborWithinBarrierW(
      ushort* outIm, ushort* neighborIm, byte* barrierIm, byte* radiusSq, SizePI sz,
      int changeThreshold, int backgroundValue,
      ushort outerBackgroundValue, int innerRadiusSq, int outerRadiusSq);
    [System.Runtime.InteropServices.DllImport("ImageMathNative",
      CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    unsafe static extern void NearestNeighborWithinBarrierU(
      uint* outIm, uint* neighborIm, byte* barrierIm, byte* radiusSq, SizePI sz,
      int changeThreshold, int backgroundValue,
      uint outerBackgroundValue, int innerRadiusSq, int outerRadiusSq);
  }
}
