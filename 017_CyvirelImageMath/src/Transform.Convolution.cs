using System;
using System.Drawing;
using Cyvirel.ImageMath.Impl;
using Cyvirel.ImageMath.Interop;

namespace Cyvirel.ImageMath
{
	// Convolution wrappers other parts call; each validates, pins and calls its native routine like the
	// wrappers in Transform.cs.
	public static partial class Transform
	{
		/// <summary>
		/// Separable convolution: rows with kernelX, then columns with kernelY (each at most 255 taps,
		/// centred). buffer is working space of the image's size (allocated when null or mismatched).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref byte[,] result, byte[,] image, float[] kernelX, float[] kernelY, byte[,] buffer = null)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, image) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, image);
			Util.ValidateOutArray(ref result, image);
			if (image.Length == 0) return;
			fixed (byte* pRes = &result[0, 0], pBuf = &buffer[0, 0], pIm = &image[0, 0])
			fixed (float* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableBF(pRes, pBuf, pIm, image.Size(), 1, pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Cube form: every layer is convolved as in ConvolveImageWithKernel.
		/// </summary>
		public static unsafe void ConvolveCubeWithKernel(ref byte[,,] result, byte[,,] cube, float[] kernelX, float[] kernelY, byte[,,] buffer = null)
		{
			InteropUtils.ValidateNotNull(cube, "cube", "ConvolveCubeWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, cube) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, cube);
			Util.ValidateOutArray(ref result, cube);
			if (cube.Length == 0) return;
			fixed (byte* pRes = &result[0, 0, 0], pBuf = &buffer[0, 0, 0], pIm = &cube[0, 0, 0])
			fixed (float* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableBF(pRes, pBuf, pIm, cube.Size(), cube.Layers(), pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Separable convolution: rows with kernelX, then columns with kernelY (each at most 255 taps,
		/// centred). buffer is working space of the image's size (allocated when null or mismatched).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref byte[,] result, byte[,] image, int[] kernelX, int[] kernelY, byte[,] buffer = null)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, image) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, image);
			Util.ValidateOutArray(ref result, image);
			if (image.Length == 0) return;
			fixed (byte* pRes = &result[0, 0], pBuf = &buffer[0, 0], pIm = &image[0, 0])
			fixed (int* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableBI(pRes, pBuf, pIm, image.Size(), 1, pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Cube form: every layer is convolved as in ConvolveImageWithKernel.
		/// </summary>
		public static unsafe void ConvolveCubeWithKernel(ref byte[,,] result, byte[,,] cube, int[] kernelX, int[] kernelY, byte[,,] buffer = null)
		{
			InteropUtils.ValidateNotNull(cube, "cube", "ConvolveCubeWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, cube) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, cube);
			Util.ValidateOutArray(ref result, cube);
			if (cube.Length == 0) return;
			fixed (byte* pRes = &result[0, 0, 0], pBuf = &buffer[0, 0, 0], pIm = &cube[0, 0, 0])
			fixed (int* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableBI(pRes, pBuf, pIm, cube.Size(), cube.Layers(), pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Convolution with a full 2-D kernel (rows by columns, centred).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref byte[,] result, byte[,] image, float[,] kernel)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			InteropUtils.ValidateNotNull(kernel, "kernel", "ConvolveImageWithKernel");
			if (kernel.Length == 0) throw new ArgumentException("kernel is empty in ConvolveImageWithKernel");
			Util.ValidateOutArray(ref result, image, arraysMustDiffer: true);
			if (image.Length == 0) return;
			fixed (byte* pRes = &result[0, 0], pIm = &image[0, 0])
			fixed (float* pK = &kernel[0, 0])
				ConvolveImageBF(pRes, pIm, image.Size(), pK, kernel.Size());
		}

		/// <summary>
		/// Convolution with a full 2-D kernel (rows by columns, centred).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref byte[,] result, byte[,] image, int[,] kernel)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			InteropUtils.ValidateNotNull(kernel, "kernel", "ConvolveImageWithKernel");
			if (kernel.Length == 0) throw new ArgumentException("kernel is empty in ConvolveImageWithKernel");
			Util.ValidateOutArray(ref result, image, arraysMustDiffer: true);
			if (image.Length == 0) return;
			fixed (byte* pRes = &result[0, 0], pIm = &image[0, 0])
			fixed (int* pK = &kernel[0, 0])
				ConvolveImageBI(pRes, pIm, image.Size(), pK, kernel.Size());
		}

		/// <summary>
		/// Separable convolution: rows with kernelX, then columns with kernelY (each at most 255 taps,
		/// centred). buffer is working space of the image's size (allocated when null or mismatched).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref ushort[,] result, ushort[,] image, float[] kernelX, float[] kernelY, ushort[,] buffer = null)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, image) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, image);
			Util.ValidateOutArray(ref result, image);
			if (image.Length == 0) return;
			fixed (ushort* pRes = &result[0, 0], pBuf = &buffer[0, 0], pIm = &image[0, 0])
			fixed (float* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableWF(pRes, pBuf, pIm, image.Size(), 1, pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Cube form: every layer is convolved as in ConvolveImageWithKernel.
		/// </summary>
		public static unsafe void ConvolveCubeWithKernel(ref ushort[,,] result, ushort[,,] cube, float[] kernelX, float[] kernelY, ushort[,,] buffer = null)
		{
			InteropUtils.ValidateNotNull(cube, "cube", "ConvolveCubeWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, cube) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, cube);
			Util.ValidateOutArray(ref result, cube);
			if (cube.Length == 0) return;
			fixed (ushort* pRes = &result[0, 0, 0], pBuf = &buffer[0, 0, 0], pIm = &cube[0, 0, 0])
			fixed (float* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableWF(pRes, pBuf, pIm, cube.Size(), cube.Layers(), pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Separable convolution: rows with kernelX, then columns with kernelY (each at most 255 taps,
		/// centred). buffer is working space of the image's size (allocated when null or mismatched).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref ushort[,] result, ushort[,] image, int[] kernelX, int[] kernelY, ushort[,] buffer = null)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, image) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, image);
			Util.ValidateOutArray(ref result, image);
			if (image.Length == 0) return;
			fixed (ushort* pRes = &result[0, 0], pBuf = &buffer[0, 0], pIm = &image[0, 0])
			fixed (int* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableWI(pRes, pBuf, pIm, image.Size(), 1, pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Cube form: every layer is convolved as in ConvolveImageWithKernel.
		/// </summary>
		public static unsafe void ConvolveCubeWithKernel(ref ushort[,,] result, ushort[,,] cube, int[] kernelX, int[] kernelY, ushort[,,] buffer = null)
		{
			InteropUtils.ValidateNotNull(cube, "cube", "ConvolveCubeWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, cube) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, cube);
			Util.ValidateOutArray(ref result, cube);
			if (cube.Length == 0) return;
			fixed (ushort* pRes = &result[0, 0, 0], pBuf = &buffer[0, 0, 0], pIm = &cube[0, 0, 0])
			fixed (int* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableWI(pRes, pBuf, pIm, cube.Size(), cube.Layers(), pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Convolution with a full 2-D kernel (rows by columns, centred).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref ushort[,] result, ushort[,] image, float[,] kernel)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			InteropUtils.ValidateNotNull(kernel, "kernel", "ConvolveImageWithKernel");
			if (kernel.Length == 0) throw new ArgumentException("kernel is empty in ConvolveImageWithKernel");
			Util.ValidateOutArray(ref result, image, arraysMustDiffer: true);
			if (image.Length == 0) return;
			fixed (ushort* pRes = &result[0, 0], pIm = &image[0, 0])
			fixed (float* pK = &kernel[0, 0])
				ConvolveImageWF(pRes, pIm, image.Size(), pK, kernel.Size());
		}

		/// <summary>
		/// Convolution with a full 2-D kernel (rows by columns, centred).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref ushort[,] result, ushort[,] image, int[,] kernel)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			InteropUtils.ValidateNotNull(kernel, "kernel", "ConvolveImageWithKernel");
			if (kernel.Length == 0) throw new ArgumentException("kernel is empty in ConvolveImageWithKernel");
			Util.ValidateOutArray(ref result, image, arraysMustDiffer: true);
			if (image.Length == 0) return;
			fixed (ushort* pRes = &result[0, 0], pIm = &image[0, 0])
			fixed (int* pK = &kernel[0, 0])
				ConvolveImageWI(pRes, pIm, image.Size(), pK, kernel.Size());
		}

		/// <summary>
		/// Separable convolution: rows with kernelX, then columns with kernelY (each at most 255 taps,
		/// centred). buffer is working space of the image's size (allocated when null or mismatched).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref float[,] result, float[,] image, float[] kernelX, float[] kernelY, float[,] buffer = null)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, image) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, image);
			Util.ValidateOutArray(ref result, image);
			if (image.Length == 0) return;
			fixed (float* pRes = &result[0, 0], pBuf = &buffer[0, 0], pIm = &image[0, 0])
			fixed (float* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableFF(pRes, pBuf, pIm, image.Size(), 1, pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Cube form: every layer is convolved as in ConvolveImageWithKernel.
		/// </summary>
		public static unsafe void ConvolveCubeWithKernel(ref float[,,] result, float[,,] cube, float[] kernelX, float[] kernelY, float[,,] buffer = null)
		{
			InteropUtils.ValidateNotNull(cube, "cube", "ConvolveCubeWithKernel");
			ValidateKernel(kernelX, "kernelX");
			ValidateKernel(kernelY, "kernelY");
			if (ReferenceEquals(buffer, cube) || ReferenceEquals(buffer, result)) buffer = null;
			Util.ValidateOutArray(ref buffer, cube);
			Util.ValidateOutArray(ref result, cube);
			if (cube.Length == 0) return;
			fixed (float* pRes = &result[0, 0, 0], pBuf = &buffer[0, 0, 0], pIm = &cube[0, 0, 0])
			fixed (float* pKx = &kernelX[0], pKy = &kernelY[0])
				ConvolveSeparableFF(pRes, pBuf, pIm, cube.Size(), cube.Layers(), pKx, (byte)kernelX.Length, pKy, (byte)kernelY.Length);
		}

		/// <summary>
		/// Convolution with a full 2-D kernel (rows by columns, centred).
		/// </summary>
		public static unsafe void ConvolveImageWithKernel(ref float[,] result, float[,] image, float[,] kernel)
		{
			InteropUtils.ValidateNotNull(image, "image", "ConvolveImageWithKernel");
			InteropUtils.ValidateNotNull(kernel, "kernel", "ConvolveImageWithKernel");
			if (kernel.Length == 0) throw new ArgumentException("kernel is empty in ConvolveImageWithKernel");
			Util.ValidateOutArray(ref result, image, arraysMustDiffer: true);
			if (image.Length == 0) return;
			fixed (float* pRes = &result[0, 0], pIm = &image[0, 0])
			fixed (float* pK = &kernel[0, 0])
				ConvolveImageFF(pRes, pIm, image.Size(), pK, kernel.Size());
		}

		static void ValidateKernel<K>(K[] kernel, string name)
		{
			InteropUtils.ValidateNotNull(kernel, name, "ConvolveImageWithKernel");
			if (kernel.Length < 1 || kernel.Length > byte.MaxValue)
				throw new ArgumentException(name + " must have 1 to 255 taps in ConvolveImageWithKernel");
		}

		/// <summary>
		/// result = |a - b| pixel by pixel.
		/// </summary>
		public static void Difference(ref byte[,] result, byte[,] a, byte[,] b)
		{
			Combine.AbsDifference(ref result, a, b, 0, byte.MaxValue);
		}

		/// <summary>
		/// result = |a - b| pixel by pixel.
		/// </summary>
		public static void Difference(ref ushort[,] result, ushort[,] a, ushort[,] b)
		{
			Combine.AbsDifference(ref result, a, b, 0, ushort.MaxValue);
		}

		/// <summary>
		/// result = |a - b| pixel by pixel.
		/// </summary>
		public static void Difference(ref float[,] result, float[,] a, float[,] b)
		{
			Combine.AbsDifference(ref result, a, b, 0, float.MaxValue);
		}


		/// <summary>
		/// Euclidean distance from each zero pixel of mask to the nearest nonzero pixel (nonzero
		/// pixels get 0): the nonzero pixels are the seeds, as the callers mark them.
		/// </summary>
		public static void DistanceTransform(ref float[,] dt, byte[,] mask)
		{
			DistanceTransform(ref dt, mask, 0, NORMTYPES.Euclidean);
		}

		/// <summary>
		/// 3 x 3 median (NonlinearFilters.FastMedian, radius MedianRadius).
		/// </summary>
		public static void Median(ref float[,] result, float[,] image)
		{
			NonlinearFilters.FastMedian(ref result, image, MedianRadius);
		}

		public static void Median(ref ushort[,] result, ushort[,] image)
		{
			NonlinearFilters.FastMedian(ref result, image, MedianRadius);
		}

		/// <summary>
		/// 8-bit input: converted to float, then filtered as above.
		/// </summary>
		public static void Median(ref float[,] result, byte[,] image)
		{
			float[,] asFloat = null;
			General.ToFloat(ref asFloat, image);
			NonlinearFilters.FastMedian(ref result, asFloat, MedianRadius);
		}

		const int MedianRadius = 1;
	}
}