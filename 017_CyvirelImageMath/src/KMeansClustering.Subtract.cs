namespace Cyvirel.ImageMath {
	public partial class KMeansClustering {
		/// <summary>
		/// Element-wise a - b; the vectors must be the same length.
		/// </summary>
		private static double[] Subtract(double[] a, double[] b) {
			InteropUtils.ValidateVectorLengthsMatch(a, b, "a", "b", "Subtract");
			var result = new double[a.Length];
			for (int i = 0; i < a.Length; ++i)
				result[i] = a[i] - b[i];
			return result;
		}
	}
}
