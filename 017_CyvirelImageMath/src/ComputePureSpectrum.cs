using System;
using System.Collections.Generic;
using System.Linq;

using FenteRia;

namespace Cyvirel.ImageMath {
	/// <summary>
	/// <para>Class for decomposing Mixed spectra that are assumed to be the sum of several non mixed spectra.</para>
	/// </summary>
	public static class ComputePureSpectrum {
		/// <summary>
		/// <para>Compute the Non Mixed spectra that a Mixed one is assumed to be the linear combination of.
		/// It can optionally also compute an offset.</para>
		/// </summary>
		/// <param name="mixedSpectra">The Mixed spectra.</param>
		/// <param name="notMixedSpectra">The pure Non Mixed ones, the ones that the mixed spectra is compose of.</param>
		/// <param name="fitOffset">Compute an offset Y such that mixed spectra[i] = sum_k(notMixedSpectra[k]) + Y.
		/// If this is true, adds a constant offset term to the spectra regression fitting model.</param>
		/// <param name="errorScaler">Affects allowable spectral fit error.</param>
		/// <returns>A pair of the leftover (unexplained) spectrum and the fitted spectrum, both scaled by the
		/// maximum of the mixed spectra.</returns>
		public static Pair<double[], double[]> Compute(double[] mixedSpectra, List<double[]> notMixedSpectra,
			bool fitOffset, double errorScaler) {
			// n is the channel count. Every pure spectrum and the offset column are indexed with
			// it, so all must have at least n entries.
			var n = mixedSpectra.Length;
			int K = notMixedSpectra.Count;

			// For each of the not mixed spectra, normalize its amplitude to 1.
			var normalizedNotMixedSpectra = new List<double[]>();
			// Each pure spectrum is scaled so its peak is 1, so the fitted concentrations are
			// relative weights rather than raw intensities. For example, [2, 4, 8] becomes [0.25,
			// 0.5, 1].
			foreach (var notMixedSpec in notMixedSpectra) {
				double[] notMixedSpecNormalized = null;
				NormalizeVectorToOne(notMixedSpec, out notMixedSpecNormalized);
				normalizedNotMixedSpectra.Add(notMixedSpecNormalized);
			}

			// The offset is modelled as one more all-ones component, so its fitted concentration
			// is the constant Y. K grows by one so the guess, the budget and the reconstruction
			// loop include it.
			if (fitOffset) {
				var offsetSpectrum = new double[n];
				offsetSpectrum.AssignAll(1d);
				normalizedNotMixedSpectra.Add(offsetSpectrum);
				K++;
			}

			// Normalize its amplitude to 1.
			double[] normalizedMixedSpectrum;
			// The mixed spectrum is also scaled to a peak of 1, and its original peak is kept. The
			// outputs are multiplied back by it, so they are in the caller's units.
			var mixedMax = NormalizeVectorToOne(mixedSpectra, out normalizedMixedSpectrum);

			// Crude initial guess at equal concentrations of (normalized) spectra.
			var initialGuess = new double[K];
			initialGuess.AssignAll(1d);

			// These lines find values for the concentrations of MOL spectra in each pixel 
			// that most accurately approximate the total detected spectrum of that pixel. 
			// The kernel function computes _CPSError for a guess function, 
			// and the optimization search reduces the error to produce the 
			// final concentration values. 

			Func<double[], double> simplexKernel = (conc) =>
				CPSError(normalizedMixedSpectrum, normalizedNotMixedSpectra,
						conc, errorScaler);

			// The evaluation budget grows with the number of components. For example, three pure
			// spectra plus an offset give K = 4 and a budget of 800 evaluations.
			var maxEvals = 200 * K;
			var simplexResult = NelderMeadSimplex.Optimize(initialGuess, 1e-8,
				maxEvals, simplexKernel, 0d);

			// Rescale the found concentrations.
			// compute the now-rescaled spectra to reconstruct the modeled data.
			var concentrations = simplexResult.Constants;
			var fitMatrix = new double[n];
			// The residual starts as a copy, so the normalized mixed spectrum that the kernel
			// closure reads is left unchanged.
			var PureErrorMatrix = (double[])normalizedMixedSpectrum.Clone();
			int k;
			for (k = 0; k < K; k++) {
				int i;
				for (i = 0; i < n; i++) {
					var concContrib = concentrations[k]
									  * normalizedNotMixedSpectra[k][i];
					PureErrorMatrix[i] -= concContrib;
					fitMatrix[i] += concContrib;
				}
			}

			// Set negative leftover wavelengths to zero
			for (k = 0; k < n; k++) {
				// Only the unexplained excess is reported. Channels where the fit overshoots the
				// measurement are clamped to 0 in the leftover but stay in fitMatrix.
				if (PureErrorMatrix[k] < 0) {
					PureErrorMatrix[k] = 0;
				}
			}

			// Scale everything by the actual spectral magnitude
			PureErrorMatrix.Transform<double>((v) => v * mixedMax);
			fitMatrix.Transform<double>((v) => v * mixedMax);
			return new Pair<double[], double[]>(PureErrorMatrix, fitMatrix);
		}

