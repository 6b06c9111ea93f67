/*
 * Estimates a fluorescence shading map from images of the same tissue taken at stepped offsets
 * along X and along Y. CalculateShading matches images within each strip and averages their
 * blurred, dark-subtracted, registered ratios for each pair distance. ComputeShadingStrip then
 * refines a per-axis gain map from those ratios over a fixed 100 iterations and normalizes it by
 * its central line. CombineShading rescales the X and Y maps with each other's central lines,
 * averages them and can smooth the result. ShadingInfo carries the input images and dark level,
 * can bin them down in place, and both it and ImageOffsetPair serialize under version 1.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Mango.Data;
using FenteRia;
using Mango.Serialization;
using Cyvirel.ImageMath;


namespace Scanner.Data
{
    /// <summary>
    /// Fluorescent image shading calculator.  Shading is isolated from sets of images of the same tissue taken at known
    /// offsets: the ratio of each pair of overlapping images is accumulated and iteratively refined into a shading map.
    /// </summary>
    public static class FLShadingCalculator
    {
        /// <summary>
        /// Each preset property builds a new list on every read, so a caller can change what it
        /// gets without affecting later reads. OffsetX holds a single array of eight horizontal
        /// offsets, 240 apart, running from 840 down to -840.
        /// </summary>
        public static List<Size[]> OffsetX => new List<Size[]>
        {
            new Size[] {new Size(840, 0), new Size(600, 0), new Size(360, 0),
            new Size(120, 0), new Size(-120, 0), new Size(-360, 0),
            new Size(-600, 0), new Size(-840, 0)}
        };
        /// <summary>
        /// Two horizontal offsets 99 apart, held together in one array.
        /// </summary>
        public static List<Size[]> OffsetXShort => new List<Size[]> {
            new Size[] {new Size(109, 0), new Size(10, 0)}
        };
        /// <summary>
        /// Six vertical offsets 240 apart, each in its own one-element array, unlike OffsetX, which
        /// groups all eight in one array.
        /// </summary>
        public static List<Size[]> OffsetY => new List<Size[]>{
            new Size[] {new Size(0, 600)},
            new Size[] {new Size(0, 360)},
            new Size[] {new Size(0, 120)},
            new Size[] {new Size(0, -120)},
            new Size[] {new Size(0, -360)},
            new Size[] {new Size(0,- 600)}
        };
        /// <summary>
        /// Vertical offsets 108 and 10, again one per array.
        /// </summary>
        public static List<Size[]> OffsetYShort => new List<Size[]> {
            new Size[] {new Size(0, 108)},
            new Size[] {new Size(0, 10)}
        };
        /// <summary>
        /// A zero offset on its own, then two arrays that each hold a pair of diagonal offsets
        /// mirrored in X.
        /// </summary>
        public static List<Size[]> OffsetBaseAndCheck => new List<Size[]>
        {
            new Size[] {Size.Empty},
            new Size[] {new Size(480, 360), new Size(-480, 360)},
            new Size[] {new Size(480, -360), new Size(-480, -360)}
        };

        /// <summary> Suggested shading scale factor to leave the image able to fill most if not all of a brightness scale, but still have room to spare for images that don't match. </summary>
        public const ushort SuggestedShadingFullScale = 3211;


        /// <summary>
        /// Calculates a shading two-dimensional array from the sets of images scanned at different offsets
        /// </summary>
        /// <param name="dataset">Images to combine in the calculation.  Note: <see cref="ShadingInfo.ApplyBinning(int)"/></param>
        /// <param name="ratioSmooth">Standard deviation to smooth the individual ratios</param>
        /// <param name="finalSmooth">Standard deviation to smooth the final sum</param>
        public static float[,] CalculateShading(ShadingInfo dataset, float ratioSmooth, float finalSmooth)
        {
            // compute X strips
            int numX = dataset.XStrip.Length / 2;
            // Pair distances 1 up to half the strip length are matched. For eight images that is
            // distances 1 to 4, giving four averaged ratio images.
            var xMatches = CalculateShadingForMatchedImageStrip(
                dataset.XStrip, ratioSmooth, MatchKind.X, numX, dataset.DarkSignal);
            // Each short strip adds only its distance-1 ratio, appended after the long-strip
            // ratios. ComputeShadingStrip treats every entry alike and uses the offset stored with
            // it.
            foreach (var set in dataset.XShortStrips)
                xMatches.Add(CalculateShadingForMatchedImageStrip(set, ratioSmooth, MatchKind.X, 1, dataset.DarkSignal)[0]);

            // Y is handled the same way as X, with the shift along rows instead of columns.
            int numY = dataset.YStrip.Length / 2;
            var yMatches = CalculateShadingForMatchedImageStrip(
                dataset.YStrip, ratioSmooth, MatchKind.Y, numY, dataset.DarkSignal);
            foreach (var set in dataset.YShortStrips)
                yMatches.Add(CalculateShadingForMatchedImageStrip(set, ratioSmooth, MatchKind.Y, 1, dataset.DarkSignal)[0]);
            // Both axis maps are solved at the size of the first X strip image. Every strip image
            // must therefore share that size for the ratio and gain regions to line up.
            var imageSize = dataset.ImageSize;
            var xSum = ComputeShadingStrip(xMatches.ToArray(), imageSize, MatchKind.X);
            var ySum = ComputeShadingStrip(yMatches.ToArray(), imageSize, MatchKind.Y);
            // xSum is passed as columnSum and ySum as rowSum.
            return CombineShading(xSum, ySum, finalSmooth);
        }

        /// <summary>
        /// Constructs a shading calculation for a strip of similar images at different offsets
        /// </summary>
        /// <param name="ratioSmooth">standard deviation smoothing for each ratio view</param>
        /// <param name="kind">are images separated along X or Y?</param>
        /// <param name="numToMatch">number of pair distances to compute</param>
        /// <returns>Averaged ratio per pair distance, with the offset of that distance</returns>
        internal static List<ImageOffsetPair<float>> CalculateShadingForMatchedImageStrip(ImageOffsetPair<ushort>[] strip, float ratioSmooth,
            MatchKind kind, int numToMatch, ushort darkSignal)
        {
            // Sorting by offset makes neighbours in the array neighbours in position. At least two
            // images are needed for the spacing below.
            var stripSorted = strip.OrderBy(ri => ri.OffsetPixels).ToArray();
            // various dimensions - note spacing may NOT be uniform
            int imageOffset = stripSorted[1].OffsetPixels - stripSorted[0].OffsetPixels; // nominal image-image spacing
            // Only the first gap is used as the unit spacing. Sorted offsets -840 and -600 give
            // 240, so for X the step is (240, 0).
            var imageStep = DrawingUtil.MultiplyBy(Step(kind), imageOffset);
            var imageSize = ArrayUtil.Size(stripSorted[0].Image);
            var ratioList = new List<ImageOffsetPair<float>>();
            for (int resortDistance = 1; resortDistance <= numToMatch; resortDistance++)
            {
                // At distance d the images overlap over the full size less d steps. With a
                // 1024-wide image, spacing 240 and d = 2, the overlap is 544 wide.
                var matchStep = DrawingUtil.MultiplyBy(imageStep, resortDistance);
                var iSize = imageSize - matchStep;
                Rectangle iRect = new Rectangle(Point.Empty, iSize);
                var shading = new float[iSize.Height, iSize.Width]; // start with no shading adjustment
                for (int j = 0; j < stripSorted.Length - resortDistance; j++) // for pairs of images
                {
                    // The first image gives its region at the origin and the second gives the
                    // same-size region moved by the match step. Both then cover the same tissue,
                    // up to the residual offset found in BlurAndRegionExtractImages.
                    Rectangle iRegion = new Rectangle(iRect.Location + matchStep, iSize);
                    var blurredPair = BlurAndRegionExtractImages(stripSorted[j].Image, iRect, stripSorted[j + resortDistance].Image, iRegion, ratioSmooth);

                    // create ratio
                    float[,] numerator = null, denominator = null, sidedRatio = null;
                    // The dark signal is removed from both images, and negatives are clamped to
                    // zero before the division.
                    Transform.Subtract(ref numerator, blurredPair.First, darkSignal, 0, float.PositiveInfinity);
                    Transform.Subtract(ref denominator, blurredPair.Second, darkSignal, 0, float.PositiveInfinity);
                    Combine.Divide(ref sidedRatio, denominator, numerator, 0, float.MaxValue);
                    // The ratio, clamped to 0..float.MaxValue, is added to the running sum for
                    // this distance.
                    Combine.Add(ref shading, shading, sidedRatio, 0, float.MaxValue);
                }
                // Divides the sum by the number of pairs at this distance; eight images at
                // distance 3 give five pairs.
                Transform.Scale(ref shading, shading, 1f, stripSorted.Length - resortDistance, 0, float.MaxValue, false);

                // The stored offset is the distance times the unit spacing, for example 3 x 240 =
                // 720. This matches the amount by which the ratio image is shorter along the axis.
                ratioList.Add(new ImageOffsetPair<float>(shading, resortDistance * imageOffset));
            }
            return ratioList;
        }

        /// <summary>
        /// Starts from a flat gain of 1 at full image size and applies exactly 100 refinement
        /// steps, with no convergence test. One scratch array is shared by all the steps.
        /// </summary>
        internal static float[,] ComputeShadingStrip(ImageOffsetPair<float>[] shadingImageList, Size sizeFull, MatchKind kind)
        {
            float[,] ratioFullResolution = new float[sizeFull.Height, sizeFull.Width],
                     scratch = new float[sizeFull.Height, sizeFull.Width];
            General.SetAll(ref ratioFullResolution, 1);
            for (int i = 0; i < 100; i++)
                CalculateStripIteration(ratioFullResolution, shadingImageList, kind, scratch);
            NormalizeShading(ratioFullResolution, kind);
            return ratioFullResolution;
        }

        /// <summary>
        /// One refinement step: compares the ratios predicted by the current estimate with the measured ratios and corrects the estimate.
        /// </summary>
        internal static void CalculateStripIteration(float[,] defocusGain, ImageOffsetPair<float>[] shadingImageList, MatchKind kind, float[,] fixedPointScratch)
        {
            // result starts as the caller's array, which ComputeShadingStrip keeps using as the
            // estimate from one iteration to the next.
            float[,] result = defocusGain;
            // The scratch collects only this iteration's corrections, so it is zeroed first;
            // otherwise earlier errors would be applied again.
            General.Clear(ref fixedPointScratch);
            Size offsetStep = Step(kind), omNegative;
            float[,] last;
            Size offsetStart = ArrayUtil.Size(defocusGain);
            foreach (var first in shadingImageList)
            {
                // The shift comes from each ratio image's own offset, so long-strip distances and
                // short strips with other spacings are handled alike.
                offsetStep = DrawingUtil.MultiplyBy(Step(kind), first.OffsetPixels);
                float[,] sum = null;
                // The overlap is the full size less the shift, which is the same size as the
                // measured ratio image for that offset.
                omNegative = offsetStart - offsetStep;
                Rectangle shiftedRect = new Rectangle(new Point(offsetStep), omNegative);
                Rectangle unshiftedRect = new Rectangle(Point.Empty, omNegative);
                // The predicted ratio is formed by dividing the current gain in the shifted
                // rectangle against the gain at the origin-anchored rectangle, mirroring how the
                // measured pair ratios were built.
                Combine.DivideRegion(ref sum, result, result, shiftedRect, unshiftedRect.Location, 0, float.MaxValue);
                last = null;
                // The residual is predicted minus measured, and it is zero wherever the estimate
                // already explains the measurement.
                Combine.Subtract(ref last, sum, first.Image, float.NegativeInfinity, float.PositiveInfinity);
                // Each residual is spread back onto both pixel sets that formed it, with opposite
                // signs: it is subtracted under the unshifted rectangle and added under the
                // shifted one.
                Combine.SubtractRegion(ref fixedPointScratch, fixedPointScratch, last, unshiftedRect, Point.Empty, float.NegativeInfinity, float.PositiveInfinity);
                Combine.AddRegion(ref fixedPointScratch, fixedPointScratch, last, shiftedRect, Point.Empty, float.NegativeInfinity, float.PositiveInfinity);
            }

            // The summed correction is scaled by 0.025 and clamped to -10..10, so each iteration
            // moves the gain only part of the way.
            Transform.Scale(ref fixedPointScratch, fixedPointScratch, 0.025f, 1f, -10, 10, false);
            // Subtracting the correction updates the gain, which is kept within 0..10.
            Combine.Subtract(ref result, result, fixedPointScratch, 0, 10);
        }

        /// <summary>
        /// Normalizes the shading by the strip through the middle of the image.
        /// </summary>
        internal static void NormalizeShading(float[,] multiplier, MatchKind kind)
        {
            // For X the strip holds one value per row, taken from the central columns, and is
            // applied row by row. For Y it holds one value per column, taken from the central
            // rows.
            var strip = ExtractNormalizationStrip(multiplier, kind);
            if (kind == MatchKind.X)
                Combine.StripNormalizeByRow(ref multiplier, multiplier, strip);
            else
                Combine.StripNormalizeByColumn(ref multiplier, multiplier, strip);
        }

        /// <summary>
        /// Step to go between similar images
        /// </summary>
        internal static Size Step(MatchKind kind) => kind == MatchKind.X ? new Size(1, 0) : new Size(0, 1);

        /// <summary>
        /// The whole image is blurred before the region is cut out, so pixels near the region edge
        /// are smoothed with their real neighbours. A smoothness of zero or less skips the blur.
        /// </summary>
        internal static float[,] ConvertAndExtract(ushort[,] imageSource, float smoothness, Rectangle region)
        {
            float[,] result = null;
            General.ToFloat(ref result, imageSource);
            if (smoothness > 0)
            {
                var k = GaussianKernel(smoothness);
                Transform.ConvolveImageWithKernel(ref result, result, k, k, null);
            }
            // extract the region after smoothing
            Extent.ExtractRegion(ref result, result, region);
            return result;
        }

        /// <summary>
        /// Registration runs on the unblurred ushort regions, while the returned images are the
        /// blurred float versions of those same regions.
        /// </summary>
        private static Pair<float[,], float[,]> BlurAndRegionExtractImages(ushort[,] first, Rectangle firstRegion, ushort[,] second, Rectangle secondRegion,
            float smoothness)
        {
            // extract smaller images of similarity
            ushort[,] firstExtracted = null, secondExtracted = null;
            Extent.ExtractRegion(ref firstExtracted, first, firstRegion);
            Extent.ExtractRegion(ref secondExtracted, second, secondRegion);

            // find the remaining offset between the two regions
            var match = ImageOperations.FindBestOffset<ushort>(firstExtracted, secondExtracted, 0.00025, 0.125, false, default(SizeD));

            // prepare images for comparing ratios of, and shift the second onto the first
            var georegistered = ConvertAndExtract(first, smoothness, firstRegion);
            var blurredMatched = ConvertAndExtract(second, smoothness, secondRegion);
            // The second region is shifted back by the offset found, so the two returned images
            // line up pixel for pixel.
            Transform.ShiftInPlace(blurredMatched, -match.First.Width, -match.First.Height);
            return new Pair<float[,], float[,]>(georegistered, blurredMatched);
        }

        internal static float[,] Transpose(float[,] source)
        {
            float[,] result = null;
            // Returns a new transposed array built by Algebra.Transpose.
            Algebra.Transpose(ref result, source);
            return result;
        }

        internal static float[,] CombineShading(float[,] columnSum, float[,] rowSum, float smoothness)
        {
            float[,] scaledResult = null;
            // Sum with X rescales rowSum using columnSum's central rows, and Sum with Y rescales
            // columnSum using rowSum's central columns.
            var simpleResult = Sum(columnSum, rowSum, MatchKind.X);
            var otherResult = Sum(columnSum, rowSum, MatchKind.Y);
            Combine.Add(ref simpleResult, simpleResult, otherResult, 0, float.MaxValue);
            // Halving the sum gives the mean of the two results.
            Transform.Scale(ref scaledResult, simpleResult, 1.00f, 2, 0, float.MaxValue, false);
            // Only a negative smoothness skips the final blur; unlike ConvertAndExtract, a zero
            // value still goes through the kernel.
            if (smoothness < 0)
                return scaledResult;
            var sizedKernel = GaussianKernel(smoothness);
            Transform.ConvolveImageWithKernel(ref scaledResult, scaledResult, sizedKernel, sizedKernel, null);
            return scaledResult;
        }

        internal static float[,] Sum(float[,] columnSum, float[,] rowSum, MatchKind kind)
        {
            float[] measureAlongX, measureAlongY;
            float[,] regionShading = null;
            if (kind == MatchKind.X)
            {
                measureAlongY = ExtractNormalizationStrip(columnSum, MatchKind.Y);
                // The normalizing strip is inverted element by element before it is applied; a
                // zero entry becomes infinity under float division.
                for (var ii = 0; ii < measureAlongY.Length; ii++)
                    measureAlongY[ii] = 1 / measureAlongY[ii];
                Combine.StripNormalizeByColumn(ref regionShading, rowSum, measureAlongY);
            }
            else
            {
                measureAlongX = ExtractNormalizationStrip(rowSum, MatchKind.X);
                for (var ii = 0; ii < measureAlongX.Length; ii++)
                    measureAlongX[ii] = 1 / measureAlongX[ii];
                Combine.StripNormalizeByRow(ref regionShading, columnSum, measureAlongX);
            }
            return regionShading;
        }

        /// <summary>
        /// X averages the two central columns for each row, and Y averages the two central rows for
        /// each column. A width of 1024 uses columns 511 and 512, and a width of 5 uses columns 1
        /// and 2. At least two columns or rows are needed for these indices to exist.
        /// </summary>
        internal static float[] ExtractNormalizationStrip(float[,] normalizerSource, MatchKind kind)
        {
            int ii;
            Size imageSize = ArrayUtil.Size(normalizerSource);
            if (kind == MatchKind.X)
            {
                float[] normalizerX = new float[imageSize.Height];
                int ll2 = imageSize.Width / 2 - 1, ll3 = imageSize.Width / 2;
                for (ii = 0; ii < imageSize.Height; ii++)
                    normalizerX[ii] = (normalizerSource[ii, ll2] + normalizerSource[ii, ll3]) / 2;
                return normalizerX;
            }

            {
                float[] normalizerY = new float[imageSize.Width];
                int ll2 = imageSize.Height / 2 - 1, ll3 = imageSize.Height / 2;
                for (ii = 0; ii < imageSize.Width; ii++)
                    normalizerY[ii] = (normalizerSource[ll2, ii] + normalizerSource[ll3, ii]) / 2;
                return normalizerY;
            }
        }

        /// <summary>
        /// Builds the one-dimensional kernel applied along both axes in each separable convolution,
        /// passing a fixed 21 as the second argument.
        /// </summary>
        private static float[] GaussianKernel(float smoothness) => Transform.Gaussian1DKernel(smoothness, 21);

        /// <summary>
        /// Holds an image with its offset in pixels along the strip axis. Both values are set only
        /// by the constructor or by Deserialize.
        /// </summary>
        public class ImageOffsetPair<T> : IMangoSerializable
        {
            private int offsetPixelsField;
            private T[,] imageField;

            private ImageOffsetPair() { }  // for the serializer

            public ImageOffsetPair(T[,] image, int offsetPixels)
            {
                ImageSetOffset(offsetPixels);
                ImageSetImage(image);
            }
            public int OffsetPixels => offsetPixelsField;
            private void ImageSetOffset(int value) => offsetPixelsField = value;
            public T[,] Image => imageField;
            private void ImageSetImage(T[,] value) => imageField = value;

            public void Serialize(Serializer ser)
            {
                // The version is written first so that Deserialize can reject layouts it does not
                // know.
                ser.Serialize(1, "version");
                ser.Serialize(OffsetPixels, "offset");
                ser.Serialize(Image, "image");
            }

            public void Deserialize(Serializer ser)
            {
                var ver = ser.Deserialize<int>("version");
                // Any version other than 1 throws instead of leaving the object half filled.
                if (ver == 1)
                {
                    ImageSetOffset(ser.Deserialize<int>("offset"));
                    ImageSetImage(ser.Deserialize<T[,]>("image"));
                }
                else throw SerializerUtilities.MakeBadVersionException(this, ver, "sferror122");
            }
        }
        /// <summary>
        /// Input bundle for CalculateShading: the long X and Y strips, the short strips, a base
        /// image and optional check images with their sizes, and the dark level subtracted before
        /// ratios are taken.
        /// </summary>
        public class ShadingInfo: IMangoSerializable, IDeepCopyable<ShadingInfo>
        {
            private ImageOffsetPair<ushort>[] xStripField;
            private ImageOffsetPair<ushort>[] yStripField;
            private List<ImageOffsetPair<ushort>[]> xShortStripsField;
            private List<ImageOffsetPair<ushort>[]> yShortStripsField;
            private Pair<ushort[,], Size> baseImageField;
            private Pair<ushort[,], Size>[] checkListField;
            private ushort darkSignalField;

            private ShadingInfo() { }  // for the serializer

            public ShadingInfo(IEnumerable<ImageOffsetPair<ushort>> xStrip, IEnumerable<ImageOffsetPair<ushort>> yStrip,
                IEnumerable<ImageOffsetPair<ushort>[]> xShortStrips, IEnumerable<ImageOffsetPair<ushort>[]> yShortStrips,
                IEnumerable<Pair<ushort[,], Size>> baseAndCheckImages, ushort darkSignal)
            {
                // Long strips are stored sorted by offset. Short strips keep the order given and
                // are sorted later, when they are matched.
                var xS = xStrip.OrderBy(ri => ri.OffsetPixels).ToArray();
                this.ImageSetXStrip(xS);
                var yS = yStrip.OrderBy(ri => ri.OffsetPixels).ToArray();
                this.ImageSetYStrip(yS);
                this.ImageSetXShortStrips(xShortStrips.ToList());
                this.ImageSetYShortStrips(yShortStrips.ToList());
                // baseAndCheckImages is enumerated up to three times here, so a lazily built
                // sequence is evaluated again each time. The first entry becomes the base image,
                // or the default value when the sequence is empty.
                this.BaseImage = baseAndCheckImages.FirstOrDefault();
                // Check images are the entries after the first, or null when fewer than two are
                // given.
                this.CheckImages = baseAndCheckImages.Count() < 2
                    ? null
                    : baseAndCheckImages.Skip(1).ToArray();
                DarkSignal = darkSignal;
            }

            public ImageOffsetPair<ushort>[] XStrip => xStripField;
            private void ImageSetXStrip(ImageOffsetPair<ushort>[] value) => xStripField = value;

            public ImageOffsetPair<ushort>[] YStrip => yStripField;
            private void ImageSetYStrip(ImageOffsetPair<ushort>[] value) => yStripField = value;
            public List<ImageOffsetPair<ushort>[]> XShortStrips => xShortStripsField;
            private void ImageSetXShortStrips(List<ImageOffsetPair<ushort>[]> value) => xShortStripsField = value;
            public List<ImageOffsetPair<ushort>[]> YShortStrips => yShortStripsField;
            private void ImageSetYShortStrips(List<ImageOffsetPair<ushort>[]> value) => yShortStripsField = value;
            public Pair<ushort[,], Size> BaseImage { get => baseImageField; protected set => baseImageField = value; }
            public Pair<ushort[,], Size>[] CheckImages { get => checkListField; protected set => checkListField = value; }
            public ushort DarkSignal { get => darkSignalField; protected set => darkSignalField = value; }
            /// <summary>
            /// Reads the first long X image, so XStrip must not be empty. After binning, this
            /// reports the binned size.
            /// </summary>
            public Size ImageSize => ArrayUtil.Size(XStrip[0].Image);
            
            public ShadingInfo DeepCopy() => (ShadingInfo) Serializer.DeepCopyOf(this);

            public void ApplyBinning(int factor)
            {
                // The factor must divide the image size exactly; otherwise the two divisions
                // differ and the call throws before anything is changed.
                if (ImageSize.DivideBy(factor) != ImageSize.DivideUp(factor))
                    throw new ArgumentException("sferror123");
                // The full size is captured before XStrip is replaced, because ImageSize reads
                // XStrip[0] and would report the binned size to the later calls.
                var imageSize = ImageSize;
                ImageSetXStrip(ApplyBinning(XStrip, factor, imageSize));
                ImageSetYStrip(ApplyBinning(YStrip, factor, imageSize));
                ImageSetXShortStrips(XShortStrips.Select(a => ApplyBinning(a, factor, imageSize)).ToList());
                ImageSetYShortStrips(YShortStrips.Select(a => ApplyBinning(a, factor, imageSize)).ToList());
                BaseImage = ApplyBinning(BaseImage, factor, imageSize);
                // Check images that are null stay null.
                CheckImages = CheckImages?.Select(a => ApplyBinning(a, factor, imageSize)).ToArray();
            }

            /// <summary>
            /// Offsets are divided with integer division, which truncates toward zero: 109 with a
            /// factor of 4 gives 27, and -600 gives -150.
            /// </summary>
            private ImageOffsetPair<ushort>[] ApplyBinning(ImageOffsetPair<ushort>[] original, int factor, Size imageSize) =>
                original.Select(a => new ImageOffsetPair<ushort>(ApplyBinning(a.Image, factor, imageSize), a.OffsetPixels / factor)).ToArray();
            /// <summary>
            /// The image is binned and its paired size is divided by the factor.
            /// </summary>
            private Pair<ushort[,], Size> ApplyBinning(Pair<ushort[,], Size> original, int factor, Size imageSize) =>
                new Pair<ushort[,], Size>(ApplyBinning(original.First, factor, imageSize), original.Second.DivideBy(factor));

            private ushort[,] ApplyBinning(ushort[,] image, int factor, Size outSize)
            {
                if (ArrayUtil.Size(image) != outSize) return image; // images not at the full size are left as they are
                ushort[,] result = null;
                Extent.ReSample(ref result, image, factor, RESAMPLETYPES.MEDGREY);
                return result;
            }

            public void Serialize(Serializer ser)
            {
                ser.Serialize(1, "version");
                ser.Serialize(DarkSignal, "darkSignal");
                ser.Serialize(XStrip, "xStrips");
                ser.Serialize(YStrip, "yStrips");
                ser.Serialize(XShortStrips, "xShortStrip");
                ser.Serialize(YShortStrips, "yShortStrip");
                // The base image is written as separate image and size keys, and the check images
                // as two parallel collections.
                ser.Serialize(BaseImage.First, "baseImage");
                ser.Serialize(BaseImage.Second, "baseSize");
                // Check images that the constructor left null, when fewer than two images are
                // given, are written as empty lists.
                ser.Serialize((CheckImages ?? new Pair<ushort[,], Size>[0]).Select(a => a.First).ToList(), "checkImages");
                ser.Serialize((CheckImages ?? new Pair<ushort[,], Size>[0]).Select(a => a.Second).ToArray(), "checkSizes");
            }

            public void Deserialize(Serializer ser)
            {
                var ver = ser.Deserialize<int>("version");
                if (ver == 1)
                {
                    DarkSignal = ser.Deserialize<ushort>("darkSignal");
                    ImageSetXStrip(ser.Deserialize<ImageOffsetPair<ushort>[]>("xStrips"));
                    ImageSetYStrip(ser.Deserialize<ImageOffsetPair<ushort>[]>("yStrips"));
                    ImageSetXShortStrips(ser.Deserialize<List<ImageOffsetPair<ushort>[]>>("xShortStrip"));
                    ImageSetYShortStrips(ser.Deserialize<List<ImageOffsetPair<ushort>[]>>("yShortStrip"));
                    var image = ser.Deserialize<ushort[,]>("baseImage");
                    var size = ser.Deserialize<Size>("baseSize");
                    // The base image and size, stored under separate keys, are joined back into
                    // one pair.
                    BaseImage = new Pair<ushort[,], Size>(image, size);
                    var images = ser.Deserialize<List<ushort[,]>>("checkImages");
                    var sizes = ser.Deserialize<Size[]>("checkSizes");
                    // Zip stops at the shorter list, so extra images or sizes are dropped. Empty
                    // lists, written for check images left null, are read back as null.
                    CheckImages = images.Count == 0 ? null : images.Zip(sizes, (First, Second) => new Pair<ushort[,], Size>(First, Second)).ToArray();
                }
                else throw SerializerUtilities.MakeBadVersionException(this, ver, "sferror124");
            }
        }

        /// <summary>
        /// Step maps X to a unit step along columns and Y to a unit step along rows. Only the
        /// comparison with X is used here, not the numeric values.
        /// </summary>
        public enum MatchKind { X = 1, Y = 0 }
    }
}
