/*
 * Passes 8-bit or 16-bit images, together with k1Scaled, stretch and theta, to native distortion
 * routines, and computes the output extent for the same parameters. Each QuadraticDistortion
 * overload runs ValidateOddSize on both sizes and checks the input for null. It then rejects any
 * interpolation style other than Bilinear, prepares the output array, pins it and calls the native
 * function for its pixel type. The IntPtr overloads take the input size from the caller, while the
 * array overloads read it from the array.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using FenteRia;
using Cyvirel.ImageMath;


namespace Cyvirel.ImageMath
{
  public static class Warp
  {
    /// <summary>
    /// The input pointer is cast to UInt16* and sent as it is. The caller must keep that memory
    /// alive and at least inImSize pixels long for the whole call, because nothing here checks it.
    /// </summary>
    public static void QuadraticDistortion(ref UInt16[,] outIm,
      Size outImSize, IntPtr inIm, Size inImSize, double k1Scaled,
      double stretch, double theta, INTERPOLATIONTYPES interpStyle)
    {
      ValidateOddSize(inImSize);
      ValidateOddSize(outImSize);
      InteropUtils.ValidateNotNull(inIm, "inIm", "QuadraticDistortion");
      if (interpStyle != INTERPOLATIONTYPES.Bilinear)
      {
        throw new NotImplementedException(
          "Only interpolation type of Bilinear is currently supported");
      }
      // This runs after every check, so a rejected call leaves outIm untouched. The fixed
      // statement then pins whatever array outIm refers to after this call.
      Impl.Util.ValidateOutArray(ref outIm, outImSize);
      unsafe
      {
        // Pinning keeps the garbage collector from moving the array while native code writes into
        // it. Taking &outIm[0, 0] throws IndexOutOfRangeException for an array with no elements.
        fixed (UInt16* outImPtr = &outIm[0, 0])
        {
          WarpQuadraticDistortionW(outImPtr, outImSize.ToSizePI(), (UInt16*)inIm,
            inImSize.ToSizePI(), k1Scaled, stretch, theta, interpStyle);
        }
      }
    }


    /// <summary>
    /// This is the only overload that defaults interpStyle, and its default is Bilinear, the one
    /// style accepted.
    /// </summary>
    public static void QuadraticDistortion(ref UInt16[,] outIm,
      Size outImSize, UInt16[,] inIm, double k1Scaled,
      double stretch, double theta, INTERPOLATIONTYPES interpStyle = INTERPOLATIONTYPES.Bilinear)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "QuadraticDistortion");
      // The size is read from the input array itself, not supplied by the caller.
      Size inImSize = ArrayUtil.Size(inIm);
      ValidateOddSize(inImSize);
      ValidateOddSize(outImSize);
      if (interpStyle != INTERPOLATIONTYPES.Bilinear)
      {
        throw new NotImplementedException(
          "Only interpolation type of Bilinear is currently supported");
      }
      Impl.Util.ValidateOutArray(ref outIm, outImSize);
      unsafe
      {
        // Both arrays are pinned in one fixed statement, so neither can move during the native
        // call.
        fixed (UInt16* inImPtr = &inIm[0, 0], outImPtr = &outIm[0, 0])
        {
          WarpQuadraticDistortionW(outImPtr, outImSize.ToSizePI(), inImPtr,
            inImSize.ToSizePI(), k1Scaled, stretch, theta, interpStyle);
        }
      }
    }


    /// <summary>
    /// The byte version of the pointer overload. Here the null check runs before the size checks.
    /// </summary>
    public static void QuadraticDistortion(ref byte[,] outIm,
      Size outImSize, IntPtr inIm, Size inImSize, double k1Scaled,
      double stretch, double theta, INTERPOLATIONTYPES interpStyle)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "QuadraticDistortion");
      ValidateOddSize(outImSize);
      ValidateOddSize(inImSize);
      if (interpStyle != INTERPOLATIONTYPES.Bilinear)
      {
        throw new NotImplementedException(
          "Only interpolation type of Bilinear is currently supported");
      }
      Impl.Util.ValidateOutArray(ref outIm, outImSize);
      unsafe
      {
        fixed (byte* outImPtr = &outIm[0, 0])
        {
          WarpQuadraticDistortionB(outImPtr, outImSize.ToSizePI(), (byte*)inIm,
            inImSize.ToSizePI(), k1Scaled, stretch, theta, interpStyle);
        }
      }
    }


    /// <summary>
    /// The byte array version; unlike the UInt16 array overload, interpStyle has no default here.
    /// </summary>
    public static void QuadraticDistortion(ref byte[,] outIm,
      Size outImSize, byte[,] inIm, double k1Scaled,
      double stretch, double theta, INTERPOLATIONTYPES interpStyle)
    {
      InteropUtils.ValidateNotNull(inIm, "inIm", "QuadraticDistortion");
      Size inImSize = ArrayUtil.Size(inIm);
      ValidateOddSize(inImSize);
      ValidateOddSize(outImSize);
      if (interpStyle != INTERPOLATIONTYPES.Bilinear)
      {
        throw new NotImplementedException(
          "Only interpolation type of Bilinear is currently supported");
      }
      Impl.Util.ValidateOutArray(ref outIm, outImSize);
      unsafe
      {
        fixed (byte* outImPtr = &outIm[0, 0],inImPtr = &inIm[0, 0])
        {
          WarpQuadraticDistortionB(outImPtr, outImSize.ToSizePI(), inImPtr,
            inImSize.ToSizePI(), k1Scaled, stretch, theta, interpStyle);
        }
      }
    }


    /// <summary>
    /// Shrinks each dimension by twice a margin derived from the parameters. Half sizes use integer
    /// division, so a width of 101 counts as 50. Example: for 100x80 with k1Scaled 0, stretch 1 and
    /// theta 0.1, a is 1. The width rho is 50+40*0.1=54, giving xFactor 4 and width 92; the height
    /// rho is 40+50*0.1=45, giving yFactor 5 and height 70.
    /// </summary>
    public static Size CorrectableExtent(Size imSize, double k1Scaled,
                                              double stretch, double theta)
    {
      double a = 1.0 / ((1.0 + k1Scaled) * stretch);   // Convenience factor

      double rho = (imSize.Width / 2) * a + imSize.Height / 2 * Math.Abs(theta);
      // Ceiling rounds the margin up. When a is below 1 the margin turns negative: with k1Scaled
      // 1, stretch 1 and theta 0, a is 0.5 and xFactor is -25, so a width of 100 becomes 150.
      int xFactor = (int)Math.Ceiling(rho - imSize.Width / 2);
      // The same formula with the axes swapped: half the height scaled by a, plus half the width
      // times |theta|.
      rho = (imSize.Height / 2) * a + imSize.Width / 2 * Math.Abs(theta);
      int yFactor = (int)Math.Ceiling(rho - imSize.Height / 2);

      int outWidth = imSize.Width - 2 * xFactor;
      int outHeight = imSize.Height - 2 * yFactor;
      return new Size(outWidth, outHeight);
    }


    #region P/Invoking  functions
    /// <summary>
    /// Cdecl imports from ImageMathNative; the SizePI arguments go by value, and interpStyle
    /// crosses as its int value.
    /// </summary>
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void WarpQuadraticDistortionB(byte* outIm, SizePI outImSize,
                                                               byte* inIm, SizePI inImSize, 
                                                               double k1Scaled, double stretch,
                                                               double theta, INTERPOLATIONTYPES interpStyle);
    [DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe void WarpQuadraticDistortionW(UInt16* outIm, SizePI outImSize,
                                                               UInt16* inIm, SizePI inImSize,
                                                               double k1Scaled, double stretch,
                                                               double theta, INTERPOLATIONTYPES interpStyle);
    #endregion P/Invoking functions
    /// <summary>
    /// Width is checked before height, so when both fail only the width is reported.
    /// </summary>
    private static void ValidateOddSize(Size imSize)
    {
      if (imSize.Width % 2 != 0)
        throw new ArgumentException(String.Format(
          "Provided width is not an odd number ({0})", imSize.Width));
      if (imSize.Height % 2 != 0)
        throw new ArgumentException(String.Format(
          "Provided height is not an odd number ({0})", imSize.Height));
    }

  }
}
