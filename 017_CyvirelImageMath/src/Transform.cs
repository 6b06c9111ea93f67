/*
 * Wraps the native ImageMathNative routines so they can run on managed image arrays. The routines
 * cover arithmetic against a constant with limits, ratio scaling, clipping, range stretching,
 * complements, distance transforms, label relabeling and attribute lookup, in-place shifts and
 * reorientation. Most public methods first reject a null input and let Util.ValidateOutArray
 * prepare the by-ref result. They then pin result and input with fixed and pass raw pointers, a
 * SizePI size and often a layer count to the matching extern. The methods share no state. Within
 * each call the order is fixed: validate and size the output first, then pin and call native code.
 * Gaussian1DKernel and ReorientSizeResultArray are plain managed code.
 */
using System;
using Cyvirel.ImageMath.Interop;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using FenteRia;
namespace Cyvirel.ImageMath;

public static partial class Transform
{
	/// <summary>
	/// Each Add entry point takes the result pointer first, then the input pointer, the image size
	/// by value, the constant and two limits. The wrappers below check only that ulim is not below
	/// llim and leave all per-pixel work to the native side.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AddB(byte* res, byte* im, SizePI imSize, byte adder, byte llim, byte ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AddW(ushort* res, ushort* im, SizePI imSize, ushort adder, ushort llim, ushort ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AddS(short* res, short* im, SizePI imSize, short adder, short llim, short ulim);

	/// <summary>
	/// These two Add entry points mix signed and unsigned data. The constant has the input's
	/// element type and the limits have the result's element type, as the parameter lists show.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AddWS(ushort* res, short* im, SizePI imSize, short adder, ushort llim, ushort ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AddSW(short* res, ushort* im, SizePI imSize, ushort adder, short llim, short ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AddF(float* res, float* im, SizePI imSize, float adder, float llim, float ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AddU(uint* res, uint* im, SizePI imSize, uint adder, uint llim, uint ulim);

	/// <summary>
	/// The Subtract declarations mirror Add parameter for parameter, with minus taking the place of
	/// adder. That includes the two mixed signed/unsigned forms.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void SubtractB(byte* res, byte* im, SizePI imSize, byte minus, byte llim, byte ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void SubtractW(ushort* res, ushort* im, SizePI imSize, ushort minus, ushort llim, ushort ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void SubtractS(short* res, short* im, SizePI imSize, short minus, short llim, short ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void SubtractWS(ushort* res, short* im, SizePI imSize, short minus, ushort llim, ushort ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void SubtractSW(short* res, ushort* im, SizePI imSize, ushort minus, short llim, short ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void SubtractF(float* res, float* im, SizePI imSize, float minus, float llim, float ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void SubtractU(uint* res, uint* im, SizePI imSize, uint minus, uint llim, uint ulim);

	/// <summary>
	/// The full 2-D convolution entry points take the kernel as a separate int or float array with
	/// its own SizePI, next to the image's SizePI.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveImageBI(byte* res, byte* im, SizePI imSize, int* kernel, SizePI kerSize);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveImageWI(ushort* res, ushort* im, SizePI imSize, int* kernel, SizePI kerSize);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveImageBF(byte* res, byte* im, SizePI imSize, float* kernel, SizePI kerSize);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveImageWF(ushort* res, ushort* im, SizePI imSize, float* kernel, SizePI kerSize);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveImageFF(float* res, float* im, SizePI imSize, float* kernel, SizePI kerSize);

	/// <summary>
	/// The separable forms take an extra buffer pointer, a layer count and two 1-D kernels. Each
	/// kernel length is a byte, so no kernel passed this way can be longer than 255 taps.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveSeparableBI(byte* res, byte* buffer, byte* im, SizePI imSize, uint nLayers, int* kernel, byte kerSize, int* kernelYZ, byte kerNyZ);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveSeparableWI(ushort* res, ushort* buffer, ushort* im, SizePI imSize, uint nLayers, int* kernel, byte kerSize, int* kernelYZ, byte kerNyZ);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveSeparableBF(byte* res, byte* buffer, byte* im, SizePI imSize, uint nLayers, float* kernel, byte kerSize, float* kernelYZ, byte kerNyZ);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveSeparableWF(ushort* res, ushort* buffer, ushort* im, SizePI imSize, uint nLayers, float* kernel, byte kerSize, float* kernelYZ, byte kerNyZ);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ConvolveSeparableFF(float* res, float* buffer, float* im, SizePI imSize, uint nLayers, float* kernel, byte kerSize, float* kernelYZ, byte kerNyZ);

	/// <summary>
	/// The Scale entry points take a numerator and denominator instead of a single factor. Integer
	/// variants use integer ratios, while the float variants take double num and den. roundOutput
	/// is an int because the call passes C-style values, and the wrappers fill it from ToBoolPI.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleB(byte* res, byte* im, SizePI imSize, uint nLayers, byte num, byte den, byte llim, byte ulim, int roundOutput);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleW(ushort* res, ushort* im, SizePI imSize, uint nLayers, ushort num, ushort den, ushort llim, ushort ulim, int roundOutput);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleF(float* res, float* im, SizePI imSize, uint nLayers, double num, double den, float llim, float ulim, int roundOutput);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleU(uint* res, uint* im, SizePI imSize, uint nLayers, uint num, uint den, uint llim, uint ulim, int roundOutput);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleWB(byte* res, ushort* im, SizePI imSize, uint nLayers, ushort num, ushort den, byte llim, byte ulim, int roundOutput);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleWF(float* res, ushort* im, SizePI imSize, uint nLayers, double num, double den, float llim, float ulim, int roundOutput);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleBW(ushort* res, byte* im, SizePI imSize, uint nLayers, ushort num, ushort den, ushort llim, ushort ulim, int roundOutput);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleFS(short* res, float* im, SizePI imSize, uint nLayers, double num, double den, short llim, short ulim, int roundOutput);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleSF(float* res, short* im, SizePI imSize, uint nLayers, double num, double den, float llim, float ulim, int roundOutput);

	/// <summary>
	/// ScaleII works on int pixels but takes a double ratio and float limits. The managed overload
	/// therefore widens its int and uint arguments implicitly at the call.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ScaleII(int* res, int* im, SizePI imSize, uint nLayers, double num, double den, float llim, float ulim, int roundOutput);

	/// <summary>
	/// Clip takes the layer count plus lower and upper limits of the element type. No ratio or
	/// constant is involved.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ClipB(byte* res, byte* im, SizePI imSize, uint nLayers, byte llim, byte ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ClipW(ushort* res, ushort* im, SizePI imSize, uint nLayers, ushort llim, ushort ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ClipI(int* res, int* im, SizePI imSize, uint nLayers, int llim, int ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ClipU(uint* res, uint* im, SizePI imSize, uint nLayers, uint llim, uint ulim);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ClipF(float* res, float* im, SizePI imSize, uint nLayers, float llim, float ulim);

	/// <summary>
	/// Stretch maps an input range [inMin, inMax] onto an output range [outMin, outMax]. subRow,
	/// clip and double8 all travel as ints. The wrappers pass 0 for subRow, except StretchLayer,
	/// which puts its layer index there.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchBB(byte* res, byte* im, SizePI imSize, uint nLayers, int subRow, byte outMin, byte outMax, byte inMin, byte inMax, int clip, int double8);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchWB(byte* res, ushort* im, SizePI imSize, uint nLayers, int subRow, byte outMin, byte outMax, ushort inMin, ushort inMax, int clip, int double8);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchSB(byte* res, short* im, SizePI imSize, uint nLayers, int subRow, byte outMin, byte outMax, short inMin, short inMax, int clip, int double8);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchFB(byte* res, float* im, SizePI imSize, uint nLayers, int subRow, byte outMin, byte outMax, float inMin, float inMax, int clip, int double8);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchFW(ushort* res, float* im, SizePI imSize, uint nLayers, int subRow, ushort outMin, ushort outMax, float inMin, float inMax, int clip, int double8);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchFF(float* res, float* im, SizePI imSize, uint nLayers, int subRow, float outMin, float outMax, float inMin, float inMax, int clip, int double8);

	/// <summary>
	/// These variants write double results from byte, ushort, float or double input. The managed
	/// callers always set double8 for them.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchBD(double* res, byte* im, SizePI imSize, uint nLayers, int subRow, double outMin, double outMax, byte inMin, byte inMax, int clip, int double8);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchWD(double* res, ushort* im, SizePI imSize, uint nLayers, int subRow, double outMin, double outMax, ushort inMin, ushort inMax, int clip, int double8);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchFD(double* res, float* im, SizePI imSize, uint nLayers, int subRow, double outMin, double outMax, float inMin, float inMax, int clip, int double8);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void StretchDD(double* res, double* im, SizePI imSize, uint nLayers, int subRow, double outMin, double outMax, double inMin, double inMax, int clip, int double8);

	/// <summary>
	/// The ComplementOf declarations take no layer count, only the size and the value to complement
	/// against.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ComplementOfB(byte* res, byte* im, SizePI imSize, byte complementVal);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ComplementOfW(ushort* res, ushort* im, SizePI imSize, ushort complementVal);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ComplementOfF(float* res, float* im, SizePI imSize, float complementVal);

