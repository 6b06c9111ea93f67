using System;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath.Impl;

namespace Cyvirel.ImageMath
{
	// Wrappers over Algebra's native routines that Algebra itself, the clustering classes and other
	// parts call; each validates, pins and calls its native routine like the wrappers in Algebra.cs.
	public static partial class Algebra
	{
		/// <summary>
		/// sum[i] is the sum of vectors[k][i] over all vectors (all the same length).
		/// </summary>
		public static unsafe void VectorSum(ref double[] sum, double[][] vectors)
		{
			InteropUtils.ValidateNotEmpty(vectors, "vectors", "VectorSum");
			int length = vectors[0].Length;
			Util.ValidateOutArray(ref sum, length);
			Array.Clear(sum, 0, sum.Length);
			if (length == 0) return;
			fixed (double* pSum = &sum[0])
				foreach (var v in vectors)
				{
					InteropUtils.ValidateVectorLength(v, length, "vectors", "VectorSum");
					fixed (double* pV = &v[0])
						VectorSumD(pSum, pV, (uint)length, 1);
				}
		}

		/// <summary>
		/// sum[j] is the sum of column j over the rows of a (each row is one vector).
		/// </summary>
		public static unsafe void VectorSum(ref double[] sum, double[,] a)
		{
			InteropUtils.ValidateNotNull(a, "a", "VectorSum");
			int rows = a.GetLength(0), cols = a.GetLength(1);
			Util.ValidateOutArray(ref sum, cols);
			Array.Clear(sum, 0, sum.Length);
			if (a.Length == 0) return;
			fixed (double* pSum = &sum[0], pA = &a[0, 0])
				VectorSumD(pSum, pA, (uint)cols, (uint)rows);
		}

		public static unsafe double DotProduct(double[] a, double[] b)
		{
			InteropUtils.ValidateVectorLengthsMatch(a, b, "a", "b", "DotProduct");
			if (a.Length == 0) return 0;
			fixed (double* pA = &a[0], pB = &b[0])
				return DotProductD(pA, pB, (uint)a.Length);
		}

		/// <summary>
		/// result = m0 (r x n) times m1 (n x c), an r x c matrix.
		/// </summary>
		public static unsafe void MatrixMultiply(ref double[,] result, double[,] m0, double[,] m1)
		{
			InteropUtils.ValidateNotNull(m0, "m0", "MatrixMultiply");
			InteropUtils.ValidateNotNull(m1, "m1", "MatrixMultiply");
			int rows = m0.GetLength(0), inner = m0.GetLength(1), cols = m1.GetLength(1);
			if (m1.GetLength(0) != inner)
				throw new ArgumentException(string.Format("MatrixMultiply: {0} columns in m0 but {1} rows in m1", inner, m1.GetLength(0)));
			if (ReferenceEquals(result, m0) || ReferenceEquals(result, m1)) result = null;
			Util.ValidateOutArray(ref result, new Size(cols, rows));
			if (result.Length == 0) return;
			if (inner == 0) { Array.Clear(result, 0, result.Length); return; }
			fixed (double* p0 = &m0[0, 0], p1 = &m1[0, 0], pR = &result[0, 0])
				MatrixMultiplyD(p0, p1, pR, (uint)rows, (uint)inner, (uint)cols);
		}

		/// <summary>
		/// result = m (rows x cols) times v (cols long), a vector of rows entries.
		/// </summary>
		public static unsafe void MatrixVectorMultiply(ref double[] result, double[,] m, double[] v)
		{
			InteropUtils.ValidateNotNull(m, "m", "MatrixVectorMultiply");
			int rows = m.GetLength(0), cols = m.GetLength(1);
			InteropUtils.ValidateVectorLength(v, cols, "v", "MatrixVectorMultiply");
			if (ReferenceEquals(result, v)) result = null;
			Util.ValidateOutArray(ref result, rows);
			if (rows == 0) return;
			if (cols == 0) { Array.Clear(result, 0, result.Length); return; }
			fixed (double* pM = &m[0, 0], pV = &v[0], pR = &result[0])
				MatrixVectorMultiply(pM, pV, pR, (uint)cols, (uint)rows);
		}

		/// <summary>
		/// result[i] = a[i] * b[i].
		/// </summary>
		public static unsafe void ElementProduct(ref double[] result, double[] a, double[] b)
		{
			InteropUtils.ValidateVectorLengthsMatch(a, b, "a", "b", "ElementProduct");
			Util.ValidateOutArray(ref result, a.Length);
			if (a.Length == 0) return;
			fixed (double* pA = &a[0], pB = &b[0], pR = &result[0])
				ElementProduct(pA, pB, pR, (uint)a.Length);
		}

