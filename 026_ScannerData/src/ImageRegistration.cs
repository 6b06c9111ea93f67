/*
 * Computes how far one image is shifted relative to another, either as an offset in extent units
 * or as a pixel offset, by a coarse search followed by a sub-pixel refinement. Coregister rescales
 * both images to a common pixel size, crops them to their shared extent, finds an integer offset,
 * then moves B's extent by that offset and adds the residual from FindSubpixelOffset. PixelOffset
 * smooths and flattens both images, runs an external Acapella script through CoregisterImages for
 * a coarse offset, and hands that to RefineOffset for the sub-pixel step. CoregisterVerticalEdges
 * handles byte images by correlating row strips shift by shift and averaging the shifts that agree
 * with the median; CalculateWideFOVMagFromEdges turns that shift into a ratio. The only shared
 * state is the cached script path.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Scanner.Data;

namespace Scanner.Data
{
    /// <summary>
    /// Static methods for image registration, i.e., calculating offsets between images.
    /// </summary>
    public static class ImageRegistration
    {
        private static string _coregisterScriptPath;

        private static string CoregisterScriptPath
        {
            get
            {
                // Built once on first access from the script folder; later calls return the cached
                // value, so a change to ScriptFolder after that is not seen.
                if (_coregisterScriptPath == null)
                {
                    _coregisterScriptPath = Path.Combine(AcapellaScriptRunner.ScriptFolder, "CoRegistration.ash");
                }

                return _coregisterScriptPath;
            }
        }

        /// <summary>
        /// Find the offset of image B within image A using the Acapella image registration 
        /// engine.
        /// </summary>
        public static PointD CoregisterImages(this Acapella.AcapellaEngine engine, MonoImageWithExtent<ushort> imageA, Rectangle patchA, MonoImageWithExtent<ushort> imageB, Point expectCenterB,
            int marginPixels, out double correlation)
        {
            Log.TraceInformation("CoregisterImages");
            Log.TraceDebug("PatchA = {0}, ExpectCenterB = {1}", patchA, expectCenterB);

            ushort[,] patchImA = null;

            // When the patch equals the whole image rectangle, A's array is passed as is and no
            // region is extracted.
            if (patchA == imageA.Image.Rectangle())
            {
                patchImA = imageA.Image;
            }
            else
            {
                // crop data from A
                Extent.ExtractRegion(ref patchImA, imageA.Image, patchA, BORDER.REFLECT);
            }

            // Calculate scale factor from A to B = mag B / mag A
            double scaleAB = imageB.PixelSizeMicrons.Width / imageA.PixelSizeMicrons.Width;

            var shift = SizeD.Empty;

            // Inputs and outputs travel through this container by name, so each name must match
            // the one the script reads or writes.
            using (var container = new Acapella.AcapellaContainer())
            {
                // setup inputs
                container.SetArray(patchImA, "PatchA");
                container.SetArray(imageB.Image, "B");
                container.SetScalar(scaleAB, "ScaleAB");
                container.SetScalar(expectCenterB.X, "ExpectCenterB_X");
                container.SetScalar(expectCenterB.Y, "ExpectCenterB_Y");
                container.SetScalar(marginPixels, "MarginPixels");

                using (var script = new Acapella.AcapellaScript())
                {
                    // The script is parsed again on every call, and outputs are read only after
                    // RunScript has returned.
                    engine.ParseScript(script, CoregisterScriptPath);
                    engine.RunScript(script, container);
                }

                // get outputs
                shift.Width = container.GetDouble("ShiftX");
                shift.Height = container.GetDouble("ShiftY");
                correlation = container.GetDouble("Correlation");
            }

            Log.TraceInformation("Shift {0}, Corr = {1}", shift, correlation);
            // The script's shift is added to the expected center, so the result is a position in
            // B's pixel coordinates; e.g. expectCenterB (100, 50) with shift (2.5, -1) gives
            // (102.5, 49).
            return new PointD(expectCenterB) + shift;
        }

        public static SizeD Coregister(this MonoImageWithExtent<ushort> imageA, MonoImageWithExtent<ushort> imageB, 
            double maxShift, double tol, double blurPixels, out double correlation)
        {
            // Align extents and make sure that the images overlap enough.
            var extentIntersection = imageA.Extent;
            extentIntersection.IntersectWith(imageB.Extent);

            // The shared extent must be at least maxShift in both width and height; e.g. an
            // intersection of 40 by 200 with maxShift 50 throws.
            if (extentIntersection.Width < maxShift || extentIntersection.Height < maxShift)
            {
                throw new InvalidOperationException(
                    string.Format("Alignment of images A {0} and B {1} failed because of insufficient overlap with maxShift {2}",
                        imageA.Extent, imageB.Extent, maxShift));
            }

            SizeD result = SizeD.Empty; 

            MonoImageWithExtent<ushort> a, b;
            RectangleD extent;

            // Rescale images to the same resolution.
            double scale = imageB.PixelSizeMicrons.Width / imageA.PixelSizeMicrons.Width;
            // scale is B's pixel size over A's, and the image with the finer pixels is shrunk:
            // scale 0.5 rescales B by 2, scale 2 rescales A by 2. The rescaled image replaces the
            // input for every later step, including the refinement.
            if (scale < 1.0)
            {
                imageB = Rescale(imageB, 1.0 / scale);
            }
            else if (scale > 1.0)
            {
                imageA = Rescale(imageA, scale);
            }

            a = imageA.Crop(extentIntersection);
            b = imageB.Crop(extentIntersection);

            // Blurring applies only to the coarse search; the refinement below crops fresh,
            // unblurred images.
            if (blurPixels > 0)
            {
                a = Blur(a, blurPixels);
                b = Blur(b, blurPixels);
            }

            var patchImA = a.Image;
            var patchImB = b.Image;

            // The search is limited to maxShift / 2 with tolerance tol, and its pixel offset is
            // converted to extent units by multiplying by A's pixel size.
            var offsetInt = ImageOperations.FindBestOffset(patchImA, patchImB, tol, maxShift / 2).First * a.PixelSizeMicrons;
            var centerInB = offsetInt + b.Extent.Location;
            var centerInA = centerInB - a.Extent.Location;

            // extend image B's border to accommodate result
            var newExtentB = new RectangleD(imageB.Extent.Location - centerInA, imageB.Extent.Size);

            // Only the extent changes; the image array is the one held by imageB.
            var extendedImB = new MonoImageWithExtent<ushort> { Image = imageB.Image, Extent = newExtentB };

            // refine offset
            extent = imageA.Extent;
            extent.IntersectWith(extendedImB.Extent);

            a = imageA.Crop(extent);
            b = extendedImB.Crop(extent);

            // With step 0.1 the grid runs from -1 to 1 pixel in each direction, 21 by 21 = 441
            // offsets; its score becomes the reported correlation.
            var subpixel = FindSubpixelOffset(a.Image, b.Image, 0.1);
            correlation = subpixel.Second;

            var shift = subpixel.First * a.PixelSizeMicrons;
            var center = shift + b.Extent.Location - a.Extent.Location;

            // The final offset is the coarse offset plus the sub-pixel residual converted to
            // extent units.
            result = centerInA + center;

            return result;
        }

        private static MonoImageWithExtent<ushort> Rescale(MonoImageWithExtent<ushort> a, double s)
        {
            // rescale image
            var sizePixels = (new SizeD(a.ImageSizePixels) / s).Floor.ToSize;
            ushort[,] rescaledImage = null;
            Warp.QuadraticDistortion(ref rescaledImage, sizePixels, a.Image, 0, s, 0);

            // make a sham extent for the rescaled image that makes it look like it's the same size as the original
            var extentSize = a.PixelSizeMicrons * s;
            // Each new pixel spans s old pixels, so the extent keeps nearly the original size and
            // center; e.g. 1000 pixels of 0.5 with s = 2 becomes 500 pixels of 1.0, still 500
            // wide. Flooring can shrink it by less than one new pixel.
            var resizedExtent =  DataExtensionHelper.RectangleOnCenter(a.Extent.Center, extentSize * sizePixels);
            return new MonoImageWithExtent<ushort> { Image = rescaledImage, Extent = resizedExtent };
        }

        private static MonoImageWithExtent<ushort> Blur(MonoImageWithExtent<ushort> a, double sigma)
        {
            // get bndry-free image               
            ushort[,] blurIm = null;
            // The same 15-tap Gaussian is applied along both axes, and the extent is copied so
            // coordinates still match the source.
            var gKernel = Transform.Gaussian1DKernel((float)sigma, 15);
            Transform.ConvolveImageWithKernel(ref blurIm, a.Image, gKernel, gKernel);

            return new MonoImageWithExtent<ushort>
            {
                Image = blurIm,
                Extent = a.Extent
            };
        }

        /// <summary>
        /// Calculate horizontal (vertical edges) alignment between images by 
        /// comparing vertical strips of rows.
        /// </summary>
        /// <remarks>
        /// Ignores parts of either image is the don't overlap.
        /// </remarks>
        public static double CoregisterVerticalEdges(byte[,] image, byte[,] reference, int maxPixelShift, double minFractionalOverlap, bool invert, int groupRowSize, bool normalizeOverlaps, 
            out double correlation, out int matchingStripCount)
        {
            // downsample images
            var downsampledImage = DownsampleToStrips(image, groupRowSize, invert);
            var downsampledReference = DownsampleToStrips(reference, groupRowSize, invert);

            // Both lists are indexed by the image's strip count, so the reference must yield at
            // least as many strips.
            for (int i = 0; i < downsampledImage.Count; i++)
            {
                // Unit length makes the dot products of different strips comparable; all-zero
                // strips stay zero.
                downsampledImage[i] = downsampledImage[i].MakeUnitLength();
                downsampledReference[i] = downsampledReference[i].MakeUnitLength();
            }

            // align downsampled images using dot product
            var correlations = new List<double[]>();
            var bestShifts = new int[downsampledImage.Count];
            var peakCorrelations = new double[downsampledImage.Count];

            int width = Math.Min(image.Width(), reference.Width());
            var minOverlapPixels = (int)(minFractionalOverlap * width);
            // The search range is clamped so every shift keeps at least minOverlapPixels columns;
            // e.g. width 400 and fraction 0.5 give 200, so a requested 300 becomes 200.
            maxPixelShift = Math.Min(maxPixelShift, width - minOverlapPixels);

            for (int strip = 0; strip < downsampledImage.Count; strip++)
            {
                // Slot shift + maxPixelShift holds the score for that shift, so index 0 is the
                // most negative shift.
                var overlapCorr = new double[2 * maxPixelShift + 1];

                for (int shift = -maxPixelShift; shift <= maxPixelShift; shift++)
                {
                    // A negative shift drops leading columns of the image, a positive one drops
                    // leading columns of the reference; e.g. -3 gives skip 3, skip2 0, and +5
                    // gives skip 0, skip2 5.
                    var skip = -Math.Min(shift, 0);
                    var skip2 = Math.Max(shift, 0);
                    var take = Math.Min(image.Width() - skip, reference.Width() - skip2);

                    var y = downsampledImage[strip]
                        .Skip(skip)
                        .Take(take)
                        .ToArray();

                    var z = downsampledReference[strip]
                        .Skip(skip2)
                        .Take(take)
                        .ToArray();

                    overlapCorr[shift + maxPixelShift] = Algebra.DotProduct(y, z);

                    // Normalizing turns the raw dot product, which grows with overlap length, into
                    // a cosine over the overlapping parts; an all-zero segment makes this 0 / 0
                    // and the score NaN.
                    if (normalizeOverlaps)
                    {
                        double normalizer = Math.Sqrt(Algebra.DotProduct(y, y) * Algebra.DotProduct(z, z));
                        overlapCorr[shift + maxPixelShift] /= normalizer;
                    }
                }

                correlations.Add(overlapCorr);

                var bestCorrelationIndex = overlapCorr.MaxIndex();
                // The index from MaxIndex is turned back into a signed shift by subtracting
                // maxPixelShift.
                bestShifts[strip] = bestCorrelationIndex - maxPixelShift;
                peakCorrelations[strip] = overlapCorr[bestCorrelationIndex];
            }

            // find the median shift
            var sortedShifts = bestShifts
                .OrderBy(a => a)
                .ToArray();
            // For an even count this takes the upper middle; e.g. shifts [3, 4, 4, 9] give median
            // 4, the strips 3, 4 and 4 match, and the result is about 3.667 with a count of 3.
            var medianShift = sortedShifts[sortedShifts.Length / 2];
            matchingStripCount = 0;

            double sum = 0;
            double corr = 0;

            for (int i = 0; i < bestShifts.Length; i++)
            {
                if (Math.Abs(bestShifts[i] - medianShift) <= 1)
                {
                    sum += bestShifts[i];
                    corr += peakCorrelations[i];
                    matchingStripCount++;
                }
            }

            // The median strip always matches itself, so the count is at least 1 whenever there is
            // a strip; with no strips the median lookup above already throws.
            sum = sum / matchingStripCount;
            correlation = corr / matchingStripCount;

            Log.TraceInformation("Final shift {0}, Corr = {1}", sum, correlation);
            Log.TraceInformation("Matching strip count {0}/{1}", matchingStripCount, bestShifts.Length);

            return sum;
        }

        internal static double[] MakeUnitLength(this IEnumerable<double> array)
        {
            // ignore uniform images
            if (array.All(a => a == 0))
            {
                // An all-zero vector has no direction, so it is returned as an array without
                // normalizing.
                return array.ToArray();
            }

            double[] result = null;
            Algebra.NormalizeLength(ref result, array.ToArray());
            return result;
        }

        private static List<double[]> DownsampleToStrips(byte[,] image, int groupRowSize, bool invert)
        {
            // downsample image
            byte[,] resampled = null;
            // Rows are grouped by groupRowSize, so each resulting row is one strip of the original
            // image.
            Extent.ReSample(ref resampled, image, groupRowSize, RESAMPLETYPES.DownBinVertical);

            // invert 
            if (invert)
            {
                Transform.Invert(ref resampled, resampled);
            }

            // convert to array of doubles
            int width = image.Width();
            var result = new List<double[]>();
            double[,] floatArray = null;
            General.ToDouble(ref floatArray, resampled);

            for (int i = 0; i < resampled.Height(); i++)
            {
                // make list of row strips
                double[] row = new double[width];
                // Offsets are computed with the original width, so they line up with resampled
                // rows only while resampling leaves the width unchanged.
                Buffer.BlockCopy(floatArray, i * width * sizeof(double), row, 0, width * sizeof(double));
                result.Add(row);
            }

            return result;
        }

        public static double CalculateWideFOVMagFromEdges(byte[,] baseImage, byte[,] shiftedImage,
            double stepMicrons, double pixelSizeMicrons, out double correlation, out int matchingStripCount)
        {
            // smooth images
            byte[,] gaussBaseImage = null;
            // Both images get the same 9-tap Gaussian of width 2 along each axis.
            var gKernel = Transform.Gaussian1DKernel(2, 9);
            Transform.ConvolveImageWithKernel(ref gaussBaseImage, baseImage, gKernel, gKernel);

            byte[,] gaussShiftImage = null;
            Transform.ConvolveImageWithKernel(ref gaussShiftImage, shiftedImage, gKernel, gKernel);

            // crop the both images to the region of overlap
            double ccdPixelInMicrons = pixelSizeMicrons / 0.75;
            // Expected shift in pixels; e.g. pixel size 1.5 gives 2.0 after division by 0.75, so a
            // 100 step gives 50 pixels.
            int shiftInPixels = (int)(stepMicrons / ccdPixelInMicrons);

            // The base drops its first shiftInPixels columns and the shifted image is cropped from
            // its origin to the same size, so the two line up if the move matches the expected
            // shift.
            var baseRegion = new Rectangle(shiftInPixels, 0, gaussBaseImage.Width() - shiftInPixels, gaussBaseImage.Height());
            Extent.ExtractRegion(ref gaussBaseImage, gaussBaseImage, baseRegion, BORDER.CONSTANT);

            var shiftedRegion = new Rectangle(Point.Empty, gaussBaseImage.Size());
            Extent.ExtractRegion(ref gaussShiftImage, gaussShiftImage, shiftedRegion, BORDER.CONSTANT);

            // find shift via dot prod 
            int maxPixelShift = shiftInPixels / 8;
            double peakCorrelation = CoregisterVerticalEdges(gaussBaseImage, gaussShiftImage, maxPixelShift, 0.5,
                false, 20, true, out correlation, out matchingStripCount);

            // convert to magnitude
            peakCorrelation = shiftInPixels - peakCorrelation;

            return peakCorrelation * pixelSizeMicrons / stepMicrons;
        }

        public static Pair<SizeD, double> PixelOffset(Acapella.AcapellaEngine engine, MonoImageWithExtent<ushort> refIm, MonoImageWithExtent<ushort> shiftIm, double stepPixels)
        {
            var vector = shiftIm.Extent.Location - refIm.Extent.Location;
            // Converts the extent offset to pixels with the sign flipped; e.g. a shift image
            // placed 200 pixels further right gives (-200, 0).
            var overlap = vector * -1.0 / refIm.PixelSizeMicrons;
            Log.TraceDebug("Offset vector = {0} {1}, overlap = {2} {3}", vector.Width, vector.Height, overlap.Width, overlap.Height);

            // get patch for image registration calculation
            var imageSize = new SizeD(refIm.ImageSizePixels);
            var snapped = DrawingUtil.SnapToGrid(OverlapSize(imageSize.ToSize, overlap.ToSize, 0.1), 2);
            // For a 1000 by 1000 image with overlap (-200, 0), patch A is centered at (600, 500),
            // nominal center B is (400, 500), and the patch before snapping is 700 by 900.
            var halfSize = imageSize / 2.0 - overlap / 2.0;
            var nominalCenterA = halfSize.ToPointD.ToPoint;
            var patchA = DataExtensionHelper.RectangleOnCenter(nominalCenterA, snapped);
            var nomCenterB = nominalCenterA + overlap.ToSize;

            var smoothedRef = refIm.SmoothAndSubtractBackground(2.0f, 10);
            var smoothedShift = shiftIm.SmoothAndSubtractBackground(2.0f, 10);

            // Subtracting A's nominal center turns the script's position in B into an offset,
            // converted to an integer Size for the refinement.
            var coarseOffset = (CoregisterImages(engine, smoothedRef, patchA, smoothedShift, nomCenterB, 100, out _) - new SizeD(nominalCenterA))
                .ToSizeD
                .ToSize;
            Log.TraceDebug("Coarse offset = {0}", coarseOffset);

            // Refinement runs on the unsmoothed images; FindSubpixelOffset applies its own
            // smoothing.
            return RefineOffset(refIm.Image, shiftIm.Image, coarseOffset, 0.1, stepPixels);
        }

        private static Size OverlapSize(Size imageSize, Size offset, double marginFraction)
        {
            var absOffset = new Size(Math.Abs(offset.Width), Math.Abs(offset.Height));
            // Scales the image size by 1 - marginFraction and subtracts the absolute offset; e.g.
            // 1000 by 800, offset (-30, 20), margin 0.1 gives 870 by 700.
            return DrawingUtil.MultiplyBy(imageSize, (float)(1.0 - marginFraction)) - absOffset;
        }

        private static MonoImageWithExtent<ushort> SmoothAndSubtractBackground(this MonoImageWithExtent<ushort> image, float smoothRadiusPixels, float suppressRadiusPixels)
        {
            var result = new MonoImageWithExtent<ushort>();
            result.Image = image.Image.SmoothAndSuppressBackground(smoothRadiusPixels, suppressRadiusPixels);
            result.Extent = image.Extent;

            return result;
        }

        // Smooth an image with a narrow kernel and subtract the wide smoothing to suppress background
        public static ushort[,] SmoothAndSuppressBackground(this ushort[,] im, float smoothRadiusPixels, float suppressRadiusPixels = 0)
        {
            // create narrow and wide kernels
            var smallKernel = Transform.Gaussian1DKernel(smoothRadiusPixels, 11);

            // With no suppression radius the wide kernel is all zeros and as long as the narrow
            // one, so the result is plain smoothing.
            var wideKernel = suppressRadiusPixels > 0 ? 
                Transform.Gaussian1DKernel(suppressRadiusPixels, 51) : 
                new float[smallKernel.Length];

            // ensure wide kernel is negated
            for (int i = 0; i < wideKernel.Length; i++)
            {
                wideKernel[i] = -wideKernel[i];
            }

            // add small version of kernel in center
            int largeKernelMargin = wideKernel.Length / 2 - smallKernel.Length / 2;

            for (int i = 0; i < smallKernel.Length; i++)
            {
                int wideIndex = largeKernelMargin + i;
                wideKernel[wideIndex] += smallKernel[i];
            }

            // convolve the image, and clip at 16-bit limits
            float[,] floatImage = null;
            General.ToFloat(ref floatImage, im);
            // The same combined 1D kernel is applied along both axes.
            Transform.ConvolveImageWithKernel(ref floatImage, floatImage, wideKernel, wideKernel);
            // The negative lobes can push values below 0, so results are clipped to the 16-bit
            // range before conversion.
            Transform.Clip(ref floatImage, floatImage, 0, 65535);

            ushort[,] clippedResult = null;
            General.ToUInt16(ref clippedResult, floatImage);

            return clippedResult;
        }

        internal static Pair<SizeD, double> RefineOffset(ushort[,] refIm, ushort[,] shiftIm, Size offset, double marginFraction, double step)
        {
            // Get region of overlap to be considered for the maximization step.
            var imSize = refIm.Size();
            var overlapSize = OverlapSize(imSize, offset, marginFraction);
            var halfOffset = DrawingUtil.DivideBy(offset, 2);

            var patchA = DataExtensionHelper.RectangleOnCenter(new Point(DrawingUtil.DivideBy(imSize, 2) - halfOffset), overlapSize);
            // Patch A is centered at the image center minus half the offset and patch B is the
            // same rectangle moved by the offset; e.g. 1000 by 1000 with offset (40, 0) and margin
            // 0.1 puts A at x 50 to 910 and B at x 90 to 950.
            var patchB = new Rectangle(patchA.Location + offset, overlapSize);

            ushort[,] offsetImRef = null;
            ushort[,] offsetImShift = null;

            Extent.ExtractRegion(ref offsetImRef, refIm, patchA, BORDER.REFLECT);
            Extent.ExtractRegion(ref offsetImShift, shiftIm, patchB, BORDER.REFLECT);

            var result = FindSubpixelOffset(offsetImRef, offsetImShift, step);
            Log.TraceInformation("Refined stack = ({0}, {1}), score = {2}", result.First.Width, result.First.Height, result.Second);

            // The sub-pixel residual is added to the integer offset.
            return new Pair<SizeD, double>(result.First + new SizeD(offset), result.Second);
        }

        // Search a grid of sub-pixel offsets within one pixel for the best correlation
        internal static Pair<SizeD, double> FindSubpixelOffset(ushort[,] imageA, ushort[,] imageB, double step)
        {
            if (step < 0.05)
            {
                // The lower limit caps the grid at steps = 20, i.e. 41 by 41 offsets.
                throw new ArgumentOutOfRangeException("step");
            }

            // Steps are rounded up, so the grid can reach past one pixel; e.g. step 0.3 gives 4
            // steps and offsets up to 1.2.
            int steps = (int)Math.Ceiling(1.0 / step);
            var offsets = new List<SizeD>();

            for (int x = -steps; x <= steps; x++)
            {
                for (int y = -steps; y <= steps; y++)
                {
                    offsets.Add(new SizeD(x * step, y * step));
                }
            }

            var smoothedA = SmoothAndSuppressBackground(imageA, 0.5f, 5f);
            var smoothedB = SmoothAndSuppressBackground(imageB, 0.5f, 5f);

            var correlations = new Dictionary<SizeD, double>();
            foreach (var offset in offsets)
            {
                correlations[offset] = ImageOperations.CorrelationWithOffset(smoothedA, smoothedB, offset.Width, offset.Height, false);
            }

            // Sorting ascending and taking the last gives the highest correlation; among equal
            // scores the stable sort keeps the one generated latest.
            var best = offsets
                .OrderBy(o => correlations[o])
                .Last();

            return new Pair<SizeD, double>(best, correlations[best]);
        }
    }
}