	/// <summary>
	/// Invert255 receives a plain int in constant255. The flat-vector Invert fills it from its
	/// comp255 flag through ToBoolPI.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void Invert255(byte* res, byte* im, SizePI imSize, int constant255);

	/// <summary>
	/// The output comes first here as a float buffer, followed by the byte mask, its size, the
	/// background value and the NORMTYPES choice passed straight through.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void DistanceTransformBF(float* dt, byte* bmpBuff, SizePI maskSize, byte bkgrndVal, NORMTYPES normType);

	/// <summary>
	/// DenseRelabelU takes the output label buffer first and the input label image second. The
	/// managed wrapper pins them in the opposite order, which does not matter.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void DenseRelabelU(uint* iLabel, uint* im, SizePI imSize);

	/// <summary>
	/// The AssignLabelAttributes forms take the output, the label image, an optional mask pointer
	/// (the wrappers pass null when there is no mask), the size, and parallel label and attribute
	/// arrays with their shared count.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AssignLabelAttributesBB(byte* output, byte* im, byte* mask, SizePI imSize, byte* labels, byte* attributes, uint num_labels);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AssignLabelAttributesWB(byte* output, ushort* im, byte* mask, SizePI imSize, ushort* labels, byte* attributes, uint num_labels);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AssignLabelAttributesUU(uint* output, uint* im, byte* mask, SizePI imSize, uint* labels, uint* attributes, uint num_labels);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AssignLabelAttributesIW(ushort* output, int* im, byte* mask, SizePI imSize, int* labels, ushort* attributes, uint num_labels);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AssignLabelAttributesIF(float* output, int* im, byte* mask, SizePI imSize, int* labels, float* attributes, uint num_labels);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void AssignLabelAttributesII(int* output, int* im, byte* mask, SizePI imSize, int* labels, int* attributes, uint num_labels);

	/// <summary>
	/// ShiftInPlace works on a single buffer with no separate result. The last two arguments choose
	/// the first layer to shift and how many layers to shift.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ShiftInPlaceB(byte* im, SizePI imSize, uint nLayers, double xShift, double yShift, uint shiftFromLayer, uint nShiftLayers);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ShiftInPlaceW(ushort* im, SizePI imSize, uint nLayers, double xShift, double yShift, uint shiftFromLayer, uint nShiftLayers);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ShiftInPlaceF(float* im, SizePI imSize, uint nLayers, double xShift, double yShift, uint shiftFromLayer, uint nShiftLayers);

	/// <summary>
	/// Reorient takes the native ReorientationTypes enum. The public methods cast their
	/// REORIENTATIONTYPES value to it by underlying number.
	/// </summary>
	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ReorientB(byte* res, byte* im, SizePI imSize, uint nLayers, ReorientationTypes type);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ReorientW(ushort* res, ushort* im, SizePI imSize, uint nLayers, ReorientationTypes type);

