/*
 * Runs a one-spot autofocus. SetupForProcessing stores the target point, the one-sided Z range,
 * the imaging mode and the step size. ProcessImpl then uses them to gather sharpness readings
 * across the Z range, choose a focus reading and publish it through Reading. Setup has to come
 * before processing, because ProcessImpl reads only the stored fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;

namespace Scanner.Data
{
	public class SpotAutoFocuser : AutoFocusBase
	{
		public bool SaveImages
		{
			get
			{
				return this.m_saveImages;
			}
			set
			{
				this.m_saveImages = value;
			}
		}

		public IEnumerable<ushort[,]> FocusImages
		{
			get
			{
				return this.m_focusImages;
			}
		}

		public SpotAutoFocuser(AutoFocusBase.ITabulateSharpnesses sharpnessTaker) : base(sharpnessTaker, "Spot", "StarCenterArea")
		{
			this.SaveImages = false;
		}

		public AutoFocusBase.FocusReading Reading
		{
			get
			{
				return this.m_reading;
			}
		}

		private void SetReading(AutoFocusBase.FocusReading value)
		{
			this.m_reading = value;
		}

		public void SetupForProcessing(PointD_3D pWithOffset, double oneSidedRange, EImagingMode mode, double? stepSize = null)
		{
			this.m_ptD_obj = pWithOffset;
			this.m_rangeRadiusUm = oneSidedRange;
			this.m_mode = mode;
			// A null stepSize falls back to GetFocusStepSize, and the sharpness threshold is reset
			// to zero on every setup.
			this.m_stepSize = ((stepSize == null) ? this.GetFocusStepSize() : stepSize.Value);
			this.m_sharpnessThreshold = 0.0;
		}

		protected override void ProcessImpl()
		{
			this.SetReading(this.DoProcess(this.m_ptD_obj, this.m_rangeRadiusUm, this.m_mode, this.m_stepSize));
		}

		private AutoFocusBase.FocusReading DoProcess(PointD_3D ptD_obj, double rangeRadiusUm, EImagingMode mode, double stepSizeUm)
		{
			// Example: a Z of 100 with a radius of 20 gives a range of 80 to 120, scanned upward
			// from 80 in steps of stepSizeUm.
			Range<double> range = new Range<double>(ptD_obj.Z - rangeRadiusUm, ptD_obj.Z + rangeRadiusUm);
			int positiveOffsetCount = this.GetPositiveOffsetCount(range, stepSizeUm);
			// ToList enumerates the readings once, so logging and focus selection see the same
			// list.
			List<AutoFocusBase.SharpnessReading> readings = this.m_sharpnessTaker.GetSharpnessReadings(ptD_obj.XY, range.Min, stepSizeUm, positiveOffsetCount).ToList<AutoFocusBase.SharpnessReading>();
			if (Log.IsDebug)
			{
				this.LogSharpnessReadings(readings, range.Min, stepSizeUm);
			}
			AutoFocusBase.FocusReading focusReading = this.GetFocusReading(readings, mode, ptD_obj.XY, range, stepSizeUm);
			if (focusReading.SharpnessIsValid)
			{
				Log.TraceInformation("FINAL FOCUS POINT: Spot: {0} with sharpness {1:0.000}", new object[]
				{
					focusReading.Point,
					focusReading.Sharpness.NormalizedVariance
				});
			}
			else
			{
				// On failure, the logged point has the objective offset subtracted, matching the
				// objective head coordinates named in the message.
				PointD_3D summand = ptD_obj - DataUtilitiesBase.ObjectiveOffsetFromNominal(this.m_sharpnessTaker.ObjectiveName);
				Log.TraceInformation("FINAL FOCUS POINT: FAILED using spot at (objective head coordinates) {0}", new object[]
				{
					summand
				});
			}
			return focusReading;
		}

		private List<ushort[,]> m_focusImages = new List<ushort[,]>();

		private PointD_3D m_ptD_obj;

		private double m_rangeRadiusUm;

		private EImagingMode m_mode;

		private double m_stepSize;

		private bool m_saveImages;

		private AutoFocusBase.FocusReading m_reading;
	}
}
