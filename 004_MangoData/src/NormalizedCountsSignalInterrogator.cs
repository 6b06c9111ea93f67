/*
 * Adjusts the scaled interrogator's factors per frame. The gain factor is multiplied by the mean
 * of 1/(binning² × gain) over all frames, and the scale factors are the reciprocals of each
 * frame's ScaleFactor.
 */
using System;
using System.Linq;

namespace Mango.Data {
	public class NormalizedCountsSignalInterrogator : ScaledSignalInterrogator{
		protected override double GetGainFactor() {
			// E.g. binning 2 and gain 4 give 1/16.
			var avg = db.Frames.Average(a => {
				var bins = (float)Math.Pow(a.CameraSettings.Binning, 2);
				return 1.0 / (bins * a.CameraSettings.Gain);
			});
			return base.GetGainFactor() * avg;
		}

		protected override double[] GetNormalizedUnits()
		{
			// need to normalize per frame because we combined the frames with a different normalization factor. 
			var units = db.Frames.Select(a =>
				GetExposureFactor(a) *
				GetGainFactor(a) *
				a.NormalizedUnitsFactor).ToArray(); 

			return units;
		}

		protected override float[] GetScaleFactors()
		{
			float[] scaleFactors = db.Frames.Select(a =>
				(float)1 / a.ScaleFactor).ToArray();

			return scaleFactors;
		}
	}
}