		/// <summary>
		/// The error is the cost the simplex minimizes. y holds one concentration per component, in
		/// the same order as autoSpectra.
		/// </summary>
		public static double CPSError(double[] mixedSpectra, List<double[]> autoSpectra, double[] y, double errorScaler) {
			if (autoSpectra.Count != y.Length)
				throw new ArgumentException("number of mixed component channels must equal number of y constants");
			var numSpectralChannels = mixedSpectra.Length;
			var numAutoSpectrum = autoSpectra.Count;

		    Double[] errorVector;
			Double innerSum;
			
			// fit holds the residual, measured minus modelled, for each channel.
			var fit = (double[]) mixedSpectra.Clone();
			for (int j = 0; j < numAutoSpectrum; j++)
				for (int i = 0; i < numSpectralChannels; i++)
					fit[i] = fit[i] - y[j] * autoSpectra[j][i];

			errorVector = new double[numSpectralChannels];

			for (int i = 0; i < numSpectralChannels; i++) {
				// The residual is divided by the square root of the measured value when it is positive,
				// so brighter channels tolerate larger absolute deviations. errorScaler multiplies every term,
				// which changes the weight of the residual relative to the 0.01 dead zone.
				errorVector[i] = errorScaler * fit[i] / (mixedSpectra[i] > 0 ? Math.Sqrt(mixedSpectra[i]) : 1d);
				// Scaled errors within 0.01 count as zero, so tiny residuals add no cost.
				if (Math.Abs(errorVector[i]) <= .01f) errorVector[i] = 0;
			}

			const double errScaleCrit = 1.0, errScaleMax = 600;
			innerSum = 0;
			for (int i = 0; i < numSpectralChannels; i++) {
				// The clamp keeps Exp finite. A value of -600 gives exp(600), about 3.8e260, which
				// is still below the double maximum.
				Double tempErr = Math.Max(errorVector[i], -errScaleMax);
				// Each squared error is weighted by exp(-e) + 1, so overshoot costs more than
				// undershoot. For example, e = 2 costs about 1.135 * 4 = 4.5, while e = -2 costs
				// about 8.39 * 4 = 33.6.
				innerSum += (Math.Exp(-errScaleCrit * tempErr) + 1) * (errorVector[i] * errorVector[i]);
			}

			return innerSum;
		}

		// Return the max value found in notNormalized, normalized is notNormalized/maxVal (all zeros if maxVal is not positive)
		public static double NormalizeVectorToOne(double[] notNormalized, out double[] normalized) {
			// Max throws on an empty array. The maximum is returned even when it is 0 or negative,
			// in which case the normalized result is all zeros.
			var max = notNormalized.Max();

			if (max > 0) {
				normalized = notNormalized.Select(v => v/max).ToArray();
			}
			else {
				normalized = new double[notNormalized.Length];
			}

			return max;
		}
	}
}
