/*
 * Wraps native linear-algebra routines for float and double arrays. Each public method validates
 * its inputs and its ref output array through InteropUtils and Impl.Util, pins the managed arrays
 * with fixed, and passes raw pointers plus dimensions to the Cdecl imports below. Results are
 * written into the caller's ref array. The private VectorSum overloads turn a set of vectors into
 * their component-wise mean: they sum the vectors, then scale by one over the vector count.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath.Impl;
using FenteRia;

namespace Cyvirel.ImageMath
{
	/// <summary>
	/// Static methods for operations from linear algebra.
	/// </summary>
	public static partial class Algebra
	{
		#region DLL Imports
		/// <summary>
		/// Entry points in the native ImageMathNative library. They take only pointers and counts,
		/// so each caller must pin its arrays and pass sizes that fit those buffers.
		/// </summary>
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe int DotProductI(int* p0, int* p1, UInt32 length);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe float DotProductF(float* p0, float* p1, UInt32 length);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe double DotProductD(Double* p0, Double* p1, UInt32 length);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void ElementProduct(double* a0, double* a1, double* pResult, uint nTotElems);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void ElementProductF(float* a0, float* a1, float* pResult, uint nTotElems);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void NormalizeLengthF(float* p0, float* pResult, uint nTotElems, NormTypes norm);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void NormalizeLengthD(double* p0, double* pResult, uint nTotElems, NormTypes norm);

		/// <summary>
		/// As used here, pSum already holds a vector and the values at ap0 are added into it in
		/// place; nVecs gives how many vectors of the given length are added.
		/// </summary>
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void VectorSumD(double* pSum, double* ap0, uint length, uint nVecs);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void VectorSumF(float* pSum, float* ap0, uint length, uint nVecs);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void AccumulateCovariance(double* pCovMat, double* pAMat, double* pMeanVec, uint maxColRow, uint nCols, uint nRows);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void EigenStatesAndValues(double* pCov, double* pEVal, double* pEVec, uint nMembers);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void PseudoInvertD(double* pMat, double* pWrk, int n, int lda);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void PseudoInvertF(float* pMat, float* pWrk, int n, int lda);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void MatrixMultiplyF(float* pM0, float* pM1, float* pResult,
			uint nRowsM0, uint nColsM0, uint nColsM1);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void MatrixMultiplyD(double* pM0, double* pM1, double* pResult,
			uint nRowsM0, uint nColsM0, uint nColsM1);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void TransposeImageD(double* pResult, double* pIm, SizePI nxmIm, uint bytesPerRowResult);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void TransposeImageF(float* pResult, float* pIm, SizePI nxmIm, uint bytesPerRowResult);

		/// <summary>
		/// Overloaded on pointer type, so the float or double version is picked by the arguments'
		/// pointer type.
		/// </summary>
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void MatrixVectorMultiply(double* pM, double* pVin, double* pResult, UInt32 nCols, UInt32 nRows);
		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void MatrixVectorMultiply(float* pM, float* pVin, float* pOut, UInt32 nCols, UInt32 nRows);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void VectorMatrixMultiply(double* v, double* m, double* o, UInt32 nCols, UInt32 nRows);

		[DllImport("ImageMathNative", CallingConvention = CallingConvention.Cdecl)]
		private static extern unsafe void ImageMatrixMultiply(float* pM, float* pImage, float* pOut, UInt32 nRo, UInt32 nCols, UInt32 nRows);

		#endregion // DLL Imports

		/// <summary>
		/// Returns an nxn matrix with its main diagonal equal to <paramref name="members"/>; all other elements are zero.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="members"></param>
		/// <param name="diag"></param>

		public static void Diagonal<T>(ref T[,] diag, T[] members)
		{
			// The loop below writes only the diagonal, so the off-diagonal zeros depend on this n
			// x n array being cleared here.
			Impl.Util.ValidateOutArrayAndClear(ref diag, new Size(members.Length, members.Length));
			// Example: members {2, 5} gives the 2x2 matrix [[2, 0], [0, 5]].
			for (int i = 0; i < members.Length; i++)
			{
				diag[i, i] = members[i];
			}
		}

		#region Component-wise Vector Sum
		/// <summary>
		/// Calculates the sum of corresponding values in two arrays. 
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>

		public static unsafe void VectorSum(ref double[] sum, double[] a, double[] b)
		{
			// Prepares sum to match a before anything is written into it.
			Impl.Util.ValidateOutArray(ref sum, a, false);
			// Both lengths must match because the native call reads a.Length elements from b; a
			// shorter b would be read past its end.
			InteropUtils.ValidateVectorLengthsMatch(a, b, "Need same length a and b", "length of a", "length of b");
			
			// If the caller passes a itself as sum, the copy is skipped and the sum is computed in
			// place into a.
			if (a != sum)
			{
				// BlockCopy counts bytes, not elements; for example, four doubles are 32 bytes.
				Buffer.BlockCopy(a, 0, sum, 0, a.Length * sizeof(double));
			}
			// Taking &b[0] on a zero-length array throws IndexOutOfRangeException, so empty
			// vectors fail here.
			fixed (double* pb = &b[0], pr = &sum[0])
			{
				// Adds b into sum, which already holds a. With nVecs = 1, sum ends up holding a +
				// b.
				VectorSumD(pr, pb, (uint)a.Length, 1);
			}
		}

		/// <summary>
		/// Calculates the sum of corresponding values in two arrays. 
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>

		public static unsafe void VectorSum(ref float[] sum, float[] a, float[] b)
		{
			Impl.Util.ValidateOutArray(ref sum, a, false);
			InteropUtils.ValidateVectorLengthsMatch(a, b, "Need same length a and b", "length of a", "length of b");

			if (a != sum)
			{
				// Copying a into sum must come before the native call, because that call
				// accumulates into sum rather than overwriting it.
				Buffer.BlockCopy(a, 0, sum, 0, a.Length * sizeof(float));
			}

			fixed (float* pb = &b[0], pr = &sum[0])
			{
				VectorSumF(pr, pb, (uint)a.Length, 1);
			}
		}

		private static double[] VectorSum(double[][] a)
		{
			double[] sum = null;
			// Fills sum with the component-wise sum of the jagged rows in a.
			VectorSum(ref sum, a);
			// Dividing by the vector count turns the sum into a mean. Example: rows {1, 2} and {3,
			// 6} sum to {4, 8}, and with norm = 0.5 the result is {2, 4}.
			double norm = 1.0 / a.Length;
			return sum.Select(c => c * norm).ToArray();
		}

		private static double[] VectorSum(double[,] a)
		{
			double[] sum = null;
			// Fills sum from the rectangular array, treating each index of dimension 0 as one
			// vector.
			VectorSum(ref sum, a);
			// Dimension 0 gives the vector count, so a 4xN array scales each component by 0.25.
			double norm = 1.0 / a.GetLength(0);
			return sum.Select(c => c * norm).ToArray();
		}

		private static float[] VectorSum(float[][] a)
		{
			float[] sum = null;
			VectorSum(ref sum, a);
			// Single-precision version of the same mean: it sums, then scales by 1/count.
			float norm = 1.0F / a.Length;
			return sum.Select(c => c * norm).ToArray();
		}

		private static float[] VectorSum(float[,] a)
		{
			float[] sum = null;
			VectorSum(ref sum, a);
			// Same as the double version: the row count along dimension 0 sets the divisor.
			float norm = 1.0F / a.GetLength(0);
			return sum.Select(c => c * norm).ToArray();
		}
		#endregion Component-wise Vector Sum

		/// <summary>
		/// Transposes an array.
		/// </summary>
		/// <param name="transposed"></param>
		/// <param name="array"></param>

		public static unsafe void Transpose(ref float[,] transposed, float[,] array)
		{
			// The array must be non-null before its dimensions are read on the next line.
			InteropUtils.ValidateNotNull(array, "OutArray", "Not-null array");

			// The Size takes its width from the input's dimension 0 and its height from dimension
			// 1, so a 2x3 input gives Size(2, 3).
			Size result = new Size(array.GetLength(0), array.GetLength(1));
			// Makes sure transposed has the size derived above before it is pinned.
			Impl.Util.ValidateOutArray(ref transposed, result);

			// Both arrays stay pinned for the native call; an empty array would throw when &[0, 0]
			// is taken.
			fixed (float* pArray = &array[0, 0], pResult = &transposed[0, 0])
			{
				// Passes the input's dimensions as a SizePI, along with a final row argument of 1,
				// to the float transpose.
				TransposeImageF(pResult, pArray, InteropUtils.Size<float>(array), 1);
			}
		}

		/// <summary>
		/// Transposes an array.
		/// </summary>
		/// <param name="transposed"></param>
		/// <param name="array"></param>

		public static unsafe void Transpose(ref double[,] transposed, double[,] array)
		{
			InteropUtils.ValidateNotNull(array, "OutArray", "Not-null array");

			Size result = new Size(array.GetLength(0), array.GetLength(1));
			Impl.Util.ValidateOutArray(ref transposed, result);

			fixed (double* pArray = &array[0, 0], pResult = &transposed[0, 0])
			{
				// Double version of the same native transpose call, with the same arguments.
				TransposeImageD(pResult, pArray, InteropUtils.Size<double>(array), 1);
			}
		}
	} // static class Algebra
} // namespace Cyvirel.ImageMath
