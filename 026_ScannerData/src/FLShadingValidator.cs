/*
 * Measures how uneven a shading correction is by comparing overlapping windows of a base image and
 * several check images, each first normalized against a component image and a dark signal.
 * NonUniformity validates the inputs and sizes a window from the base image. It then builds one
 * base/check rectangle pair per check image from their relative positions and optionally registers
 * each pair to a clamped offset. Finally it blurs, divides and pastes each ratio into one quadrant
 * of a 2x2 output. CreateStripPairs and AssessStripNonUniformity form a second path that reads
 * inner and outer profiles along the central seams of a quadrant image and reduces them to two
 * worst-case values below 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data; // for ImageOperations
using ImageMath = Cyvirel.ImageMath;

namespace Scanner.Data
{
    /// <summary>
    /// Operations and methods for estimating shading error, to assess shading calculations.
    /// </summary>
    public static class FLShadingValidator
    {
        /// <summary>
        /// Returns a 2x2-quadrant image of check/base ratios. blurRadius becomes the Gaussian sigma
        /// and stripWidth only sets the smallest allowed window; with register false every shift is
        /// zero, so each check window is compared at its nominal position.
        /// </summary>
        public static ushort[,] NonUniformity(this FLShadingCalculator.ShadingInfo shadingData, ushort[,] compIm, float compFullScale,
            int blurRadius = 8, int stripWidth = 8, bool register = true, int maxShift = 3)
        {
            // Validation runs first because every later step indexes BaseImage.First and
            // CheckImages without its own null checks.
            CheckComponentShadingInfo(shadingData, compIm);
            // The cast truncates compFullScale to a ushort, so 4095.9 becomes 4095.
            var compImProc = ReadyForBaseComparison(shadingData.BaseImage, shadingData.DarkSignal, new Pair<ushort[,], ushort>(compIm, (ushort)compFullScale));
            // Each check image is normalized with the same component image, dark signal and full
            // scale as the base, so base and check values share one scale before they are divided.
            var checkProc = shadingData.CheckImages.Select(a => ReadyForBaseComparison(a, shadingData.DarkSignal, new Pair<ushort[,], ushort>(compIm, (ushort)compFullScale))).ToArray();

            // The returned Size is the registration window, not a shift; it is what
            // CreateRegistrationParameters receives as maxShift.
            var versionSpecificParams = ReconcileVersions(shadingData, maxShift, stripWidth);
            var regParams = CreateRegistrationParameters(shadingData, versionSpecificParams);
            // Shifts come back in the same order as checkProc and are indexed by that order in
            // FlyingSquares.
            var inversePerPixelShifts = register ? CalculateRegistrationShifts(compImProc, checkProc, regParams, maxShift) :
                checkProc.Select(a => new SizeD()).ToArray();
            return FlyingSquares(compImProc, checkProc, regParams, inversePerPixelShifts, blurRadius);
        }

        /// <summary>
        /// Rejects a missing shading set, any missing image, check images whose size differs from
        /// the base, and a component image whose size is not the same whole multiple of the shading
        /// size in both axes.
        /// </summary>
        private static void CheckComponentShadingInfo(FLShadingCalculator.ShadingInfo shadingData, ushort[,] compIm)
        {
            if (shadingData == null)
                throw new ArgumentNullException(nameof(shadingData));
            if (shadingData.BaseImage.First == null || shadingData.CheckImages == null || shadingData.CheckImages.Any(a => a.First == null))
                throw new ArgumentNullException("Shading calculations to validate are incomplete");
            var checkSize = ArrayUtil.Size(shadingData.BaseImage.First);
            if (shadingData.CheckImages.Any(a => ArrayUtil.Size(a.First) != checkSize))
                throw new ArgumentException("Shading calculations to validate have different image sizes");
            if (compIm == null)
                throw new ArgumentNullException(nameof(compIm));
            var compSize = ArrayUtil.Size(compIm);
            // For a 400x400 component image over 100x100 shading images the ratio is 4x4 and
            // passes; 400x300 gives unequal ratios and is rejected.
            var ratio = compSize.DivideBy(checkSize);
            if (ratio.Width != ratio.Height)
                throw new ArgumentException("Component image has different aspect ratio from shading images");
            // DivideBy and DivideUp agree only when nothing is left over, so both component
            // dimensions must divide exactly by the ratio.
            if (compSize.DivideBy(ratio.Width) != compSize.DivideUp(ratio.Width)) // images must be scaled exact multiples
                throw new ArgumentException("Component image must be whole-number multiple of shading images");
        }

        /// <summary>
        /// The window is half of what remains after taking maxShift off each dimension, with
        /// truncating division: a 100x100 base with maxShift 3 gives 97/2 = 48, i.e. 48x48, which
        /// passes for any stripWidth up to 48.
        /// </summary>
        private static Size ReconcileVersions(FLShadingCalculator.ShadingInfo shadingData, int maxShift, int stripWidth)
        {
            var diff = (ArrayUtil.Size(shadingData.BaseImage.First) - new Size(maxShift, maxShift)).DivideBy(2);
            if (diff.Height < stripWidth ||
                diff.Width < stripWidth)
                throw new ArgumentException("Too-small image has too small of a subarray");
            return diff;
        }

        // Subtract dark signal (somehow scaled appropriately)
        private static ushort[,] ReadyForBaseComparison(Pair<ushort[,], Size> pair, ushort darkSignal, Pair<ushort[,], ushort> compImAndScale)
        {
            // compProc starts null and is filled through ref by NormalizeWithOffset; pair.Second,
            // the image position, is not used here.
            ushort[,] compProc = null;
            ImageMath.Combine.NormalizeWithOffset(ref compProc, pair.First, darkSignal, compImAndScale.First, compImAndScale.Second);
            return compProc;
        }

        /// <summary>
        /// Picks a window that corresponds to part of one of the images like smaller input image
        /// </summary>
        private static Pair<Rectangle, Rectangle>[] CreateRegistrationParameters(FLShadingCalculator.ShadingInfo shadingData, Size maxShift)
        {
            // One entry is filled per check image in CheckImages order; FlyingSquares reads them
            // by the same index.
            Pair<Rectangle, Rectangle>[] forRegistration = new Pair<Rectangle, Rectangle>[4];
            var regSize = ArrayUtil.Size(shadingData.BaseImage.First);
            var zero = new Rectangle(Point.Empty, regSize);

            // "Register" creates a "sliding window" that corresponds
            // to part of the smaller image that can be compared pixel-to-pixel
            // over some restricted shift
            for (int ii = 0; ii < shadingData.CheckImages.Length; ii++)
            {
                // difSize is this check image's position minus the base's; its signs pick the side
                // where the window starts, and its full value maps that window back into base
                // coordinates.
                var difSize = shadingData.CheckImages[ii].Second - shadingData.BaseImage.Second;
                // The window starts one whole image width or height away in the direction of each
                // sign: difSize (+10, 0) on a 100x100 base starts it at (100, 0), and a zero
                // component leaves that axis at 0.
                var other = new Rectangle(new Point(new Size(Math.Sign(difSize.Width) * regSize.Width, Math.Sign(difSize.Height) * regSize.Height)), maxShift);
                // otherGuide is the rectangle later cut from the check image, so it must lie
                // inside the image frame.
                var otherGuide = other.FitWithin(zero);  // corresponds to subarray of one of the images
                // Subtracting difSize moves the same window by the displacement between the two
                // images, giving the rectangle cut from the base.
                var baseGuide = new Rectangle(otherGuide.Location - difSize, maxShift); // sliding window
                forRegistration[ii] = new Pair<Rectangle, Rectangle>(baseGuide, otherGuide);
            }
            return forRegistration;
        }

        /// <summary>
        /// For each check image, cuts the base window (First) and the check window (Second),
        /// padding with a constant border where a rectangle leaves its image. It then finds the
        /// best offset between the two cuts and keeps it within plus or minus maxShift on each
        /// axis.
        /// </summary>
        private static SizeD[] CalculateRegistrationShifts(ushort[,] compProc, ushort[][,] checkProc, Pair<Rectangle, Rectangle>[] forRegistration, int maxShift)
        {
            int ii;
            List<SizeD> regOffsets = new List<SizeD>();
            // With maxShift 3 this is the rectangle from (-3, -3) spanning 6x6, and FitWithin
            // keeps every found offset inside it.
            RectangleD offsetLimits = new RectangleD(-maxShift, -maxShift, 2 * maxShift, 2 * maxShift);

            for (ii = 0; ii < checkProc.Length; ii++)
            {
                ushort[,] extComp = null; // sliding window
                ushort[,] extCheck = null; // other shading image
                Extent.ExtractRegion(ref extComp, compProc, forRegistration[ii].First, BORDER.CONSTANT);
                Extent.ExtractRegion(ref extCheck, checkProc[ii], forRegistration[ii].Second, BORDER.CONSTANT);
                var bestOffset = Mango.Data.ImageOperations.FindBestOffset(extComp, extCheck, 0.0001, 0.125, false);
                var offset = bestOffset.First.ToPointD.FitWithin(offsetLimits);
                regOffsets.Add(offset.ToSizeD);
            }

            return regOffsets.ToArray();
        }

        /// <summary>
        /// The output is twice the first window size in each axis, one quadrant per check image;
        /// every window shares that size because all come from the single Size made by
        /// ReconcileVersions.
        /// </summary>
        private static ushort[,] FlyingSquares(ushort[,] baseImage, ushort[][,] checkImages, Pair<Rectangle, Rectangle>[] forRegistration, SizeD[] inversePerPixelShifts, float sigma)
        {
            var sideLen = forRegistration[0].First.Size;
            var fullLen = sideLen.MultiplyBy(2);
            ushort[,] finalImage = new ushort[fullLen.Height, fullLen.Width];

            ushort[,] buff = null;
            float[,] baseFloat = null, check = null;
            const ushort amplitude = 3211;
            // The half-width is three sigma capped at 25: blurRadius 8 gives 24, and a sigma of 9
            // gives 25.
            int halfWidth = Math.Min(25, (int)(3 * sigma));
            float[] gaussKernel = ImageMath.Transform.Gaussian1DKernel(sigma, halfWidth);

            for (int ii = 0; ii < checkImages.Length; ii++)
            {
                // ToSize keeps the whole-pixel part of the shift, and fractionalError is the
                // remainder; half of it is applied to each image in opposite directions, so both
                // are resampled equally and together cover the full sub-pixel shift.
                var offset = inversePerPixelShifts[ii].ToSize;
                var fractionalError = new SizeD(offset) - inversePerPixelShifts[ii];

                // REPLICATE extends edge pixels where the window leaves the image, unlike the
                // constant border used during registration.
                ImageMath.Extent.ExtractRegion(ref buff, baseImage, forRegistration[ii].First, BORDER.REPLICATE);
                ImageMath.General.ToFloat(ref baseFloat, buff);

                // Apply Gaussian smoothing
                baseFloat = GaussianBlurWithPadding(baseFloat, gaussKernel, fractionalError * -0.5);

                var extRegistrationOfSecond = forRegistration[ii].Second;

                // Check region must be marked by its offset from the region corresponding to the origin point of the base.
                extRegistrationOfSecond.Offset(new Point(offset)); // shifts in integer amount

                ImageMath.Extent.ExtractRegion(ref buff, checkImages[ii], extRegistrationOfSecond, BORDER.REPLICATE);
                ImageMath.General.ToFloat(ref check, buff);

                // Apply Gaussian smoothing
                check = GaussianBlurWithPadding(check, gaussKernel, fractionalError * 0.5);

                // Divide squares to find ratio
                ImageMath.Combine.Divide(ref check, check, baseFloat, 0f, 2f);
                // Put back on right-side-up numeric domain
                ImageMath.Transform.Scale(ref check, check, amplitude, 1f, 0.0f, 2 * amplitude);
                ImageMath.General.ToUInt16(ref buff, check);

                // Paste to quadrant
                Size quadrant = new Size(forRegistration[ii].Second.Location.DivideBy(sideLen)); // should be only 0 or 1 in any value

                var rasterLoc = new Point((new Size(1, 1) - quadrant).MultiplyBy(sideLen));
                Log.TraceDebug("Pasting size nonuniformity {{{0}}} at origin {{{1}}}.", ArrayUtil.Size(buff), rasterLoc);
                ImageMath.Insert.Region(ref finalImage, buff, rasterLoc);
            }
            return finalImage;
        }

        /// <summary>
        /// Pads by the full kernel length on every side, because Rectangle.Inflate grows both
        /// sides. It then applies the sub-pixel shift, convolves rows and columns with the same
        /// kernel, and crops the original size back out at (length, length), so the result lines up
        /// pixel for pixel with the input.
        /// </summary>
        private static float[,] GaussianBlurWithPadding(float[,] s, float[] gaussKernel, SizeD offset)
        {
            var extents = ArrayUtil.Rectangle(s);
            extents.Inflate(new Size(gaussKernel.Length, gaussKernel.Length));
            float[,] baseFloatBlur = null;
            ImageMath.Extent.ExtractRegion(ref baseFloatBlur, s, extents, BORDER.FILLED);

            // Shift before convolving.
            if (offset != SizeD.Empty)
                ImageMath.Transform.ShiftInPlace(baseFloatBlur, offset.Width, offset.Height);

            ImageMath.Transform.ConvolveImageWithKernel(ref baseFloatBlur, baseFloatBlur, gaussKernel, gaussKernel);
            var interior = new Rectangle(new Point(gaussKernel.Length, gaussKernel.Length), ArrayUtil.Size(s));
            float[,] floatBack = null;
            ImageMath.Extent.ExtractRegion(ref floatBack, baseFloatBlur, interior, BORDER.FILLED);
            return floatBack;
        }

        /// <param name="shadingQuad">A 2x2 image which proposes shading</param>
        /// <param name="shadingFullScale">Nominal full scale value for shading image</param>
        /// <param name="stripWidth">Width of strips to use for comparison.</param>
        public static Dictionary<StripID, StripPair> CreateStripPairs(ushort[,] shadingQuad, ushort shadingFullScale, int stripWidth)
        {
            Dictionary<StripID, StripPair> strips = new Dictionary<StripID, StripPair>();
            var fullSize = ArrayUtil.Size(shadingQuad).DivideBy(2);

            var northSize = new Size(stripWidth, fullSize.Height); // N, S
            var westSize = new Size(fullSize.Width, stripWidth); // W, E

            foreach (StripID id in Enum.GetValues(typeof(StripID)).Cast<StripID>())
            {
                strips[id] = new StripPair();
                Rectangle inner, outer;
                bool verticalSide;
                switch (id)
                {
                    // North: side is vertical.
                    case StripID.N:
                        inner = new Rectangle(new Point(fullSize.Width - stripWidth, 0), northSize);
                        outer = new Rectangle(new Point(fullSize.Width, 0), northSize);
                        verticalSide = true;
                        break;
                    // West: side is horizontal.
                    case StripID.W:
                        inner = new Rectangle(new Point(0, fullSize.Height), westSize);
                        outer = new Rectangle(new Point(0, fullSize.Height - stripWidth), westSize);
                        verticalSide = false;
                        break;
                    // South: side is vertical.
                    case StripID.S:
                        inner = new Rectangle(new Point(fullSize.Width, fullSize.Height), northSize);
                        outer = new Rectangle(new Point(fullSize.Width - stripWidth, fullSize.Height), northSize);
                        verticalSide = true;
                        break;
                    // East: side is horizontal.
                    case StripID.E:
                        inner = new Rectangle(new Point(fullSize.Width, fullSize.Height - stripWidth), westSize);
                        outer = new Rectangle(new Point(fullSize.Width, fullSize.Height), westSize);
                        verticalSide = false;
                        break;
                    default:
                        throw EnumUtils.UnrecognizedException(id, nameof(id));
                }
                double[] innerAvg = ExtractProfile(shadingQuad, shadingFullScale, inner, verticalSide);
                // Inner is recorded first, so in every StripPair index 0 is inner and index 1 is
                // outer.
                strips[id].RecordStrip(innerAvg);
                double[] outerAvg = ExtractProfile(shadingQuad, shadingFullScale, outer, verticalSide);
                strips[id].RecordStrip(outerAvg);
            }
            return strips;
        }

        /// <summary>
        /// Scales by 1/fullScale with 0 and 2 as bounds, so a pixel at full scale reads 1.0. It
        /// then averages across the strip's width to give one value per pixel along its length.
        /// </summary>
        private static double[] ExtractProfile(ushort[,] fullImage, ushort fullScale, Rectangle strip, bool verticalSide)
        {
            float[,] fltStrip = null;
            ushort[,] buffer = null;
            ImageMath.Extent.ExtractRegion(ref buffer, fullImage, strip, BORDER.CONSTANT);
            ImageMath.General.ToFloat(ref fltStrip, buffer);
            ImageMath.Transform.Scale(ref fltStrip, fltStrip, 1f, fullScale, 0f, 2f);
            double[] profile = null;
            double length;
            // Average Profiles
            if (verticalSide)
            {
                // A vertical strip is summed along each row, so each sum covers strip.Width pixels
                // and the profile has one entry per row.
                ImageMath.Inspect.RowSum(ref profile, fltStrip);
                length = strip.Width;
            }
            else
            {
                ImageMath.Inspect.ColumnSum(ref profile, fltStrip);
                length = strip.Height;
            }
            return profile.Select(a => a / length).ToArray();
        }

        /// <summary>
        /// Both ranges start at 1 to 1, so neither result exceeds 1 and an empty sequence returns
        /// (1, 1).
        /// </summary>
        public static Pair<double, double> AssessStripNonUniformity(this IEnumerable<StripPair> strips, int smoothPixels)
        {
            var areaRange = new Range<double>(1, 1); // plus/minus
            var ratioRange = new Range<double>(1, 1);

            foreach (var strip in strips)
            {
                var smoothRange = strip.GetStripRange(0, smoothPixels);
                areaRange.Merge(smoothRange);
                areaRange.Merge(strip.GetStripRange(1, smoothPixels));
                ratioRange.Merge(strip.GetStripRatioRange(smoothPixels));
            }
            // Each range is folded below 1 by taking the lower of its minimum and the reciprocal
            // of its maximum: 0.95 to 1.08 gives min(0.95, 0.926) = 0.926. The first value covers
            // strip levels and the second covers inner/outer ratios.
            return new Pair<double, double>(Math.Min(areaRange.Min, 1 / areaRange.Max), // symmetic about 1
                                            Math.Min(ratioRange.Min, 1 / ratioRange.Max));
        }

        /// <summary>
        /// Holds at most two equal-length profiles from one side, and every range it reports is
        /// taken after moving-average smoothing.
        /// </summary>
        public class StripPair
        {
            private List<double[]> signals = new List<double[]>();

            public StripPair()
            {
            }

            public void RecordStrip(double[] signal)
            {
                // Count > 1 rejects a third signal, and all checks run before Add, so a rejected
                // call leaves the list unchanged.
                if (signals.Count > 1)
                    throw new ArgumentException("Can only record up to two strips (inner and outer)");
                if (signal == null)
                    throw new ArgumentNullException(nameof(signal));
                if (signals.Count > 0 &&
                    signal.Length != signals[0].Length)
                    throw new ArgumentException("Strip signal lengths must be equal");

                signals.Add(signal);
            }

            public Range<double> GetStripRange(int index, int smoothPixels)
            {
                var data = signals[index];
                var smoothed = MovingAverageSmooth(data, smoothPixels);
                return new Range<double>(smoothed.Min(), smoothed.Max());
            }

            public Range<double> GetStripRatioRange(int smoothPixels)
            {
                if (signals.Count < 2)
                    throw new ArgumentException("Need to have two strips, not 1, to create ratios.");
                // Zip pairs inner with outer element by element; the lengths match because
                // RecordStrip enforces it.
                double[] ratio = signals[0].Zip(signals[1], (a, b) => a / b).ToArray();
                var smoothed = MovingAverageSmooth(ratio, smoothPixels);
                return new Range<double>(smoothed.Min(), smoothed.Max());
            }

            /// <summary>
            /// A centered moving average whose window shrinks at both ends instead of padding. With
            /// halfWidth = (smoothPixels-1)/2, an even width uses one pixel fewer and a width of 1
            /// returns the data unchanged.
            /// </summary>
            private double[] MovingAverageSmooth(double[] data, int smoothPixels)
            {
                double[] smoothed = new double[data.Length];
                // Clamping to the data length keeps data[ii + halfWidth] in the leading loop
                // inside the array.
                smoothPixels = Math.Min(smoothPixels, data.Length);
                int halfWidth = (smoothPixels - 1) / 2;
                // Preloading halfWidth values lets the leading loop add one value per step and
                // still produce centered averages.
                double runningSum = data.Take(halfWidth).Sum();
                int count = halfWidth;

                // Leading edge: the window grows
                for (int ii = 0; ii <= halfWidth; ii++)
                {
                    // With smoothPixels 5 (halfWidth 2), smoothed[0] averages data[0..2],
                    // smoothed[1] data[0..3] and smoothed[2] data[0..4].
                    runningSum += data[ii + halfWidth];
                    count++;
                    smoothed[ii] = runningSum / count;
                }

                // Interior: the full window slides
                for (int ii = halfWidth + 1; ii < data.Length - halfWidth; ii++)
                {
                    // count stays at 2*halfWidth+1 here, since one value enters on the right as
                    // one leaves on the left.
                    runningSum = runningSum + data[ii + halfWidth] - data[ii - halfWidth - 1];
                    smoothed[ii] = runningSum / count;
                }

                // Trailing edge: the window shrinks
                for (int ii = data.Length - halfWidth; ii < data.Length; ii++)
                {
                    // With halfWidth 2, smoothed[n-2] averages data[n-4..n-1] and smoothed[n-1]
                    // averages data[n-3..n-1].
                    runningSum -= data[ii - halfWidth - 1];
                    count--;
                    smoothed[ii] = runningSum / count;
                }
                return smoothed;
            }
        }

        /// <summary>
        /// CreateStripPairs visits the sides in this declaration order.
        /// </summary>
        public enum StripID { N, W, S, E }
    }
}
