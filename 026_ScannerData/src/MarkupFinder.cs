/*
 * Finds colored marker strokes in a brightfield RGB overview and turns them into a mask of the
 * area those strokes enclose. GetSharpieMarkup builds the stroke mask from per-pixel color spread,
 * or returns null when too little qualifies. GetSharpieInteriorMask takes that mask and a
 * coverslip mask of the same pixel size. It closes gaps in the strokes, labels the enclosed
 * regions and keeps only the large ones. The result is pasted back into a full-size image carrying
 * the coverslip extent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;

namespace Scanner.Data
{
	public static class MarkupFinder
	{
		/// <summary>
		/// Returns a 0/255-style thresholded mask of strongly colored pixels, or null when their
		/// count does not exceed the configured minimum area.
		/// </summary>
		public static MonoImageWithExtent<byte> GetSharpieMarkup(RgbImageWithExtent bfOverview)
		{
			var sharpieMinSignal = (byte)ConfigHelperBase.SharpieMinimumColorSignal;
			byte[,] dmax = null;
			byte[,] lc = bfOverview.Image.PixelwiseLightestPlane();
			byte[,] dc = bfOverview.Image.PixelwiseDarkestPlane();

			// Lightest minus darkest plane per pixel is near zero for gray tones and large for
			// saturated color, so dmax measures color signal.
			Combine.Subtract(ref dmax, lc, dc);
			// Converts the minimum stroke width from mm to pixels: 0.5 mm at 5 µm pixels gives 500
			// / 5 = 100. The opening then removes colored features narrower than this.
			int chopWidth = (int)Math.Round(ConfigHelperBase.SharpieMinimumWidthMM * 1000 / bfOverview.PixelSizeMicrons.Width);
			Morphology.Open(ref dmax, dmax, chopWidth);

			// mm² times 1e6 gives µm², divided by the µm² area of one pixel to give a pixel count.
			int minSharpieArea = (int)(ConfigHelperBase.SharpieMinimumAreaMM2 * Math.Pow(1000, 2) / bfOverview.PixelSizeMicrons.Area);

			// The test is strictly greater than, so exactly minSharpieArea qualifying pixels still
			// returns null.
			if (Inspect.PixelsAboveThresh(dmax, sharpieMinSignal) > minSharpieArea)
			{
				Segmentation.Threshold(ref dmax, dmax, sharpieMinSignal);
				Morphology.DiscDilation(ref dmax, dmax, 1);

				return new MonoImageWithExtent<byte>
				{
					Image = dmax,
					Extent = bfOverview.Extent
				};
			}

			return null;
		}

		//will return a mask with all of the sharpie mark closed, intersected with 
		//the coverslip mask
		public static MonoImageWithExtent<byte> GetSharpieInteriorMask(MonoImageWithExtent<byte> coverslipMask, byte[,] sharpieMask)
		{
			if (coverslipMask is null || sharpieMask is null)
			{
				return null;
			}

			var targetPixelSizeMicrons = 1000.0;
			var pixSizeMicrons = coverslipMask.PixelSizeMicrons;
			// Pixels per mm: 1000 µm over a 10 µm pixel width gives 100, so a 0.5 mm close
			// distance becomes closeBy = 50.
			double resampleFactor = targetPixelSizeMicrons / pixSizeMicrons.Width;

			int closeBy = (int)(ConfigHelperBase.SharpieCloseByMM * resampleFactor);

			byte[,] closedSharpie = null;
			if (ConfigHelperBase.SharpieInteriorBoundedByCoverslip)
			{
				if (coverslipMask.ImageSizePixels != sharpieMask.Size())
				{
					Log.TraceError(@"Coverslip mask size ({0})does not match Sharpie image mask size ({1}).", coverslipMask.ImageSizePixels, sharpieMask.Size());
					throw new Exception(@"Coverslip mask size does not match Sharpie image mask size.");
				}
				//crossing with coverslip mask first so the coverslip doesn't dominate when closing
				Combine.MaskImage(ref closedSharpie, coverslipMask.Image, sharpieMask);
				// Marks the coverslip perimeter, except within 2*closeBy+2 pixels of its outer
				// corners, so strokes can close against the coverslip edge.
				CloseBoundary(closedSharpie, coverslipMask, 2 * closeBy + 2);
			}
			else
			{
				General.Copy(ref closedSharpie, sharpieMask);
			}
			Rectangle markRect = Inspect.BoundingRect(closedSharpie);
			// The extra closeBy+1 margin leaves room for the inflate/deflate below to work without
			// touching the crop border.
			markRect.Inflate(closeBy + 1, closeBy + 1);

			byte[,] closedSub = null;
			Extent.ExtractRegion(ref closedSub, closedSharpie, markRect);
			Segmentation.Threshold(ref closedSub, closedSub, (byte)0);
			// Inflate followed by deflate by the same amount closes gaps up to about twice closeBy
			// between strokes.
			Morphology.MaskInflate(ref closedSub, closedSub, closeBy);
			Morphology.MaskDeflate(ref closedSub, closedSub, closeBy);

			ushort[,] regionNumbers = null;
			Segmentation.LabelImage(ref regionNumbers, closedSub);
			//0 pixel always corresponds to background, knowable if closedSubC is boundable by the coverslip or tube
			ushort background = regionNumbers[0, 0];
			byte[,] markInteriorSubC = null;
			Select.ExceptPixelValue(ref markInteriorSubC, regionNumbers, background);
			Combine.MaskImage(ref regionNumbers, regionNumbers, markInteriorSubC);
			// Keeps region labels other than the background label and clears pixels that lie on
			// the closed mark itself.
			Combine.MaskComplementImage(ref regionNumbers, regionNumbers, closedSub);

			// Receives the pixels-per-mm factor, which RemoveSampleRegions squares to turn mm²
			// into pixels.
			byte[,] markInteriorSub = RemoveSampleRegions(regionNumbers, resampleFactor);

			General.Clear(ref closedSharpie);
			// Pastes the cropped result back at the crop origin into a cleared full-size image, so
			// the returned mask aligns with the coverslip extent.
			Insert.Region(ref closedSharpie, markInteriorSub, markRect.Location);

			return new MonoImageWithExtent<byte>
			{
				Image = closedSharpie,
				Extent = coverslipMask.Extent
			};
		}

		/// <summary>
		/// Builds a mask of coverslip perimeter pixels lying at least closeBy from each perimeter
		/// point nearest a bounding-rectangle corner. It then takes the per-pixel greater of that
		/// mask and mask.
		/// </summary>
		static void CloseBoundary(byte[,] mask, MonoImageWithExtent<byte> coverslipMask, int closeBy)
		{
			//chop off larger regions that come in contact with the coverslip
			var coverslipPerimeterPoints = CoverslipMaskUtils.PerimeterPoints(coverslipMask.Image);
			var coverslipCorners = CoverslipMaskUtils.BoundingRectCorners(coverslipMask.Image);
			var coverslipOuterCorners = coverslipCorners.Select(corner => coverslipPerimeterPoints.NearestTo(corner)).ToArray();
			var cornerPoints = coverslipPerimeterPoints.Where(cp => coverslipOuterCorners.All(c => c.DistanceTo(cp) >= closeBy)).ToArray();
			//convert back to mask image format
			byte[,] cornerMask = null;
			General.MaskFromPixels(ref cornerMask, cornerPoints, coverslipMask.ImageSizePixels);
			Combine.GreaterOf(ref mask, mask, cornerMask);
		}

		/// <summary>
		/// Regions with at least the minimum area become 255 and smaller ones 0. At 100 pixels/mm,
		/// 2 mm² needs 2 * 100² = 20000 pixels.
		/// </summary>
		static byte[,] RemoveSampleRegions(ushort[,] regionNumbers, double pixSizeMicrons)
		{
			Dictionary<ushort, int> areaByNumber = null;
			Inspect.RegionSizes(ref areaByNumber, regionNumbers);

			int minSampleArea = (int)(ConfigHelperBase.SampleFindingMinAreaMM2 * Math.Pow(pixSizeMicrons, 2));
			Dictionary<ushort, byte> maskedNumbers = areaByNumber.Keys.ToDictionary(regionNumber => regionNumber, regionNumber => areaByNumber[regionNumber] >= minSampleArea ? (byte)255 : (byte)0);
			// Label 0 is forced to 0 even if RegionSizes reported it as large.
			maskedNumbers[0] = 0;

			byte[,] interiorsExcludingSamples = null;
			Transform.AssignLabelAttribute(ref interiorsExcludingSamples, regionNumbers, maskedNumbers);
			return interiorsExcludingSamples;
		}
	}
}