		/// <summary>
		/// result is a scaled to unit length in the given norm.
		/// </summary>
		public static unsafe void NormalizeLength(ref double[] result, double[] a, NormTypes norm = NormTypes.Euclidean)
		{
			InteropUtils.ValidateNotNull(a, "a", "NormalizeLength");
			Util.ValidateOutArray(ref result, a.Length);
			if (a.Length == 0) return;
			fixed (double* pA = &a[0], pR = &result[0])
				NormalizeLengthD(pA, pR, (uint)a.Length, norm);
		}

		/// <summary>
		/// sum[i] is the sum of vectors[k][i] over all vectors (all the same length).
		/// </summary>
		public static unsafe void VectorSum(ref float[] sum, float[][] vectors)
		{
			InteropUtils.ValidateNotEmpty(vectors, "vectors", "VectorSum");
			int length = vectors[0].Length;
			Util.ValidateOutArray(ref sum, length);
			Array.Clear(sum, 0, sum.Length);
			if (length == 0) return;
			fixed (float* pSum = &sum[0])
				foreach (var v in vectors)
				{
					InteropUtils.ValidateVectorLength(v, length, "vectors", "VectorSum");
					fixed (float* pV = &v[0])
						VectorSumF(pSum, pV, (uint)length, 1);
				}
		}

		/// <summary>
		/// sum[j] is the sum of column j over the rows of a (each row is one vector).
		/// </summary>
		public static unsafe void VectorSum(ref float[] sum, float[,] a)
		{
			InteropUtils.ValidateNotNull(a, "a", "VectorSum");
			int rows = a.GetLength(0), cols = a.GetLength(1);
			Util.ValidateOutArray(ref sum, cols);
			Array.Clear(sum, 0, sum.Length);
			if (a.Length == 0) return;
			fixed (float* pSum = &sum[0], pA = &a[0, 0])
				VectorSumF(pSum, pA, (uint)cols, (uint)rows);
		}

		public static unsafe float DotProduct(float[] a, float[] b)
		{
			InteropUtils.ValidateVectorLengthsMatch(a, b, "a", "b", "DotProduct");
			if (a.Length == 0) return 0;
			fixed (float* pA = &a[0], pB = &b[0])
				return DotProductF(pA, pB, (uint)a.Length);
		}

		/// <summary>
		/// result = m0 (r x n) times m1 (n x c), an r x c matrix.
		/// </summary>
		public static unsafe void MatrixMultiply(ref float[,] result, float[,] m0, float[,] m1)
		{
			InteropUtils.ValidateNotNull(m0, "m0", "MatrixMultiply");
			InteropUtils.ValidateNotNull(m1, "m1", "MatrixMultiply");
			int rows = m0.GetLength(0), inner = m0.GetLength(1), cols = m1.GetLength(1);
			if (m1.GetLength(0) != inner)
				throw new ArgumentException(string.Format("MatrixMultiply: {0} columns in m0 but {1} rows in m1", inner, m1.GetLength(0)));
			if (ReferenceEquals(result, m0) || ReferenceEquals(result, m1)) result = null;
			Util.ValidateOutArray(ref result, new Size(cols, rows));
			if (result.Length == 0) return;
			if (inner == 0) { Array.Clear(result, 0, result.Length); return; }
			fixed (float* p0 = &m0[0, 0], p1 = &m1[0, 0], pR = &result[0, 0])
				MatrixMultiplyF(p0, p1, pR, (uint)rows, (uint)inner, (uint)cols);
		}

		/// <summary>
		/// result[i] = a[i] * b[i].
		/// </summary>
		public static unsafe void ElementProduct(ref float[] result, float[] a, float[] b)
		{
			InteropUtils.ValidateVectorLengthsMatch(a, b, "a", "b", "ElementProduct");
			Util.ValidateOutArray(ref result, a.Length);
			if (a.Length == 0) return;
			fixed (float* pA = &a[0], pB = &b[0], pR = &result[0])
				ElementProductF(pA, pB, pR, (uint)a.Length);
		}

		/// <summary>
		/// result is a scaled to unit length in the given norm.
		/// </summary>
		public static unsafe void NormalizeLength(ref float[] result, float[] a, NormTypes norm = NormTypes.Euclidean)
		{
			InteropUtils.ValidateNotNull(a, "a", "NormalizeLength");
			Util.ValidateOutArray(ref result, a.Length);
			if (a.Length == 0) return;
			fixed (float* pA = &a[0], pR = &result[0])
				NormalizeLengthF(pA, pR, (uint)a.Length, norm);
		}

