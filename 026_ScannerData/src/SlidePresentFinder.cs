/*
 * Judges whether a slide is present from a brightfield overview image. It compares the mean
 * intensity of plane 1 in a central region against two 250-micron strips at the image's left and
 * right edges, all limited to the same 5000 to 20000 micron Y band. A slide is reported when
 * either edge strip exceeds the centre mean by more than the relative threshold.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Scanner.Data
{
	public static class SlidePresentFinder
	{
		public static bool IsSlidePresent(this RgbImageWithExtent bfOverview)
		{
			RectangleD centerRegion = new RectangleD(SlidePresentFinder.kSlideMacroLengthRangeMicrons.Min, SlidePresentFinder.kSlideWidthRangeMicrons.Min, SlidePresentFinder.kSlideMacroLengthRangeMicrons.Max - SlidePresentFinder.kSlideMacroLengthRangeMicrons.Min, SlidePresentFinder.kSlideWidthRangeMicrons.Max - SlidePresentFinder.kSlideWidthRangeMicrons.Min);
			RectangleD extent = bfOverview.Extent;
			RectangleD leftEdgeRegion = new RectangleD(extent.Left, SlidePresentFinder.kSlideWidthRangeMicrons.Min, SlidePresentFinder.EdgeRegionWidthMicrons, SlidePresentFinder.kSlideWidthRangeMicrons.Max - SlidePresentFinder.kSlideWidthRangeMicrons.Min);
			extent = bfOverview.Extent;
			RectangleD rightEdgeRegion = new RectangleD(extent.Right - SlidePresentFinder.EdgeRegionWidthMicrons, SlidePresentFinder.kSlideWidthRangeMicrons.Min, SlidePresentFinder.EdgeRegionWidthMicrons, SlidePresentFinder.kSlideWidthRangeMicrons.Max - SlidePresentFinder.kSlideWidthRangeMicrons.Min);
			Rectangle imageBounds = new Rectangle(Point.Empty, bfOverview.ImageSizePixels);
			RectangleD[] regions = new RectangleD[]
			{
				centerRegion,
				leftEdgeRegion,
				rightEdgeRegion
			};
			byte[,] bwimage = bfOverview.MonoPlane(1).Image;
			IEnumerable<Rectangle> pixelRegions = regions.Select(delegate(RectangleD rr)
			{
				// Each micron rectangle becomes a pixel rectangle by mapping its corner and
				// dividing its size by the pixel size, floored, and is then clipped to the image
				// bounds.
				Point location = bfOverview.MapToPixel(rr.Location);
				SizeD size = rr.Size / bfOverview.PixelSizeMicrons;
				return new Rectangle(location, size.Floor.ToSize);
			}).Select((Rectangle r) => DrawingUtil.FitWithin(r, imageBounds));
			byte[,] workingBuffer = null;
			// workingBuffer is refilled for each region, and the area is read from it right after
			// extraction, so each mean divides by that region's own pixel count.
			List<double> means = (from r in pixelRegions
			select Inspect.PixelSum(Extent.ExtractRegion<byte>(ref workingBuffer, bwimage, r, BORDER.ZERO)) / DrawingUtil.Area(ArrayUtil.Size(workingBuffer))).ToList<double>();
			Log.TraceDebug("Center sample: {0}; top sample: {1}; bottom sample: {2}", new object[]
			{
				means[0],
				means[1],
				means[2]
			});
			// Example: a centre mean of 200 gives a threshold of 205. A centre mean of 250 would
			// give 256.25, so the cap of 254 keeps the test reachable for byte values.
			double threshold = Math.Min(254.0, SlidePresentFinder.kEdgeRelativeIntensityThreshold * means[0]);
			return means[1] > threshold || means[2] > threshold;
		}

		private static Range<double> kSlideMacroLengthRangeMicrons = new Range<double>(30000.0, 60000.0);

		private static Range<double> kSlideWidthRangeMicrons = new Range<double>(5000.0, 20000.0);

		private static double EdgeRegionWidthMicrons = 250.0;

		private static double kEdgeRelativeIntensityThreshold = 1.025;
	}
}
