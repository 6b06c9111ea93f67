/*
 * Measures field-of-view shading for one objective and excitation/filter pair, then saves it to
 * disk. MeasureShading moves to the nominal site shifted by the objective's offset and
 * auto-exposes. It runs a spot autofocus at a quarter of that exposure, then re-exposes at the
 * focused height. ProcessFFC captures images at several lists of pixel offsets through
 * TakeShadingImages and packs them with a dark offset into a ShadingInfo. The Ffc path uses
 * fluorescent reference captures, and every other type uses cube captures with an MSI tuning
 * state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using FenteRia;

using Mango.Data;
using Mango.Serialization;
using Scanner.Data;
using Cyvirel.ImageMath;
using System.Drawing;
using Dralaren.Acquisition;
using System.IO;

namespace Scanner.Acquisition
{
	public class AfShadingTaker : InstrumentTaskWithProgress
	{
		private readonly IVectorizedSlideScanner m_scanner;
		private readonly PointD_3D m_siteNominal;
		private readonly int m_slideIndex;
		/// <summary>
		/// Dark offset shared across the capture calls of one run. ProcessFFC clears it and
		/// TakeShadingImages sets it, so it must hold a value before ProcessFFC builds its result.
		/// </summary>
		private ushort? offset;

		private readonly Objective m_objective;
		private readonly ExcitedFilterPair m_efp;
		private readonly AcquisitionType m_type;
		private FLShadingCalculator.ShadingInfo m_shadingInfo;

		public int SlideIndex
		{
			get { return m_slideIndex; }
		}

		public FLShadingCalculator.ShadingInfo ShadingInfo
		{
			get { return m_shadingInfo; }
			private set { m_shadingInfo = value; }
		}

		public AfShadingTaker(IVectorizedSlideScanner scanner, PointD_3D siteNominal, int slideIndex, ExcitedFilterPair efp, Objective o, AcquisitionType type) : base(InstrumentTaskType.Internal, "CImg Scan", "Scanning 4x Images For Shading...")
		{
			m_scanner = scanner;
			m_slideIndex = slideIndex;
			m_objective = o;
			m_siteNominal = siteNominal;
			m_efp = efp;
			m_type = type;

		}

		/// <summary>
		/// Stores the result so callers can read ShadingInfo once the task has run.
		/// </summary>
		protected override void ProcessImpl()
		{
			this.ShadingInfo = MeasureShading();
		}

		public FLShadingCalculator.ShadingInfo MeasureShading()
		{
			FLShadingCalculator.ShadingInfo shadingInfo = null;
			FLShadingCalculator.ShadingInfo icmshadingInfo = null;


			this.offset = null;
			SpectralSegmentBasis rangeY,rangeZ, rangeX, rangeXX;
			PointD_3D center;
			// Objective-specific shift added to the nominal site so each objective images the same
			// spot.
			SizeD_3D addTranslationDistance = Scanner.Data.DataUtilitiesBase.ObjectiveOffsetFromNominal(m_objective.Name);

			FenteRia.Log.TraceDebug("Processing Fov Shading for {0}...", m_efp.ExcitedBand, m_objective.DisplayName);

			center = m_siteNominal + addTranslationDistance;
			m_scanner.MoveToXYZ(center);

			SizeD MPP = m_scanner.Get_MPP(m_objective.Name);

			if(m_type == AcquisitionType.Ffc)
			{
				this.FireStatusDetailsEvent("FFC(FL) Shading...");

				// The first exposure pass runs at the unfocused site.
				rangeZ = NormalShadingFlow(center, false, AcquisitionType.Ffc);

				// Focus runs at a quarter of the found exposure, for example 400 becomes 100.
				rangeY = rangeZ.ApplyExposureTime(0.25f * rangeZ.Exposure[0]);
				double z = ShadingHelper(center, rangeY, AcquisitionType.Ffc);

				// Keeps the site's XY and takes only the focused Z.
				PointD_3D cm = new PointD_3D(center.XY, z);
				// Exposure is measured again at the focused height, and that result drives the
				// captures.
				rangeY = NormalShadingFlow(cm, false, AcquisitionType.Ffc);
				shadingInfo = ProcessFFC(FLShadingCalculator.OffsetX, FLShadingCalculator.OffsetXShort, FLShadingCalculator.OffsetY, FLShadingCalculator.OffsetYShort, FLShadingCalculator.OffsetBaseAndCheck, m_objective, AcquisitionType.Ffc, cm, rangeY);
				SaveShading(shadingInfo, m_efp, m_objective, AcquisitionType.Ffc);

				return shadingInfo;
			}
			else
			{
				this.FireStatusDetailsEvent("FFC(FL) Shading...");			

				// The first MSI pass is limited to the home tuning state. The second pass at the
				// focused height uses all states, so auto-exposure can choose one.
				rangeZ = NormalShadingFlow(center, true, AcquisitionType.FlMsi);
				rangeY = rangeZ.ApplyExposureTime(0.25f * rangeZ.Exposure[0]);
				double z=ShadingHelper(center, rangeY, AcquisitionType.FlMsi);
				PointD_3D cm = new PointD_3D (center.XY, z);
				rangeY = NormalShadingFlow(cm, false, AcquisitionType.FlMsi);
				icmshadingInfo = ProcessFFC(FLShadingCalculator.OffsetX, FLShadingCalculator.OffsetXShort, FLShadingCalculator.OffsetY, FLShadingCalculator.OffsetYShort, FLShadingCalculator.OffsetBaseAndCheck, m_objective, AcquisitionType.FlMsi, cm, rangeY);
				SaveShading(icmshadingInfo, m_efp, m_objective, AcquisitionType.FlMsi);

				return icmshadingInfo;
			}
		}
		private FLShadingCalculator.ShadingInfo ProcessFFC(List<Size[]> offsetX, List<Size[]> offsetXShort, List<Size[]> offsetY, List<Size[]> offsetYShort, List<Size[]> offsetBaseAndCheck, Objective objective, AcquisitionType type, PointD_3D center, SpectralSegmentBasis range)
		{
			// Cleared so the FFC path measures the dark offset from the first image of this run.
			this.offset = null;
			this.FireStatusDetailsEvent("Processing X...");
			List<Pair<ushort[,], Size>[]> promiseX = TakeShadingImages(offsetX, objective, range, center, type);
			IEnumerable<FLShadingCalculator.ImageOffsetPair<ushort>> xs = ConvertManagedPromiseListToProcessedResults(promiseX, size => size.Width);

			this.FireStatusDetailsEvent("Processing Y...");
			IEnumerable<FLShadingCalculator.ImageOffsetPair<ushort>> ys = ConvertManagedPromiseListToProcessedResults(TakeShadingImages(offsetY, objective, range, center, type), size => size.Height);
			this.FireStatusDetailsEvent("Processing XShort...");
			// Reference is the element just before the middle, for example index 4 of 10. With
			// fewer than two X images the index is -1 and ElementAt throws.
			FLShadingCalculator.ImageOffsetPair<ushort> xShortReference = xs.ElementAt(xs.Count()/2 - 1);
			// Each short-offset image is flattened out of its group and paired with the X
			// reference, keeping only its width offset.
			IEnumerable<FLShadingCalculator.ImageOffsetPair<ushort>[]> xShorts = TakeShadingImages(offsetXShort, objective, range, center, type).SelectMany(z => z).Select(pr => new[] { xShortReference, new FLShadingCalculator.ImageOffsetPair<ushort>(pr.First, pr.Second.Width) });
			FLShadingCalculator.ImageOffsetPair<ushort> yShortReference = ys.ElementAt(ys.Count()/2 - 1);
			// Same pairing as the X shorts, but against the Y reference and using height offsets.
			IEnumerable<FLShadingCalculator.ImageOffsetPair<ushort>[]> yShorts = TakeShadingImages(offsetYShort, objective, range, center, type).SelectMany(z => z).Select(imgAndSize => new[] { yShortReference, new FLShadingCalculator.ImageOffsetPair<ushort>(imgAndSize.First, imgAndSize.Second.Height) });

			this.FireStatusDetailsEvent("Processing BaseAndCheck...");
			IEnumerable<Pair<ushort[,], Size>> imagesAndOffsets = TakeShadingImages(offsetBaseAndCheck, objective, range, center, type).SelectMany(z => z);

			// Value throws if no capture set the dark offset, which happens when every offset list
			// is empty.
			return new FLShadingCalculator.ShadingInfo(xs, ys, xShorts, yShorts, imagesAndOffsets, this.offset.Value);
		}

		private void SaveShading(FLShadingCalculator.ShadingInfo result, ExcitedFilterPair efp, Objective objective, AcquisitionType type)
		{
			string path = ReferenceUtils.ShadingInfoPath(efp, objective, type);
			// Creates the target folder first so serialization does not fail on a missing
			// directory.
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// The label string is written with the data to tag its format.
			Serializer.SerializeToFile(path, result, "Shading Info v1.3.0");
		}

		/// <summary>
		/// Runs a spot autofocus with a sharpness tabulator that matches the acquisition type, and
		/// returns the Z of the best reading.
		/// </summary>
		private double ShadingHelper(PointD_3D ptD, SpectralSegmentBasis bS1, AcquisitionType type)
		{
			Protocol p = new Protocol ("SampleLoc", EImagingMode.White, new AcqResolution(m_objective), new AcqResolution(m_objective));
			AutoFocusBase.ITabulateSharpnesses st = null;
			if (type == AcquisitionType.Ffc)
			{
				st = new SharpnessTabulatorFL (m_scanner, p, bS1);
			} 
			else  
			{
				st = new SharpnessTabulatorMsiFL(m_scanner, p, bS1);
			}

			SpotAutoFocuser si = new SpotAutoFocuser (st);
			
			// Objectives above 10x nominal get 4.0 and the rest get 10, so a 20x gives 4.0 and a
			// 10x gives 10.
			double mag = m_objective.NominalMag > 10 ? 4.0 : 10;
			si.SetupForProcessing(ptD, 60.0, EImagingMode.White, mag);
			// Honors the task's cancel token while focusing.
			si.Process(this.m_cancelToken, 20);

			var sharp = si.Reading;

			return sharp.Point.Z;
		}

		/// <summary>
		/// Builds the spectral rules for the filter pair, moves to the point and auto-exposes. It
		/// returns the rules with the exposure applied.
		/// </summary>
		private SpectralSegmentBasis NormalShadingFlow(PointD_3D ptD, bool homeStateOnly, AcquisitionType type)
		{
			AcqResolution resolution;
			SpectralSegmentRules rangeS;
			float f1,f2;

			Rectangle rr1 = Rectangle.Empty;

			resolution = new AcqResolution (m_objective);

			bool isMsi = (type == AcquisitionType.FlMsi);

			rangeS = new SpectralSegmentRules(m_efp, m_efp.DefaultMsiIndex(isMsi), isMsi);

			m_scanner.MoveToXYZ(ptD);

			if(type == AcquisitionType.Ffc)
			{
				// Start value and fallback for the exposure. If auto-exposure hits its exposure
				// limit, 1000 is kept, and any other instrument error propagates.
				f1 = 1000f;
				try
				{
					f1 = m_scanner.AutoExposeFL(resolution, m_efp, rr1, f1, 0.0001,
					                            0.2);
				}
				catch (InstrumentException ie)
				{
					if (ie.ErrorCode != Dralaren.Acquisition.Instrument.ErrorCode.BAD_EXPOSURE_LIMIT)
						throw;
				}
				return rangeS.ApplyExposureTime(f1);
			}
			else
			{
				if (homeStateOnly)
				{
					rangeS = rangeS.HomeStateOnly();
				}
				f2 = 2000f;
				// Default state is index 1, or 0 when only one state exists, since Min(1, 0) is 0.
				// It is kept if auto-exposure hits its limit.
				int i = Math.Min(1, rangeS.TuningInfo.States.Length - 1);
				try
				{
					var result = m_scanner.AutoExposeFLMsi(resolution, rangeS, rr1, f2, 0.0001,
					                                       0.2);
					i = result.Second;
					f2 = result.First;
				}
				catch (InstrumentException ie)
				{
					if (ie.ErrorCode != Dralaren.Acquisition.Instrument.ErrorCode.BAD_EXPOSURE_LIMIT)
						throw;
				}
				// Narrows the rules to the single chosen tuning state.
				return rangeS.SubRange(i, 1).ApplyExposureTime(f2);
			}
		}

		/// <summary>
		/// Each group of pixel offsets becomes a group of captured images in the same order. Each
		/// image is paired with its pixel offset.
		/// </summary>
		private List<Pair<ushort[,], Size>[]> TakeShadingImages(List<Size[]> shadingOffsets, Objective objective, SpectralSegmentBasis mmrSpectralBands, PointD_3D center, AcquisitionType type)
		{
			var mpp = m_scanner.Get_MPP(objective.Name);
			var allResults = new List<Pair<ushort[,], Size>[]>();

			foreach (var offset in shadingOffsets)
			{
				// Stage position is the center minus the pixel offset scaled by the objective's
				// MPP.
				var mppOffsets = offset.Select(size => center - size * mpp).ToList();

				var offsetResults = new List<Pair<ushort[,], Size>>();
				// Cancellation is checked once per group, before its captures start.
				CancelIfRequested();

				if (type == AcquisitionType.Ffc)
				{
					// The first point's Y is passed as a single value, and each point's X and Z
					// are passed as pairs.
					var focusZ = mppOffsets[0].Y;
					var focusPtsInMM = mppOffsets.Select(offsetPt => new Pair<double, double>(offsetPt.X, offsetPt.Z)).ToList();

					var scanResults = m_scanner.TakeFluorescentReferences(focusZ, focusPtsInMM, objective.Name, mmrSpectralBands.ExcitedFilterPair, mmrSpectralBands.Exposure[0]);
					// Zip pairs results with pixel offsets in order and stops at the shorter
					// sequence.
					offsetResults = scanResults.Zip(offset, (tuple, size) =>
						{
							// Only the first image sets the dark offset. Later images, including
							// those in later groups, reuse it until ProcessFFC clears it.
							if (!this.offset.HasValue)
								this.offset = (ushort)ImageProcessingUtils.OffsetForShading<FilteredImageInfo<ExcitedFilterPair>>(tuple.Second);
							return new Pair<ushort[,], Size>(ImageProcessingUtils.GetManagedImage(new ImagePipelineInfo(tuple.First, tuple.Second.ImageSize, 0, this.offset.Value)), size);
						}).ToList();
				}
				else
				{
					var fccFL = m_scanner.TakeFLCubeReferences(mppOffsets, objective.Name, mmrSpectralBands, mmrSpectralBands.Exposure[0]);
					offsetResults = fccFL.Zip(offset, (tuple, size) =>
						{
							// The cube path sets the offset on every image, so the last image's
							// value is the one kept.
							this.offset = (ushort)ImageProcessingUtils.OffsetForShading<ICubeInfo>(tuple.Info);
							ushort[,] img = null;
							// Only plane 0 of each cube is kept as the shading image.
							General.ExtractPlane(ref img, (ushort[,,])tuple.Data, 0);
							return new Pair<ushort[,], Size>(img, size);
						}).ToList();
				}

				allResults.Add(offsetResults.ToArray());
			}
			return allResults;
		}

		/// <summary>
		/// Flattens the groups and keeps one dimension of each offset through the selector. The
		/// result is lazy and is evaluated when enumerated.
		/// </summary>
		private IEnumerable<FLShadingCalculator.ImageOffsetPair<ushort>> ConvertManagedPromiseListToProcessedResults(IEnumerable<Pair<ushort[,], Size>[]> promises, Func<Size, int> selector)
		{
			return promises.SelectMany(z => z).Select(imgAndSize => new FLShadingCalculator.ImageOffsetPair<ushort>(imgAndSize.First, selector(imgAndSize.Second)));
		}

	}
}
