/*
 * Provides static helpers for fluorescence reference calibration: choosing objectives and filter
 * pairs, building reference file paths under the hardware folder, and two numeric helpers for
 * focus sweeps and reference images.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;

namespace Scanner.Acquisition
{
	public static class ReferenceUtils
	{
		public static List<IObjectiveTunableFilterPair> MakeFLObjectiveTunableFilterPairsList(ISlideScanner scanner)
		{
			var objs = GetFLReferenceObjectives(scanner);

			var rslt = new List<IObjectiveTunableFilterPair>();
			foreach (var obj in objs)
			{
				// Every objective gets a pair built with false, and objectives above 4x also get
				// one built with true, so 4x and 20x objectives give three entries.
				rslt.Add(new FLObjectiveTunableFilterPair(obj, false));
				if (obj.NominalMag > 4)
					rslt.Add(new FLObjectiveTunableFilterPair(obj, true));
			}
			return rslt;
		}

		public static IEnumerable<Objective> GetFLReferenceObjectives(ISlideScanner scanner)
		{
			// Null and wide-field objectives are dropped, and the rest are sorted by ascending
			// nominal magnification.
			return scanner.ScopeInfo.Objectives.Where(e => e != null).Where(e => !HWAccess.IsWFOVObjective(e)).OrderBy(e => e.NominalMag).ToList();
		}

		public static IEnumerable<ExcitedFilterPair> GetFLReferenceFilters(IVectorizedSlideScanner scanner)
		{
			return HWAccess.GetFLImagingFilters(scanner).SelectMany(e => e.AllExcitedFilters());
		}

		public static string ShadingImageFolder { get { return Path.Combine(ConfigHelperBase.HardwareFolder, @"Reference"); } }

		public static string AssessmentImagePath(ExcitedFilterPair efp, Objective o, AcquisitionType type)
		{
			var efpStr = FileUtil.ReplaceInvalidPathCharacters(efp.IDString, "_");
			// The "Assessment_" argument is a separate path segment, so files sit in an
			// Assessment_ subfolder. For example, a 20x Takt acquisition ends in "_20XTAKT.tif",
			// with invalid ID characters replaced by "_".
			return Path.Combine(ShadingImageFolder, @"Assessment_", $"{efpStr}_{o.IntNominalMag()}X{(type == AcquisitionType.Takt ? "TAKT" : "")}.tif");
		}

		public static string ShadingInfoPath(ExcitedFilterPair efp, Objective obj, AcquisitionType acqType)
		{
			var takt = acqType == AcquisitionType.Takt ? "_TAKT" : string.Empty;
			var excitedBand = FileUtil.ReplaceInvalidPathCharacters(efp.ExcitedBand, "_");
			// These names use the excited band and the objective name rather than the full pair
			// ID, so pairs that share a band map to the same shading file.
			return Path.Combine(ShadingImageFolder, excitedBand + "_" + obj.Name + takt + ".DralarenShading");
		}

		public static AcqResolution ResolutionUnbinned(this Objective obj)
		{
			return new AcqResolution(obj.Name, obj.NominalMag, 1);
		}

		public static int StackFrameCount(this Range<double> sweepRange, double step)
		{
			var diffVal = (sweepRange.Max - sweepRange.Min);
			var stepVal = step;
			// Both ends are counted: Min 0, Max 10 and step 2.5 give 10 / 2.5 = 4, plus 1, which
			// is 5 frames. The rounding absorbs floating error in the division.
			return (int)Math.Round(diffVal / stepVal) + 1;
		}

		public static ushort CentralPatchIntensity(this ushort[,] image)
		{
			ushort[,] subImage = null;
			// The crop is a quarter of each dimension, centred on the image, so a 2048x2048 image
			// gives a 512x512 patch.
			Size cropSize = image.Size().DivideBy(4);
			// extract a quadrant with center at the center of the point spread
			var cropRect = new Rectangle(image.Rectangle().Center() - cropSize.DivideBy(2), cropSize);
			Extent.ExtractRegion(ref subImage, image, cropRect);

			ushort[] minMeanMax = null;
			Inspect.MinMeanMax(ref minMeanMax, subImage);
			// Index 1 holds the mean, so the result is the average intensity of the central patch.
			return minMeanMax[1];
		}
	}
}