	[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
	private unsafe static extern void ReorientF(float* res, float* im, SizePI imSize, uint nLayers, ReorientationTypes type);

	/// <summary>
	/// Adds a constant to every byte pixel through AddB, with llim and ulim passed along. Only the
	/// order of the limits is checked in managed code.
	/// </summary>
	public static void Add(ref byte[,] res, byte[,] im, byte adder, byte llim, byte ulim)
	{
		// The null check on im comes before anything touches im.Size() or pins im[0, 0], so a null
		// input fails with a clear argument error instead of a null reference inside the native
		// call.
		InteropUtils.ValidateNotNull(im, "im", "Transform.Add");
		// Equal limits are accepted. Only a strictly inverted pair, such as llim 200 with ulim
		// 100, is rejected before any output is prepared.
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		// res is passed by ref, so ValidateOutArray can replace the caller's array. The pointer
		// must therefore be taken only after this call, or native code could write into an array
		// the caller no longer holds.
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref res, im, false);
		unsafe
		{
			// fixed pins both arrays so the garbage collector cannot move them while native code
			// holds the raw pointers. Taking &res[0, 0] on an array with a zero dimension throws
			// IndexOutOfRangeException before any native call.
			fixed (byte* res2 = &res[0, 0])
			{
				fixed (byte* im2 = &im[0, 0])
				{
					// The size comes from im, not from res. Native code therefore walks the
					// input's width and height over both buffers.
					AddB(res2, im2, im.Size(), adder, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// This is the ushort form of the same validate, size, pin and call sequence as the byte
	/// overload, routed to AddW.
	/// </summary>
	public static void Add(ref ushort[,] res, ushort[,] im, ushort adder, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Add");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, ushort>(ref res, im, false);
		unsafe
		{
			fixed (ushort* res2 = &res[0, 0])
			{
				fixed (ushort* im2 = &im[0, 0])
				{
					AddW(res2, im2, im.Size(), adder, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// This is the signed 16-bit form. Its adder, llim and ulim are all short, so negative limits
	/// such as llim -1000 with ulim 1000 pass the order check.
	/// </summary>
	public static void Add(ref short[,] res, short[,] im, short adder, short llim, short ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Add");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<short, short>(ref res, im, false);
		unsafe
		{
			fixed (short* res2 = &res[0, 0])
			{
				fixed (short* im2 = &im[0, 0])
				{
					AddS(res2, im2, im.Size(), adder, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// Reads signed short pixels and writes unsigned ushort pixels. adder keeps the signed type, so
	/// it can be negative, while the limits use the unsigned output type.
	/// </summary>
	public static void Add(ref ushort[,] res, short[,] im, short adder, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Add");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, short>(ref res, im, false);
		unsafe
		{
			fixed (ushort* res2 = &res[0, 0])
			{
				fixed (short* im2 = &im[0, 0])
				{
					AddWS(res2, im2, im.Size(), adder, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// This is the reverse mix: ushort input, short output and an unsigned adder. Its limits are
	/// short, so a range like -100 to 100 is allowed.
	/// </summary>
	public static void Add(ref short[,] res, ushort[,] im, ushort adder, short llim, short ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Add");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<short, ushort>(ref res, im, false);
		unsafe
		{
			fixed (short* res2 = &res[0, 0])
			{
				fixed (ushort* im2 = &im[0, 0])
				{
					AddSW(res2, im2, im.Size(), adder, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// Passes the same pointer as result and input, so AddW overwrites the caller's buffer in
	/// place. The buffer must hold at least Width*Height ushort values, for example 614400 bytes
	/// for 640x480. Only a null pointer is rejected here.
	/// </summary>
	public static void AddWordInPlace(IntPtr imPtr, Size imSize, ushort adder, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(imPtr, "imPtr", "Transform.AddWordInPlace");
		unsafe
		{
			AddW((ushort*)imPtr.ToPointer(), (ushort*)imPtr.ToPointer(), InteropUtils.ToSizePI(imSize), adder, llim, ulim);
		}
	}

	/// <summary>
	/// The float form follows the same pattern. Limits compare as floats, so llim -0.5 with ulim
	/// 0.5 passes.
	/// </summary>
	public static void Add(ref float[,] res, float[,] im, float adder, float llim, float ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Add");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref res, im, false);
		unsafe
		{
			fixed (float* res2 = &res[0, 0])
			{
				fixed (float* im2 = &im[0, 0])
				{
					AddF(res2, im2, im.Size(), adder, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// The uint form of Add sends its pinned arrays to AddU.
	/// </summary>
	public static void Add(ref uint[,] res, uint[,] im, uint adder, uint llim, uint ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Add");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<uint, uint>(ref res, im, false);
		unsafe
		{
			fixed (uint* res2 = &res[0, 0])
			{
				fixed (uint* im2 = &im[0, 0])
				{
					AddU(res2, im2, im.Size(), adder, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// Subtracts a constant from every byte pixel through SubtractB. The checks and order are the
	/// same as in the Add overloads.
	/// </summary>
	public static void Subtract(ref byte[,] res, byte[,] im, byte minus, byte llim, byte ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Subtract");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref res, im, false);
		unsafe
		{
			fixed (byte* res2 = &res[0, 0])
			{
				fixed (byte* im2 = &im[0, 0])
				{
					SubtractB(res2, im2, im.Size(), minus, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// This is the ushort variant, routed to SubtractW.
	/// </summary>
	public static void Subtract(ref ushort[,] res, ushort[,] im, ushort minus, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Subtract");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, ushort>(ref res, im, false);
		unsafe
		{
			fixed (ushort* res2 = &res[0, 0])
			{
				fixed (ushort* im2 = &im[0, 0])
				{
					SubtractW(res2, im2, im.Size(), minus, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// This is the short variant. Limits may be negative and only need ulim &gt;= llim.
	/// </summary>
	public static void Subtract(ref short[,] res, short[,] im, short minus, short llim, short ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Subtract");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<short, short>(ref res, im, false);
		unsafe
		{
			fixed (short* res2 = &res[0, 0])
			{
				fixed (short* im2 = &im[0, 0])
				{
					SubtractS(res2, im2, im.Size(), minus, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// Reads unsigned pixels into a signed short result. minus is unsigned while the limits use the
	/// signed output type.
	/// </summary>
	public static void Subtract(ref short[,] res, ushort[,] im, ushort minus, short llim, short ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Subtract");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<short, ushort>(ref res, im, false);
		unsafe
		{
			fixed (short* res2 = &res[0, 0])
			{
				fixed (ushort* im2 = &im[0, 0])
				{
					SubtractSW(res2, im2, im.Size(), minus, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// Reads signed short pixels into an unsigned result. minus is signed and may be negative.
	/// </summary>
	public static void Subtract(ref ushort[,] res, short[,] im, short minus, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Subtract");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, short>(ref res, im, false);
		unsafe
		{
			fixed (ushort* res2 = &res[0, 0])
			{
				fixed (short* im2 = &im[0, 0])
				{
					SubtractWS(res2, im2, im.Size(), minus, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// Reads ushort pixels from wImPtr and writes the result into a managed byte array treated as
	/// ushort storage. That is why the buffer length is counted in bytes, two per pixel.
	/// </summary>
	public static void SubtractWord(ref byte[] buffer, IntPtr wImPtr, Size imSize, ushort darkOffset, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(wImPtr, "wImPtr", "Transform.SubtractWord");
		// The byte count is Width*Height*2. For a 100x50 image this gives 10000 bytes, enough for
		// 5000 ushort results.
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref buffer, imSize.Width * imSize.Height * 2);
		unsafe
		{
			fixed (byte* res = &buffer[0])
			{
				// The byte pointer is cast to ushort*, so results land in buffer in the machine's
				// native byte order, two bytes per pixel.
				SubtractW((ushort*)res, (ushort*)wImPtr.ToPointer(), imSize.ToSizePI(), darkOffset, llim, ulim);
			}
		}
	}

	/// <summary>
	/// The in-place form passes wImPtr as both result and input, so the caller's ushort buffer is
	/// overwritten. The limits are checked before the pointer is used.
	/// </summary>
	public static void SubtractWord(IntPtr wImPtr, Size imSize, ushort darkOffset, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(wImPtr, "wImPtr", "Transform.SubtractWord");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		unsafe
		{
			SubtractW((ushort*)wImPtr.ToPointer(), (ushort*)wImPtr.ToPointer(), imSize.ToSizePI(), darkOffset, llim, ulim);
		}
	}

	/// <summary>
	/// The float form of Subtract sends its pinned arrays to SubtractF.
	/// </summary>
	public static void Subtract(ref float[,] res, float[,] im, float minus, float llim, float ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Subtract");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref res, im, false);
		unsafe
		{
			fixed (float* res2 = &res[0, 0])
			{
				fixed (float* im2 = &im[0, 0])
				{
					SubtractF(res2, im2, im.Size(), minus, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// The uint form of Subtract sends its pinned arrays to SubtractU.
	/// </summary>
	public static void Subtract(ref uint[,] res, uint[,] im, uint minus, uint llim, uint ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Subtract");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<uint, uint>(ref res, im, false);
		unsafe
		{
			fixed (uint* res2 = &res[0, 0])
			{
				fixed (uint* im2 = &im[0, 0])
				{
					SubtractU(res2, im2, im.Size(), minus, llim, ulim);
				}
			}
		}
	}

	/// <summary>
	/// Builds a normalized, symmetric 1-D Gaussian with an odd length of 2*radius+1 in pure managed
	/// code. The kernel is cut off at four times the rounded-up sigma or at maxLength, whichever is
	/// smaller.
	/// </summary>
	public static float[] Gaussian1DKernel(float sigma, int maxLength)
	{
		// Example: sigma 1.5 and maxLength 15 give min(7, 4*2) = 7, so the kernel has 15 taps.
		// maxLength 0 or 1, or sigma 0, gives radius 0 and the single-tap kernel [1].
		int radius = Math.Min((maxLength - 1) / 2, (int)(4.0 * Math.Ceiling(sigma)));
		float[] kernel = new float[2 * radius + 1];
		// The center tap is the unnormalized peak exp(0) = 1. The loop fills only the offsets
		// 1..radius.
		kernel[radius] = 1f;
		for (int i = 1; i <= radius; i++)
		{
			// The chained assignment writes the same value to both mirrored positions, which keeps
			// the kernel exactly symmetric. Example with sigma 1: offset 1 gets exp(-0.5) ≈ 0.6065
			// and offset 2 gets exp(-2) ≈ 0.1353.
			kernel[radius + i] = (kernel[radius - i] = (float)Math.Exp(-0.5 * Math.Pow(i / sigma, 2.0)));
		}
		// Dividing by the sum makes the taps add to 1. For sigma 1 and radius 2 the sum is ≈
		// 2.4838, giving ≈ 0.0545, 0.2442, 0.4026, 0.2442, 0.0545.
		float sum = kernel.Sum();
		for (int j = 0; j < kernel.Length; j++)
		{
			kernel[j] /= sum;
		}
		return kernel;
	}

	/// <summary>
	/// Checks that a 1-D kernel is non-empty and has an odd length so it has a single center tap.
	/// The operand string names the caller in the error text.
	/// </summary>
	private static void ValidateKernel<T>(T[] kernel, string name, string operand)
	{
		InteropUtils.ValidateNotEmpty(kernel, name, operand);
		// A zero length also fails this parity test, because 0 % 2 is 0. Lengths 3, 5 and 7 pass,
		// while 4 throws.
		if (kernel.Length % 2 == 0)
		{
			throw new ArgumentException("kernel must be non-empty with an odd number of elements (done in Transform.ConvolveImage)");
		}
	}

	/// <summary>
	/// The 2-D check needs both dimensions odd and non-zero. A 3x5 kernel passes, while 4x3 fails
	/// on width and 3x0 fails on emptiness.
	/// </summary>
	private static void ValidateKernel<T>(T[,] kernel, string name, string operand)
	{
		InteropUtils.ValidateNotNull(kernel, name, operand);
		SizePI sizePI = kernel.Size();
		// A product of zero catches an empty kernel in either direction before the parity tests,
		// which report width and height separately.
		if (sizePI.Width * sizePI.Height == 0)
		{
			throw new ArgumentException($"{name} must be non-empty with odd dimensions (done in {operand})");
		}
		if (sizePI.Width % 2 == 0)
		{
			throw new ArgumentException($"kernel width must be odd (done in {name})");
		}
		if (sizePI.Height % 2 == 0)
		{
			throw new ArgumentException($"kernel height must be odd (done in {name})");
		}
	}

	/// <summary>
	/// Scales each byte pixel by the ratio num/den through ScaleB, passing the limits and the
	/// rounding flag. The layer count comes from the input array.
	/// </summary>
	public unsafe static void Scale(ref byte[,] outIm, byte[,] inIm, byte num, byte den, byte llim, byte ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref outIm, inIm, false);
		fixed (byte* res = &outIm[0, 0])
		{
			fixed (byte* im = &inIm[0, 0])
			{
				// ToBoolPI turns roundOutput into the int the extern expects. Size and Layers are
				// read from inIm, so the input's shape drives the walk over both buffers.
				ScaleB(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Treats a flat byte vector as a single image row, which needs no width or height from the
	/// caller.
	/// </summary>
	public unsafe static void ScaleAsByte(ref byte[] outIm, byte[] inIm, byte num, byte den, byte llim, byte ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref outIm, inIm, false);
		fixed (byte* res = &outIm[0])
		{
			fixed (byte* im = &inIm[0])
			{
				// The vector is sent as Length x 1 pixels with one layer. A 1024-byte vector
				// becomes a 1024-wide, 1-high image.
				ScaleB(res, im, new SizePI(inIm.Length, 1), 1u, num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Converts short pixels to float. The double num and den allow a non-integer ratio such as
	/// 1/3.
	/// </summary>
	public unsafe static void Scale(ref float[,] outIm, short[,] inIm, double num, double den, float llim, float ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, short>(ref outIm, inIm, false);
		fixed (float* res = &outIm[0, 0])
		{
			fixed (short* im = &inIm[0, 0])
			{
				ScaleSF(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// The ushort to ushort form uses an integer ratio through ScaleW.
	/// </summary>
	public unsafe static void Scale(ref ushort[,] outIm, ushort[,] inIm, ushort num, ushort den, ushort llim, ushort ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, ushort>(ref outIm, inIm, false);
		fixed (ushort* res = &outIm[0, 0])
		{
			fixed (ushort* im = &inIm[0, 0])
			{
				ScaleW(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Converts ushort pixels to float output through ScaleWF, with a double ratio.
	/// </summary>
	public unsafe static void Scale(ref float[,] outIm, ushort[,] inIm, double num, double den, float llim, float ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, ushort>(ref outIm, inIm, false);
		fixed (float* res = &outIm[0, 0])
		{
			fixed (ushort* im = &inIm[0, 0])
			{
				ScaleWF(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// The float form takes float num and den. They widen to the double parameters of ScaleF.
	/// </summary>
	public unsafe static void Scale(ref float[,] outIm, float[,] inIm, float num, float den, float llim, float ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref outIm, inIm, false);
		fixed (float* res = &outIm[0, 0])
		{
			fixed (float* im = &inIm[0, 0])
			{
				ScaleF(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// The uint form sends its integer ratio and limits to ScaleU.
	/// </summary>
	public unsafe static void Scale(ref uint[,] outIm, uint[,] inIm, uint num, uint den, uint llim, uint ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<uint, uint>(ref outIm, inIm, false);
		fixed (uint* res = &outIm[0, 0])
		{
			fixed (uint* im = &inIm[0, 0])
			{
				ScaleU(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// num is int while den and ulim are uint. This lets the ratio carry a sign only in the
	/// numerator and lets the upper limit run up to uint.MaxValue.
	/// </summary>
	public unsafe static void Scale(ref int[,] outIm, int[,] inIm, int num, uint den, int llim, uint ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		// Both sides are compared as long, so a negative llim such as -5 always sits below any
		// uint ulim, and ulim 0 with llim -5 is accepted.
		if ((long)ulim < (long)llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<int, int>(ref outIm, inIm, false);
		fixed (int* res = &outIm[0, 0])
		{
			fixed (int* im = &inIm[0, 0])
			{
				// The int numerator and uint denominator widen to double here, and the int and
				// uint limits convert to the float parameters of ScaleII.
				ScaleII(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Scales a 3-D byte cube with the same ScaleB entry point as the 2-D form. Pinning starts at
	/// [0, 0, 0], and inIm.Layers() supplies the third dimension's count.
	/// </summary>
	public unsafe static void ScaleCube(ref byte[,,] outIm, byte[,,] inIm, byte num, byte den, byte llim, byte ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Scale");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref outIm, inIm, false);
		fixed (byte* res = &outIm[0, 0, 0])
		{
			fixed (byte* im = &inIm[0, 0, 0])
			{
				ScaleB(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// The ushort cube form routes to ScaleW with the cube's layer count.
	/// </summary>
	public unsafe static void ScaleCube(ref ushort[,,] outIm, ushort[,,] inIm, ushort num, ushort den, ushort llim, ushort ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ScaleCube");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, ushort>(ref outIm, inIm, false);
		fixed (ushort* res = &outIm[0, 0, 0])
		{
			fixed (ushort* im = &inIm[0, 0, 0])
			{
				ScaleW(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Narrows ushort cube pixels to byte. The ratio is ushort-typed and the limits use the byte
	/// output type, so they lie within 0..255.
	/// </summary>
	public unsafe static void ScaleCube(ref byte[,,] outIm, ushort[,,] inIm, ushort num, ushort den, byte llim, byte ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ScaleCube");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, ushort>(ref outIm, inIm, false);
		fixed (byte* res = &outIm[0, 0, 0])
		{
			fixed (ushort* im = &inIm[0, 0, 0])
			{
				ScaleWB(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Widens byte cube pixels to ushort. The ratio and limits are ushort.
	/// </summary>
	public unsafe static void ScaleCube(ref ushort[,,] outIm, byte[,,] inIm, ushort num, ushort den, ushort llim, ushort ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ScaleCube");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, byte>(ref outIm, inIm, false);
		fixed (ushort* res = &outIm[0, 0, 0])
		{
			fixed (byte* im = &inIm[0, 0, 0])
			{
				ScaleBW(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Converts float cube pixels to short, with a double ratio and short limits, through ScaleFS.
	/// </summary>
	public unsafe static void ScaleCube(ref short[,,] outIm, float[,,] inIm, double num, double den, short llim, short ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ScaleCube");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<short, float>(ref outIm, inIm, false);
		fixed (short* res = &outIm[0, 0, 0])
		{
			fixed (float* im = &inIm[0, 0, 0])
			{
				ScaleFS(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Converts short cube pixels to float through the same ScaleSF entry point the 2-D short
	/// overload uses.
	/// </summary>
	public unsafe static void ScaleCube(ref float[,,] outIm, short[,,] inIm, double num, double den, float llim, float ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ScaleCube");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, short>(ref outIm, inIm, false);
		fixed (float* res = &outIm[0, 0, 0])
		{
			fixed (short* im = &inIm[0, 0, 0])
			{
				ScaleSF(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// The float cube form routes to ScaleF.
	/// </summary>
	public unsafe static void ScaleCube(ref float[,,] outIm, float[,,] inIm, float num, float den, float llim, float ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ScaleCube");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref outIm, inIm, false);
		fixed (float* res = &outIm[0, 0, 0])
		{
			fixed (float* im = &inIm[0, 0, 0])
			{
				ScaleF(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// The uint cube form routes to ScaleU.
	/// </summary>
	public unsafe static void ScaleCube(ref uint[,,] outIm, uint[,,] inIm, uint num, uint den, uint llim, uint ulim, bool roundOutput = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ScaleCube");
		if (ulim < llim)
		{
			throw new ArgumentException("lower and upper limits are not feasible (ulim < llim)");
		}
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<uint, uint>(ref outIm, inIm, false);
		fixed (uint* res = &outIm[0, 0, 0])
		{
			fixed (uint* im = &inIm[0, 0, 0])
			{
				ScaleU(res, im, inIm.Size(), inIm.Layers(), num, den, llim, ulim, roundOutput.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Clips byte pixels to the llim..ulim range through ClipB. Unlike the Add, Subtract and Scale
	/// overloads, it runs no managed check on the order of the limits.
	/// </summary>
	public unsafe static void Clip(ref byte[,] outIm, byte[,] im, byte llim, byte ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Clip");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref outIm, im, false);
		fixed (byte* res = &outIm[0, 0])
		{
			fixed (byte* im2 = &im[0, 0])
			{
				ClipB(res, im2, im.Size(), im.Layers(), llim, ulim);
			}
		}
	}

	/// <summary>
	/// The 3-D form pins from [0, 0, 0] and passes the cube's layer count to the same ClipB entry
	/// point.
	/// </summary>
	public unsafe static void Clip(ref byte[,,] outIm, byte[,,] im, byte llim, byte ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Clip");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref outIm, im, false);
		fixed (byte* res = &outIm[0, 0, 0])
		{
			fixed (byte* im2 = &im[0, 0, 0])
			{
				ClipB(res, im2, im.Size(), im.Layers(), llim, ulim);
			}
		}
	}

	/// <summary>
	/// The ushort form uses ClipW.
	/// </summary>
	public unsafe static void Clip(ref ushort[,] outIm, ushort[,] im, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Clip");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, ushort>(ref outIm, im, false);
		fixed (ushort* res = &outIm[0, 0])
		{
			fixed (ushort* im2 = &im[0, 0])
			{
				ClipW(res, im2, im.Size(), im.Layers(), llim, ulim);
			}
		}
	}

	public unsafe static void Clip(ref ushort[,,] outIm, ushort[,,] im, ushort llim, ushort ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Clip");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, ushort>(ref outIm, im, false);
		fixed (ushort* res = &outIm[0, 0, 0])
		{
			fixed (ushort* im2 = &im[0, 0, 0])
			{
				ClipW(res, im2, im.Size(), im.Layers(), llim, ulim);
			}
		}
	}

	/// <summary>
	/// The uint form uses ClipU.
	/// </summary>
	public unsafe static void Clip(ref uint[,] outIm, uint[,] im, uint llim, uint ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Clip");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<uint, uint>(ref outIm, im, false);
		fixed (uint* res = &outIm[0, 0])
		{
			fixed (uint* im2 = &im[0, 0])
			{
				ClipU(res, im2, im.Size(), im.Layers(), llim, ulim);
			}
		}
	}

	public unsafe static void Clip(ref uint[,,] outIm, uint[,,] im, uint llim, uint ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Clip");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<uint, uint>(ref outIm, im, false);
		fixed (uint* res = &outIm[0, 0, 0])
		{
			fixed (uint* im2 = &im[0, 0, 0])
			{
				ClipU(res, im2, im.Size(), im.Layers(), llim, ulim);
			}
		}
	}

	/// <summary>
	/// The float form uses ClipF. Limits are compared by the native side only.
	/// </summary>
	public unsafe static void Clip(ref float[,] outIm, float[,] im, float llim, float ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Clip");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref outIm, im, false);
		fixed (float* res = &outIm[0, 0])
		{
			fixed (float* im2 = &im[0, 0])
			{
				ClipF(res, im2, im.Size(), im.Layers(), llim, ulim);
			}
		}
	}

	public unsafe static void Clip(ref float[,,] outIm, float[,,] im, float llim, float ulim)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.Clip");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref outIm, im, false);
		fixed (float* res = &outIm[0, 0, 0])
		{
			fixed (float* im2 = &im[0, 0, 0])
			{
				ClipF(res, im2, im.Size(), im.Layers(), llim, ulim);
			}
		}
	}

	/// <summary>
	/// The public Stretch overloads only forward to Stretch2D with double8 false. All validation
	/// and pinning happen in the private helper.
	/// </summary>
	public static void Stretch(ref byte[,] outIm, byte[,] inIm, byte outMin, byte outMax, byte inMin, byte inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: false);
	}

	public static void Stretch(ref byte[,] outIm, ushort[,] inIm, byte outMin, byte outMax, ushort inMin, ushort inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: false);
	}

	public static void Stretch(ref byte[,] outIm, float[,] inIm, byte outMin, byte outMax, float inMin, float inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: false);
	}

	public static void Stretch(ref ushort[,] outIm, float[,] inIm, ushort outMin, ushort outMax, float inMin, float inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: false);
	}

	public static void Stretch(ref float[,] outIm, float[,] inIm, float outMin, float outMax, float inMin, float inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: false);
	}

	/// <summary>
	/// StretchDouble differs from Stretch only by sending double8 true to the same Stretch2D helper
	/// and extern.
	/// </summary>
	public static void StretchDouble(ref byte[,] outIm, byte[,] inIm, byte outMin, byte outMax, byte inMin, byte inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: true);
	}

	public static void StretchDouble(ref byte[,] outIm, ushort[,] inIm, byte outMin, byte outMax, ushort inMin, ushort inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: true);
	}

	public static void StretchDouble(ref byte[,] outIm, float[,] inIm, byte outMin, byte outMax, float inMin, float inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: true);
	}

	public static void StretchDouble(ref ushort[,] outIm, float[,] inIm, ushort outMin, ushort outMax, float inMin, float inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: true);
	}

	public static void StretchDouble(ref float[,] outIm, float[,] inIm, float outMin, float outMax, float inMin, float inMax, bool clip)
	{
		Stretch2D(ref outIm, inIm, outMin, outMax, inMin, inMax, clip, double8: true);
	}

	/// <summary>
	/// Shared body for the 2-D byte-to-byte stretch. It checks the input, lets ValidateOutArray
	/// prepare outIm, pins both arrays and calls StretchBB.
	/// </summary>
	private unsafe static void Stretch2D(ref byte[,] outIm, byte[,] inIm, byte outMin, byte outMax, byte inMin, byte inMax, bool clip, bool double8)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Stretch");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref outIm, inIm, false);
		fixed (byte* res = &outIm[0, 0])
		{
			fixed (byte* im = &inIm[0, 0])
			{
				// subRow is fixed at 0 for whole-image stretches. clip and double8 are converted
				// to ints for the extern.
				StretchBB(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Maps ushort input onto a byte output range through StretchWB.
	/// </summary>
	private unsafe static void Stretch2D(ref byte[,] outIm, ushort[,] inIm, byte outMin, byte outMax, ushort inMin, ushort inMax, bool clip, bool double8)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Stretch");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, ushort>(ref outIm, inIm, false);
		fixed (byte* res = &outIm[0, 0])
		{
			fixed (ushort* im = &inIm[0, 0])
			{
				StretchWB(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Maps float input onto a byte output range through StretchFB.
	/// </summary>
	private unsafe static void Stretch2D(ref byte[,] outIm, float[,] inIm, byte outMin, byte outMax, float inMin, float inMax, bool clip, bool double8)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Stretch");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, float>(ref outIm, inIm, false);
		fixed (byte* res = &outIm[0, 0])
		{
			fixed (float* im = &inIm[0, 0])
			{
				StretchFB(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Maps float input onto a ushort output range through StretchFW.
	/// </summary>
	private unsafe static void Stretch2D(ref ushort[,] outIm, float[,] inIm, ushort outMin, ushort outMax, float inMin, float inMax, bool clip, bool double8)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Stretch");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, float>(ref outIm, inIm, false);
		fixed (ushort* res = &outIm[0, 0])
		{
			fixed (float* im = &inIm[0, 0])
			{
				StretchFW(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// The float-to-float stretch routes to StretchFF.
	/// </summary>
	private unsafe static void Stretch2D(ref float[,] outIm, float[,] inIm, float outMin, float outMax, float inMin, float inMax, bool clip, bool double8)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Stretch");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref outIm, inIm, false);
		fixed (float* res = &outIm[0, 0])
		{
			fixed (float* im = &inIm[0, 0])
			{
				StretchFF(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Reads ushort pixels from a raw pointer and writes a 2-D byte result. ValidateOutArray sizes
	/// outIm from inImSize, because there is no managed input array to copy a shape from.
	/// </summary>
	public unsafe static void StretchDouble(ref byte[,] outIm, IntPtr inImPtr, Size inImSize, byte outMin, byte outMax, ushort inMin, ushort inMax, bool clip)
	{
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref outIm, inImSize);
		fixed (byte* res = &outIm[0, 0])
		{
			// A raw buffer is treated as a single layer. The pointer must hold Width*Height ushort
			// values.
			StretchWB(res, (ushort*)inImPtr.ToPointer(), inImSize.ToSizePI(), 1u, 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
		}
	}

	/// <summary>
	/// This form writes a flat byte vector with one byte per input pixel. For example, 640x480
	/// input needs a 307200-byte output.
	/// </summary>
	public unsafe static void StretchDouble(ref byte[] outIm, IntPtr inImPtr, Size inImSize, byte outMin, byte outMax, ushort inMin, ushort inMax, bool clip)
	{
		int pixelCount = inImSize.Width * inImSize.Height;
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref outIm, pixelCount);
		fixed (byte* res = &outIm[0])
		{
			StretchWB(res, (ushort*)inImPtr.ToPointer(), inImSize.ToSizePI(), 1u, 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
		}
	}

	/// <summary>
	/// Writes a double-typed output from byte input through StretchBD, with double8 fixed to true.
	/// </summary>
	public unsafe static void StretchDouble(ref double[,] outIm, byte[,] inIm, double outMin, double outMax, byte inMin, byte inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchDouble");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<double, byte>(ref outIm, inIm, false);
		fixed (double* res = &outIm[0, 0])
		{
			fixed (byte* im = &inIm[0, 0])
			{
				StretchBD(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Writes a double-typed output from ushort input through StretchWD.
	/// </summary>
	public unsafe static void StretchDouble(ref double[,] outIm, ushort[,] inIm, double outMin, double outMax, ushort inMin, ushort inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchDouble");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<double, ushort>(ref outIm, inIm, false);
		fixed (double* res = &outIm[0, 0])
		{
			fixed (ushort* im = &inIm[0, 0])
			{
				StretchWD(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Writes a double-typed output from float input through StretchFD.
	/// </summary>
	public unsafe static void StretchDouble(ref double[,] outIm, float[,] inIm, double outMin, double outMax, float inMin, float inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchDouble");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<double, float>(ref outIm, inIm, false);
		fixed (double* res = &outIm[0, 0])
		{
			fixed (float* im = &inIm[0, 0])
			{
				StretchFD(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// The double-to-double stretch routes to StretchDD.
	/// </summary>
	public unsafe static void StretchDouble(ref double[,] outIm, double[,] inIm, double outMin, double outMax, double inMin, double inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchDouble");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<double, double>(ref outIm, inIm, false);
		fixed (double* res = &outIm[0, 0])
		{
			fixed (double* im = &inIm[0, 0])
			{
				StretchDD(res, im, inIm.Size(), inIm.Layers(), 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Stretches a float cube. The layer argument is passed in the extern's subRow position, and
	/// the full cube's size and layer count go with it.
	/// </summary>
	public unsafe static void StretchLayer(ref float[,,] outIm, float[,,] inIm, int layer, float outMin, float outMax, float inMin, float inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchLayer");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref outIm, inIm, false);
		fixed (float* res = &outIm[0, 0, 0])
		{
			fixed (float* im = &inIm[0, 0, 0])
			{
				StretchFF(res, im, inIm.Size(), inIm.Layers(), layer, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Stretches a flat byte vector into another flat byte vector of the same length.
	/// </summary>
	public unsafe static void StretchAsByteDouble(ref byte[] outIm, byte[] inIm, byte outMin, byte outMax, byte inMin, byte inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchDouble");
		// One byte per pixel, so the pixel count equals the vector length.
		int pixelCount = inIm.Length;
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref outIm, pixelCount);
		fixed (byte* res = &outIm[0])
		{
			fixed (byte* im = &inIm[0])
			{
				// A flat vector is passed as a single row of pixelCount pixels and one layer, so no 2-D
				// shape is needed.
				StretchBB(res, im, new SizePI(pixelCount, 1), 1u, 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Treats a byte vector as packed ushort pixels and writes one output byte per pixel.
	/// </summary>
	public unsafe static void StretchAsWordDouble(ref byte[] outIm, byte[] inIm, byte outMin, byte outMax, ushort inMin, ushort inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchDouble");
		// Two bytes make one pixel. A 10-byte vector gives 5 pixels, and an 11-byte vector also
		// gives 5, leaving its last byte unread.
		int pixelCount = inIm.Length / 2;
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref outIm, pixelCount);
		fixed (byte* res = &outIm[0])
		{
			fixed (byte* im2 = &inIm[0])
			{
				// Casting the pinned byte pointer to ushort* reads each pair of bytes in the
				// machine's native byte order.
				StretchWB(res, (ushort*)im2, new SizePI(pixelCount, 1), 1u, 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Treats a byte vector as packed signed short pixels. inMin and inMax are short, so negative
	/// input ranges can be stretched.
	/// </summary>
	public unsafe static void StretchAsShortDouble(ref byte[] outIm, byte[] inIm, byte outMin, byte outMax, short inMin, short inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchDouble");
		int pixelCount = inIm.Length / 2;
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref outIm, pixelCount);
		fixed (byte* res = &outIm[0])
		{
			fixed (byte* im2 = &inIm[0])
			{
				// The reinterpreted pointer goes to StretchSB as a single row of pixelCount pixels
				// in one layer.
				StretchSB(res, (short*)im2, new SizePI(pixelCount, 1), 1u, 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Treats a byte vector as packed float pixels and writes one output byte per float.
	/// </summary>
	public unsafe static void StretchAsFloatDouble(ref byte[] outIm, byte[] inIm, byte outMin, byte outMax, float inMin, float inMax, bool clip)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.StretchDouble");
		// Four bytes make one float. A 10-byte vector gives 2 pixels, and its last 2 bytes are not
		// read.
		int pixelCount = inIm.Length / 4;
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref outIm, pixelCount);
		fixed (byte* res = &outIm[0])
		{
			fixed (byte* im2 = &inIm[0])
			{
				StretchFB(res, (float*)im2, new SizePI(pixelCount, 1), 1u, 0, outMin, outMax, inMin, inMax, clip.ToBoolPI(), double8: true.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Sends each byte pixel and complementVal to ComplementOfB. No layer count is passed to the
	/// native routine.
	/// </summary>
	public unsafe static void ComplementOf(ref byte[,] outIm, byte[,] inIm, byte complementVal)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ComplementOf");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref outIm, inIm, false);
		fixed (byte* res = &outIm[0, 0])
		{
			fixed (byte* im = &inIm[0, 0])
			{
				ComplementOfB(res, im, inIm.Size(), complementVal);
			}
		}
	}

	/// <summary>
	/// The ushort form routes to ComplementOfW.
	/// </summary>
	public unsafe static void ComplementOf(ref ushort[,] outIm, ushort[,] inIm, ushort complementVal)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ComplementOf");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, ushort>(ref outIm, inIm, false);
		fixed (ushort* res = &outIm[0, 0])
		{
			fixed (ushort* im = &inIm[0, 0])
			{
				ComplementOfW(res, im, inIm.Size(), complementVal);
			}
		}
	}

	/// <summary>
	/// The float form routes to ComplementOfF.
	/// </summary>
	public unsafe static void ComplementOf(ref float[,] outIm, float[,] inIm, float complementVal)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.ComplementOf");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, float>(ref outIm, inIm, false);
		fixed (float* res = &outIm[0, 0])
		{
			fixed (float* im = &inIm[0, 0])
			{
				ComplementOfF(res, im, inIm.Size(), complementVal);
			}
		}
	}

	/// <summary>
	/// Picks the value to complement against, then reuses ComplementOf. With comp255 the fixed pair
	/// {0, 255} is kept. Otherwise Inspect.MinMax fills mm from the image.
	/// </summary>
	public static void Invert(ref byte[,] inverted, byte[,] image, bool comp255 = false)
	{
		byte[] mm = new byte[2] { 0, byte.MaxValue };
		if (!comp255)
		{
			Inspect.MinMax(ref mm, image);
		}
		// mm[1] is the reference value, but a 0 falls back to 255. Example: if MinMax leaves mm[1]
		// at 200, complementVal is 200. If it leaves 0, complementVal becomes 255.
		byte complementVal = ((mm[1] == 0) ? byte.MaxValue : mm[1]);
		ComplementOf(ref inverted, image, complementVal);
	}

	/// <summary>
	/// This is the ushort form of the same selection. Both the starting value and the fallback are
	/// byte.MaxValue, so comp255 makes 16-bit data complement against 255.
	/// </summary>
	public static void Invert(ref ushort[,] inverted, ushort[,] image, bool comp255 = false)
	{
		ushort[] mm = new ushort[2] { 0, byte.MaxValue };
		if (!comp255)
		{
			Inspect.MinMax(ref mm, image);
		}
		// As in the byte overload, a zero second entry is replaced by 255 before ComplementOf
		// runs.
		ushort complementVal = ((mm[1] == 0) ? byte.MaxValue : mm[1]);
		ComplementOf(ref inverted, image, complementVal);
	}

	/// <summary>
	/// Works on a flat byte vector described by imSize. Unlike the 2-D overloads, it leaves the
	/// choice of reference value to Invert255 through the comp255 flag.
	/// </summary>
	public unsafe static void Invert(ref byte[] result, byte[] inIm, Size imSize, bool comp255 = false)
	{
		InteropUtils.ValidateNotNull(inIm, "inIm", "Transform.Invert");
		// The vector must hold exactly Width*Height bytes. A 100x50 image needs a length of 5000.
		InteropUtils.ValidateVectorLength(inIm, imSize.Width * imSize.Height, "inIm", "Transform.Invert");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref result, inIm.Length);
		fixed (byte* res = &result[0])
		{
			fixed (byte* im = &inIm[0])
			{
				// comp255 arrives as the native constant255 int, and no minimum or maximum is
				// computed in managed code.
				Invert255(res, im, imSize.ToSizePI(), comp255.ToBoolPI());
			}
		}
	}

	/// <summary>
	/// Computes a float distance map for a byte mask through DistanceTransformBF. bkVal and
	/// normType are passed through unchanged.
	/// </summary>
	public unsafe static void DistanceTransform(ref float[,] dt, byte[,] mask, byte bkVal, NORMTYPES normType)
	{
		InteropUtils.ValidateNotNull(mask, "mask", "Transform.DistanceTransform");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, byte>(ref dt, mask, false);
		fixed (byte* im = &mask[0, 0])
		{
			fixed (float* dt2 = &dt[0, 0])
			{
				// The output pointer comes first in the extern, although it is pinned second.
				DistanceTransformBF(dt2, im, mask.Size(), bkVal, normType);
			}
		}
	}

	/// <summary>
	/// Writes the float distances into a byte array. The caller supplies the mask's size
	/// explicitly.
	/// </summary>
	public unsafe static void DistanceTransform(ref byte[] dt, byte[] mask, Size maskSize, byte bkVal, NORMTYPES normType)
	{
		InteropUtils.ValidateNotNull(mask, "mask", "Transform.DistanceTransform");
		// Four bytes per float, so a 100x50 mask needs a 20000-byte output.
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref dt, maskSize.Width * maskSize.Height * 4);
		fixed (byte* im = &mask[0])
		{
			fixed (byte* dt2 = &dt[0])
			{
				// The byte output is reinterpreted as float*, so each distance occupies four
				// consecutive bytes in native byte order.
				DistanceTransformBF((float*)dt2, im, maskSize.ToSizePI(), bkVal, normType);
			}
		}
	}

	/// <summary>
	/// Sends a uint label image to DenseRelabelU and writes the relabeled result into an output of
	/// the same shape.
	/// </summary>
	public unsafe static void DenseRelabel(ref uint[,] relabeled, uint[,] im)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.DenseRelabel");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<uint, uint>(ref relabeled, im, false);
		fixed (uint* im2 = &im[0, 0])
		{
			fixed (uint* relabeled2 = &relabeled[0, 0])
			{
				// The extern takes the output first, so relabeled2 comes before im2 even though im
				// was pinned first.
				DenseRelabelU(relabeled2, im2, im.Size());
			}
		}
	}

	/// <summary>
	/// The overload without a mask forwards with a null mask, so every pixel is considered.
	/// </summary>
	public static void AssignLabelAttribute(ref byte[,] result, ushort[,] im, Dictionary<ushort, byte> attributeTable)
	{
		AssignLabelAttributeMask(ref result, im, null, attributeTable);
	}

	/// <summary>
	/// Turns the label-to-attribute dictionary into parallel arrays: First supplies the labels
	/// argument and Second the attributes argument. It then calls AssignLabelAttributesWB with or
	/// without a mask.
	/// </summary>
	public unsafe static void AssignLabelAttributeMask(ref byte[,] result, ushort[,] im, byte[,] mask, Dictionary<ushort, byte> attributeTable)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.AssignLabelAttribute");
		InteropUtils.ValidateNotNull(attributeTable, "attributeTable", "Transform.AssignLabelAttribute");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, ushort>(ref result, im, false);
		// The count is taken from the dictionary, and the same value tells the native side how
		// long both parallel arrays are.
		int count = attributeTable.Count;
		Pair<ushort[], byte[]> arrays = InteropUtils.ToArrays(attributeTable);
		fixed (byte* res = &result[0, 0])
		{
			fixed (byte* atts = &arrays.Second[0])
			{
				fixed (ushort* im2 = &im[0, 0])
				{
					fixed (ushort* labels = &arrays.First[0])
					{
						// With no mask, a null pointer goes to the native routine, so the mask
						// does not need to be sized or pinned.
						if (mask == null)
						{
							AssignLabelAttributesWB(res, im2, null, im.Size(), labels, atts, (uint)count);
							// Returning here leaves all the fixed blocks and unpins every array.
							// The masked path runs only when a mask exists.
							return;
						}
						// The mask must match im's size before it is pinned. A mismatched mask is
						// rejected before native code could read past its end.
						InteropUtils.ValidateSize(mask, im.Size(), "mask", "Transform.AssignLabelAttribute:");
						fixed (byte* mask2 = &mask[0, 0])
						{
							AssignLabelAttributesWB(res, im2, mask2, im.Size(), labels, atts, (uint)count);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Each pixel of im gets the attribute attributeTable holds for its label; other pixels get 0.
	/// </summary>
	public unsafe static void AssignLabelAttribute(ref byte[,] result, byte[,] im, Dictionary<byte, byte> attributeTable)
	{
		// Checks the same preconditions as the masked overloads, but has no mask path. The extern
		// always receives null for the mask.
		InteropUtils.ValidateNotNull(im, "im", "Transform.AssignLabelAttribute");
		InteropUtils.ValidateNotNull(attributeTable, "attributeTable", "Transform.AssignLabelAttribute");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<byte, byte>(ref result, im, false);
		Pair<byte[], byte[]> arrays = InteropUtils.ToArrays(attributeTable);
		// One fixed statement pins all four byte arrays at once, and they stay pinned for the
		// single native call that follows.
		fixed (byte* res = &result[0, 0], im2 = &im[0, 0], labels = &arrays.First[0], atts = &arrays.Second[0])
			AssignLabelAttributesBB(res, im2, null, im.Size(), labels, atts, (uint)attributeTable.Count);
	}

	/// <summary>
	/// Forwards int labels with ushort attributes to the masked overload, using a null mask.
	/// </summary>
	public static void AssignLabelAttribute(ref ushort[,] result, int[,] im, Dictionary<int, ushort> attributeTable)
	{
		AssignLabelAttributeMask(ref result, im, null, attributeTable);
	}

	/// <summary>
	/// Forwards int labels with int attributes to the masked overload, using a null mask.
	/// </summary>
	public static void AssignLabelAttribute(ref int[,] result, int[,] im, Dictionary<int, int> attributeTable)
	{
		AssignLabelAttributeMask(ref result, im, null, attributeTable);
	}

	/// <summary>
	/// Forwards int labels with float attributes to the masked overload, using a null mask.
	/// </summary>
	public static void AssignLabelAttribute(ref float[,] result, int[,] im, Dictionary<int, float> attributeTable)
	{
		AssignLabelAttributeMask(ref result, im, null, attributeTable);
	}

	/// <summary>
	/// Forwards uint labels with uint attributes to the masked overload, using a null mask.
	/// </summary>
	public static void AssignLabelAttribute(ref uint[,] result, uint[,] im, Dictionary<uint, uint> attributeTable)
	{
		AssignLabelAttributeMask(ref result, im, null, attributeTable);
	}

	/// <summary>
	/// Maps int labels to float attributes through AssignLabelAttributesIF. The mask is optional
	/// and must match im's size when given.
	/// </summary>
	public unsafe static void AssignLabelAttributeMask(ref float[,] result, int[,] im, byte[,] mask, Dictionary<int, float> attributeTable)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.AssignLabelAttribute");
		InteropUtils.ValidateNotNull(attributeTable, "attributeTable", "Transform.AssignLabelAttribute");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<float, int>(ref result, im, false);
		int count = attributeTable.Count;
		Pair<int[], float[]> arrays = InteropUtils.ToArrays(attributeTable);
		fixed (float* res = &result[0, 0])
		{
			fixed (float* atts = &arrays.Second[0])
			{
				fixed (int* im2 = &im[0, 0])
				{
					fixed (int* labels = &arrays.First[0])
					{
						if (mask == null)
						{
							AssignLabelAttributesIF(res, im2, null, im.Size(), labels, atts, (uint)count);
							return;
						}
						InteropUtils.ValidateSize(mask, im.Size(), "mask", "Transform.AssignLabelAttribute:");
						fixed (byte* mask2 = &mask[0, 0])
						{
							AssignLabelAttributesIF(res, im2, mask2, im.Size(), labels, atts, (uint)count);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps int labels to int attributes through AssignLabelAttributesII. It follows the same
	/// null-mask and size-check branches.
	/// </summary>
	public unsafe static void AssignLabelAttributeMask(ref int[,] result, int[,] im, byte[,] mask, Dictionary<int, int> attributeTable)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.AssignLabelAttribute");
		InteropUtils.ValidateNotNull(attributeTable, "attributeTable", "Transform.AssignLabelAttribute");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<int, int>(ref result, im, false);
		int count = attributeTable.Count;
		Pair<int[], int[]> arrays = InteropUtils.ToArrays(attributeTable);
		fixed (int* res = &result[0, 0])
		{
			fixed (int* atts = &arrays.Second[0])
			{
				fixed (int* im2 = &im[0, 0])
				{
					fixed (int* labels = &arrays.First[0])
					{
						if (mask == null)
						{
							AssignLabelAttributesII(res, im2, null, im.Size(), labels, atts, (uint)count);
							return;
						}
						InteropUtils.ValidateSize(mask, im.Size(), "mask", "Transform.AssignLabelAttribute:");
						fixed (byte* mask2 = &mask[0, 0])
						{
							AssignLabelAttributesII(res, im2, mask2, im.Size(), labels, atts, (uint)count);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps int labels to ushort attributes. The count is converted to uint once, up front, and
	/// reused on both branches.
	/// </summary>
	public unsafe static void AssignLabelAttributeMask(ref ushort[,] result, int[,] im, byte[,] mask, Dictionary<int, ushort> attributeTable)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.AssignLabelAttribute");
		InteropUtils.ValidateNotNull(attributeTable, "attributeTable", "Transform.AssignLabelAttribute");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<ushort, int>(ref result, im, false);
		uint count = (uint)attributeTable.Count;
		Pair<int[], ushort[]> arrays = InteropUtils.ToArrays(attributeTable);
		fixed (ushort* res = &result[0, 0])
		{
			fixed (ushort* atts = &arrays.Second[0])
			{
				fixed (int* im2 = &im[0, 0])
				{
					fixed (int* labels = &arrays.First[0])
					{
						if (mask == null)
						{
							AssignLabelAttributesIW(res, im2, null, im.Size(), labels, atts, count);
							return;
						}
						InteropUtils.ValidateSize(mask, im.Size(), "mask", "Transform.AssignLabelAttribute:");
						fixed (byte* mask2 = &mask[0, 0])
						{
							AssignLabelAttributesIW(res, im2, mask2, im.Size(), labels, atts, count);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps uint labels to uint attributes. The pinning order differs from the other overloads,
	/// which has no effect on the arguments passed.
	/// </summary>
	public unsafe static void AssignLabelAttributeMask(ref uint[,] result, uint[,] im, byte[,] mask, Dictionary<uint, uint> attributeTable)
	{
		InteropUtils.ValidateNotNull(im, "im", "Transform.AssignLabelAttribute");
		InteropUtils.ValidateNotNull(attributeTable, "attributeTable", "Transform.AssignLabelAttribute");
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray<uint, uint>(ref result, im, false);
		int count = attributeTable.Count;
		Pair<uint[], uint[]> arrays = InteropUtils.ToArrays(attributeTable);
		fixed (uint* res = &result[0, 0])
		{
			fixed (uint* im2 = &im[0, 0])
			{
				fixed (uint* atts = &arrays.Second[0])
				{
					fixed (uint* labels = &arrays.First[0])
					{
						if (mask == null)
						{
							AssignLabelAttributesUU(res, im2, null, im.Size(), labels, atts, (uint)count);
							return;
						}
						InteropUtils.ValidateSize(mask, im.Size(), "mask", "Transform.AssignLabelAttribute:");
						fixed (byte* mask2 = &mask[0, 0])
						{
							AssignLabelAttributesUU(res, im2, mask2, im.Size(), labels, atts, (uint)count);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Shifts a 2-D byte image by fractional x and y amounts inside its own buffer. There is no
	/// result array, so the caller's pixels are overwritten.
	/// </summary>
	public unsafe static void ShiftInPlace(byte[,] image, double xShift, double yShift)
	{
		InteropUtils.ValidateNotNull(image, "image", "Transform.ShiftInPlace");
		fixed (byte* res = &image[0, 0])
		{
			// For a 2-D array, the shifted range is layer 0 with a count of 1.
			ShiftInPlaceB(res, image.Size(), image.Layers(), xShift, yShift, 0u, 1u);
		}
	}

	/// <summary>
	/// The ushort form calls ShiftInPlaceW with the same single-layer range.
	/// </summary>
	public unsafe static void ShiftInPlace(ushort[,] image, double xShift, double yShift)
	{
		InteropUtils.ValidateNotNull(image, "image", "Transform.ShiftInPlace");
		fixed (ushort* res = &image[0, 0])
		{
			ShiftInPlaceW(res, image.Size(), image.Layers(), xShift, yShift, 0u, 1u);
		}
	}

	/// <summary>
	/// The float form calls ShiftInPlaceF with the same single-layer range.
	/// </summary>
	public unsafe static void ShiftInPlace(float[,] image, double xShift, double yShift)
	{
		InteropUtils.ValidateNotNull(image, "image", "Transform.ShiftInPlace");
		fixed (float* res = &image[0, 0])
		{
			ShiftInPlaceF(res, image.Size(), image.Layers(), xShift, yShift, 0u, 1u);
		}
	}

	/// <summary>
	/// Shifts a chosen run of layers in a byte cube, starting at shiftFromLayer and covering
	/// nShiftLayers layers.
	/// </summary>
	public unsafe static void ShiftInPlace(byte[,,] image, double xShift, double yShift, int shiftFromLayer, int nShiftLayers)
	{
		InteropUtils.ValidateNotNull(image, "image", "Transform.ShiftInPlace");
		fixed (byte* res = &image[0, 0, 0])
		{
			// The int-to-uint casts reinterpret the bits, so a negative argument such as -1
			// reaches native code as 4294967295.
			ShiftInPlaceB(res, image.Size(), image.Layers(), xShift, yShift, (uint)shiftFromLayer, (uint)nShiftLayers);
		}
	}

	/// <summary>
	/// The ushort cube form passes the same cast layer range to ShiftInPlaceW.
	/// </summary>
	public unsafe static void ShiftInPlace(ushort[,,] image, double xShift, double yShift, int shiftFromLayer, int nShiftLayers)
	{
		InteropUtils.ValidateNotNull(image, "image", "Transform.ShiftInPlace");
		fixed (ushort* res = &image[0, 0, 0])
		{
			ShiftInPlaceW(res, image.Size(), image.Layers(), xShift, yShift, (uint)shiftFromLayer, (uint)nShiftLayers);
		}
	}

	/// <summary>
	/// Reorients a byte image into result. It sizes result for the chosen type, copies directly for
	/// None, and otherwise calls ReorientB.
	/// </summary>
	public unsafe static void Reorient(ref byte[,] result, byte[,] image, REORIENTATIONTYPES type)
	{
		// Validation and output sizing run first, so an unknown type throws from
		// ReorientSizeResultArray before anything is copied.
		ReorientInitializeResultArray(ref result, image, type);
		if (type == REORIENTATIONTYPES.None)
		{
			// If result and image are the same array, None needs no work. Otherwise the pixels are
			// copied byte for byte.
			if (result != image)
			{
				// For byte data the element count equals the byte count that Buffer.BlockCopy
				// expects.
				Buffer.BlockCopy(image, 0, result, 0, image.Length);
			}
			return;
		}
		fixed (byte* res = &result[0, 0])
		{
			fixed (byte* im = &image[0, 0])
			{
				// The public REORIENTATIONTYPES value is cast to the native ReorientationTypes by
				// its underlying number.
				ReorientB(res, im, image.Size(), image.Layers(), (ReorientationTypes)type);
			}
		}
	}

	/// <summary>
	/// This is the ushort form of the same reorientation flow, using ReorientW.
	/// </summary>
	public unsafe static void Reorient(ref ushort[,] result, ushort[,] image, REORIENTATIONTYPES type)
	{
		ReorientInitializeResultArray(ref result, image, type);
		if (type == REORIENTATIONTYPES.None)
		{
			if (result != image)
			{
				// BlockCopy counts bytes, so the element count is doubled for ushort. A 640x480
				// image copies 614400 bytes.
				Buffer.BlockCopy(image, 0, result, 0, image.Length * 2);
			}
			return;
		}
		fixed (ushort* res = &result[0, 0])
		{
			fixed (ushort* im = &image[0, 0])
			{
				ReorientW(res, im, image.Size(), image.Layers(), (ReorientationTypes)type);
			}
		}
	}

	/// <summary>
	/// This is the float form, using ReorientF.
	/// </summary>
	public unsafe static void Reorient(ref float[,] result, float[,] image, REORIENTATIONTYPES type)
	{
		ReorientInitializeResultArray(ref result, image, type);
		if (type == REORIENTATIONTYPES.None)
		{
			if (result != image)
			{
				// Four bytes per float, so 1000 elements copy 4000 bytes.
				Buffer.BlockCopy(image, 0, result, 0, image.Length * 4);
			}
			return;
		}
		fixed (float* res = &result[0, 0])
		{
			fixed (float* im = &image[0, 0])
			{
				ReorientF(res, im, image.Size(), image.Layers(), (ReorientationTypes)type);
			}
		}
	}

	/// <summary>
	/// The byte cube form pins from [0, 0, 0] and passes the layer count along with the 2-D size.
	/// </summary>
	public unsafe static void Reorient(ref byte[,,] result, byte[,,] image, REORIENTATIONTYPES type)
	{
		ReorientInitializeResultArray(ref result, image, type);
		if (type == REORIENTATIONTYPES.None)
		{
			if (result != image)
			{
				Buffer.BlockCopy(image, 0, result, 0, image.Length);
			}
			return;
		}
		fixed (byte* res = &result[0, 0, 0])
		{
			fixed (byte* im = &image[0, 0, 0])
			{
				ReorientB(res, im, image.Size(), image.Layers(), (ReorientationTypes)type);
			}
		}
	}

	/// <summary>
	/// The ushort cube form routes to ReorientW.
	/// </summary>
	public unsafe static void Reorient(ref ushort[,,] result, ushort[,,] image, REORIENTATIONTYPES type)
	{
		ReorientInitializeResultArray(ref result, image, type);
		if (type == REORIENTATIONTYPES.None)
		{
			if (result != image)
			{
				// Length covers every layer, so a 10x20x3 ushort cube has 600 elements and copies
				// 1200 bytes.
				Buffer.BlockCopy(image, 0, result, 0, image.Length * 2);
			}
			return;
		}
		fixed (ushort* res = &result[0, 0, 0])
		{
			fixed (ushort* im = &image[0, 0, 0])
			{
				ReorientW(res, im, image.Size(), image.Layers(), (ReorientationTypes)type);
			}
		}
	}

	/// <summary>
	/// The float cube form routes to ReorientF.
	/// </summary>
	public unsafe static void Reorient(ref float[,,] result, float[,,] image, REORIENTATIONTYPES type)
	{
		ReorientInitializeResultArray(ref result, image, type);
		if (type == REORIENTATIONTYPES.None)
		{
			if (result != image)
			{
				// The byte count is four times the total element count over all layers.
				Buffer.BlockCopy(image, 0, result, 0, image.Length * 4);
			}
			return;
		}
		fixed (float* res = &result[0, 0, 0])
		{
			fixed (float* im = &image[0, 0, 0])
			{
				ReorientF(res, im, image.Size(), image.Layers(), (ReorientationTypes)type);
			}
		}
	}

	/// <summary>
	/// Checks the image and lets ValidateOutArray fit result to the reoriented size. Width and
	/// height are swapped for quarter turns.
	/// </summary>
	private static void ReorientInitializeResultArray<T>(ref T[,] result, T[,] image, REORIENTATIONTYPES reorient)
	{
		InteropUtils.ValidateNotNull(image, "image", "Transform.Reorient");
		Size sizeResultArray = ReorientSizeResultArray(image.Size(), reorient);
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref result, sizeResultArray);
	}

	/// <summary>
	/// The cube version also passes the input's layer count, so result keeps the same number of
	/// layers.
	/// </summary>
	private static void ReorientInitializeResultArray<T>(ref T[,,] result, T[,,] image, REORIENTATIONTYPES reorient)
	{
		InteropUtils.ValidateNotNull(image, "image", "Transform.Reorient");
		Size sizeResultArray = ReorientSizeResultArray(image.Size(), reorient);
		Cyvirel.ImageMath.Impl.Util.ValidateOutArray(ref result, sizeResultArray, (int)image.Layers());
	}

	/// <summary>
	/// Works out the output width and height for a reorientation. The two 90-degree types swap
	/// width and height, and all other named types keep them.
	/// </summary>
	private static Size ReorientSizeResultArray(SizePI currentSize, REORIENTATIONTYPES reorient)
	{
		// Example: a 640-wide, 480-high image with RotateCW90 gives a 480x640 result, while
		// MirrorLeftRight keeps 640x480. Any unlisted value throws ArgumentOutOfRangeException.
		return reorient switch
		{
			REORIENTATIONTYPES.None => new Size(currentSize.Width, currentSize.Height), 
			REORIENTATIONTYPES.MirrorLeftRight => new Size(currentSize.Width, currentSize.Height), 
			REORIENTATIONTYPES.MirrorTopBottom => new Size(currentSize.Width, currentSize.Height), 
			REORIENTATIONTYPES.Rotate180 => new Size(currentSize.Width, currentSize.Height), 
			REORIENTATIONTYPES.RotateCW90 => new Size(currentSize.Height, currentSize.Width), 
			REORIENTATIONTYPES.RotateCCW90 => new Size(currentSize.Height, currentSize.Width), 
			_ => throw new ArgumentOutOfRangeException("reorient"), 
		};
	}
}
