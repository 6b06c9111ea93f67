namespace Cyvirel.ImageMath {
	/// <summary>
	/// Outcome of NelderMeadSimplex.Optimize: why it stopped, the best parameters found, the
	/// objective value there and how many evaluations the iterations took.
	/// </summary>
	public sealed class SimplexResult {
		public SimplexResult(SimplexTerminationReason terminationReason, double[] constants, double errorValue, int evaluationCount) {
			TerminationReason = terminationReason;
			Constants = constants;
			ErrorValue = errorValue;
			EvaluationCount = evaluationCount;
		}

		public SimplexTerminationReason TerminationReason { get; }
		public double[] Constants { get; }
		public double ErrorValue { get; }
		public int EvaluationCount { get; }
	}
}