		public static unsafe int DotProduct(int[] a, int[] b)
		{
			InteropUtils.ValidateVectorLengthsMatch(a, b, "a", "b", "DotProduct");
			if (a.Length == 0) return 0;
			fixed (int* pA = &a[0], pB = &b[0])
				return DotProductI(pA, pB, (uint)a.Length);
		}

		/// <summary>
		/// Sample covariance (divided by n - 1, or by 1 for a single vector) of the vectors, each one
		/// observation of the same number of features; result is features x features.
		/// </summary>
		public static unsafe void Covariance(ref double[,] result, double[][] vectors)
		{
			InteropUtils.ValidateNotEmpty(vectors, "vectors", "Covariance");
			int nRows = vectors.Length, nCols = vectors[0].Length;
			var data = new double[nRows, nCols];
			for (int i = 0; i < nRows; ++i)
			{
				InteropUtils.ValidateVectorLength(vectors[i], nCols, "vectors", "Covariance");
				for (int j = 0; j < nCols; ++j)
					data[i, j] = vectors[i][j];
			}
			double[] mean = null;
			VectorSum(ref mean, data);
			for (int j = 0; j < nCols; ++j)
				mean[j] /= nRows;
			Util.ValidateOutArrayAndClear(ref result, new Size(nCols, nCols));
			if (nCols == 0) return;
			fixed (double* pCov = &result[0, 0], pData = &data[0, 0], pMean = &mean[0])
				AccumulateCovariance(pCov, pData, pMean, (uint)nCols, (uint)nCols, (uint)nRows);
			double norm = nRows > 1 ? nRows - 1 : 1;
			for (int i = 0; i < nCols; ++i)
				for (int j = 0; j < nCols; ++j)
					result[i, j] /= norm;
		}

		/// <summary>
		/// Eigenvectors (as columns of eigenVectors) and eigenvalues of the symmetric n x n matrix
		/// covariance.
		/// </summary>
		public static unsafe void EigenStatesAndValues(ref double[,] eigenVectors, ref double[] eigenValues, double[,] covariance)
		{
			InteropUtils.ValidateNotNull(covariance, "covariance", "EigenStatesAndValues");
			int n = covariance.GetLength(0);
			if (covariance.GetLength(1) != n) throw new ArgumentException("EigenStatesAndValues needs a square matrix.");
			Util.ValidateOutArray(ref eigenVectors, new Size(n, n));
			Util.ValidateOutArray(ref eigenValues, n);
			if (n == 0) return;
			// The native routine may work in place on the matrix, so it gets a copy.
			var cov = (double[,])covariance.Clone();
			fixed (double* pCov = &cov[0, 0], pVal = &eigenValues[0], pVec = &eigenVectors[0, 0])
				EigenStatesAndValues(pCov, pVal, pVec, (uint)n);
		}

		/// <summary>
		/// Moore-Penrose pseudo-inverse of m (r x c), a c x r matrix. A square matrix is inverted by the
		/// native routine directly; otherwise the square product of m with its transpose is, and the
		/// result is (mT m)^-1 mT or mT (m mT)^-1.
		/// </summary>
		public static void PInvert(ref double[,] result, double[,] m)
		{
			InteropUtils.ValidateNotNull(m, "m", "PInvert");
			int r = m.GetLength(0), c = m.GetLength(1);
			if (r == c)
			{
				result = InvertSquare(m);
				return;
			}
			double[,] mT = null;
			Transpose(ref mT, m);
			double[,] square = null;
			double[,] inverse;
			if (r > c)
			{
				MatrixMultiply(ref square, mT, m);
				inverse = InvertSquare(square);
				double[,] product = null;
				MatrixMultiply(ref product, inverse, mT);
				result = product;
			}
			else
			{
				MatrixMultiply(ref square, m, mT);
				inverse = InvertSquare(square);
				double[,] product = null;
				MatrixMultiply(ref product, mT, inverse);
				result = product;
			}
		}

		static unsafe double[,] InvertSquare(double[,] m)
		{
			int n = m.GetLength(0);
			var inv = (double[,])m.Clone();
			if (n == 0) return inv;
			var work = new double[2 * n * n + 2 * n];
			fixed (double* pInv = &inv[0, 0], pWork = &work[0])
				PseudoInvertD(pInv, pWork, n, n);
			return inv;
		}
	}
}