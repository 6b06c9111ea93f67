using System.IO;
using System.Drawing;
using System;
using Acapella;
using Mango.Data;
using Cyvirel.ImageMath;
using FenteRia;

namespace Scanner.Data
{
    public static class SampleAndCoverslipFinder
    {
        public static string ALGO_A = "TMA A";
        private static string m_CoverslipScript = null;
        private static string m_SampleScript = null;

        /// <summary>
        /// Padding width in pixels added on each side before the sample script runs. PadArray,
        /// MaskInflate and TrimArray must all use this same value for the trim to undo the pad.
        /// </summary>
        private static Point BORDER() => new Point(300, 300);

        private static string CoverslipScript()
        {
            if (m_CoverslipScript == null)
                m_CoverslipScript = Path.Combine(DataUtilitiesBase.AcapellaScriptFolder, "FindCoverSlip.lasx");

            return m_CoverslipScript;
        }

        private static string SampleScript()
        {
            if (m_SampleScript == null)
                m_SampleScript = Path.Combine(DataUtilitiesBase.AcapellaScriptFolder, "FindSample.lasx");

            return m_SampleScript;
        }

        /// <summary>
        /// Finds the coverslip on a brightfield overview. Pixels under ignoreMask are set to the
        /// white level on the darkest plane before detection. A null ignoreMask skips that step.
        /// </summary>
        public static MonoImageWithExtent<byte> FindCoverslip(this AcapellaEngine engine, RgbImageWithExtent bfOverview,
            MonoImageWithExtent<byte> ignoreMask)
        {
            MonoImageWithExtent<byte> darkestPlane = bfOverview.PixelwiseDarkestPlane();
            if (ignoreMask != null)
            {
                // Washes out certain marker colors that coincide with the background. Yep, it's annoying!
                byte[,] image = darkestPlane.Image;
                // The darkest plane's own array is written in place, so the masked pixels read as
                // background to the script.
                General.SetAllMask(ref image, ignoreMask.Image, DataUtilitiesBase.WhiteLevel);
            }

            // Only the width of the pixel size is passed, which assumes square pixels.
            return FindCoverslip(engine, darkestPlane, bfOverview.PixelSizeMicrons.Width);
        }

        /// <summary>
        /// Runs the coverslip script on a single 8-bit plane. The returned mask reuses the input
        /// extent, so the script is expected to return an image with the input's dimensions.
        /// </summary>
        internal static MonoImageWithExtent<byte> FindCoverslip(this AcapellaEngine engine, MonoImageWithExtent<byte> darkestPlane, double pixelSizeMicrons)
        {
            Log.TraceInformation("Entered FindCoverslip");

            AcapellaContainer container = null;
            AcapellaScript script = null;
            const EImagingMode mode = EImagingMode.im_Brightfield;
            bool suppressMarker = ConfigHelperBase.CoverSlipFinderSuppressMarker;
            double contrastLimit = ConfigHelperBase.CoverSlipFinderContrastLimit;
            double rotationLimit = ConfigHelperBase.CoverSlipFinderRotationLimit;
            double expectDiameter = ConfigHelperBase.CoverSlipFinderExpectDiameter;
            int binning = ConfigHelperBase.CoverSlipFinderBinning;
            int binningRound = ConfigHelperBase.CoverSlipFinderBinningRound;
            string coverslipShape = ConfigHelperBase.CoverSlipShape;

            try
            {
                container = new AcapellaContainer();

                string typeOfImageAsString = SampleAndCoverslipFinder.GetTypeOfImageAsString(mode);
                container.SetArray(darkestPlane.Image, "InputImage");
                container.SetScalar(typeOfImageAsString, "TypeOfImage");
                container.SetScalar(coverslipShape, "CoverslipShape");
                container.SetScalar(suppressMarker, "SuppressMarker");
                container.SetScalar(pixelSizeMicrons, "PixelSize");
                container.SetScalar(rotationLimit, "RotationLimit");
                container.SetScalar(contrastLimit, "ContrastLimit");
                container.SetScalar(binning, "BinningLevel");
                container.SetScalar(binningRound, "BinningRound");
                container.SetScalar(expectDiameter, "ExpectDiameter");

                using (script = new AcapellaScript())
                {
                    engine.ParseScript(script, SampleAndCoverslipFinder.CoverslipScript());
                    engine.RunScript(script, container);
                }

                // The names given to SetScalar, SetArray and GetArray must match the variable
                // names inside FindCoverSlip.lasx.
                byte[,] estimatedMask = container.GetArray<byte>("EstimatedMask");

                Log.TraceInformation("Exiting FindCoverslip");

                return new MonoImageWithExtent<byte>
                {
                    Extent = darkestPlane.Extent,
                    Image = estimatedMask
                };
            }
            finally
            {
                // The container is disposed even when parsing or running the script throws.
                container?.Dispose();
            }
        }

        /// <summary>
        /// Finds the sample mask from a white-light or fluorescence overview, restricted to the search mask.
        /// </summary>
        public static MonoImageWithExtent<byte> FindSample(this AcapellaEngine engine, EImagingMode mode,
            RgbImageWithExtent bfOverview, MonoImageWithExtent<byte> searchMask, MonoImageWithExtent<ushort> flOverview,
            bool sampleIsTMA, bool includeFullSearchMask, bool permitEdgeTouchingRegions)
        {
            Log.TraceInformation("Entered Find3MarkerSample, type {0}", MsiProperNames.PublicName(mode));

            MonoImageWithExtent<byte> mask = null;
            // Brightfield overviews keep their own extent. Fluorescence results are resampled, so
            // their extent is rebuilt from the search mask's pixel size instead.
            if (mode == EImagingMode.im_Brightfield)
            {
                mask = new MonoImageWithExtent<byte>
                {
                    Image = FindSample(engine, bfOverview, searchMask, sampleIsTMA, permitEdgeTouchingRegions),
                    Extent = bfOverview.Extent
                };
            }
            else
            {
                byte[,] image = FindSample(engine, flOverview, searchMask, sampleIsTMA, permitEdgeTouchingRegions);

                // Use my best judgment for size and location, given that the mask resolution will be much less than the overview resolution.
                // What I did here was force the mask image at the same location, with native size in microns.
                mask = new MonoImageWithExtent<byte>()
                {
                    Image = image,
                    Extent = new RectangleD(flOverview.Extent.Location, 
                        searchMask.PixelSizeMicrons * ArrayUtil.Size(image))
                };
            }

            // Pad out the mask as necesary so it fills the search ROI
            mask.ForcePixelRegistrationTo(searchMask);
            
            if (includeFullSearchMask)
            {
                // Include all of the search mask, even though scan points are still generated inside of the sample region. 
                // This can be used in the case where we want to mark flagged regions (e.g. via RegionImageProcessor) 
                // that may occur outside of the sample mask, used for the generation of scan points.

                byte[,] sample = null;
                // The search mask is cut to the area the sample mask covers, so both arrays line
                // up pixel for pixel before they are combined.
                Extent.ExtractRegion(ref sample, searchMask.Image, 
                                   new Rectangle(searchMask.MapToPixel(mask.Extent.Location), mask.ImageSizePixels),
                                   Cyvirel.ImageMath.BORDER.ZERO);

                // Clipping to 0..1 turns any nonzero search-mask value into 1, keeping the merged
                // mask on the same 0/1 scale.
                Transform.Clip(ref sample, sample, (byte)0, (byte)1);
                byte[,] maskImage = mask.Image;
                Combine.GreaterOf(ref maskImage, maskImage, sample);
            }
            
            // Cropping happens after the merge, so the full search mask is still limited to the
            // search ROI.
            mask = mask.Crop(searchMask.Extent);
            
            // An all-zero mask is treated as no sample found and raises an exception rather than
            // returning an empty mask.
            if (!Inspect.AnyPixelsAboveThresh(mask.Image, (byte)0))
                throw new SampleFindingException("Unable to find sample.");

            return mask;
        }

        /// <summary>
        /// Uses Acapella scripts to find sample region on overall white-light or fluorescence overview for the purpose of 
        /// generating scan points and setting drive ranging constraints. This is done to avoid scanning when the instrument 
        /// is not loaded, or when slides are loaded for which the sample is laughably small. It provides additional 
        /// information over and above just identifying the coversip, for example removing marker pixels.
        /// </summary>
        internal static byte[,] FindSample(AcapellaEngine engine, RgbImageWithExtent bfOverview, MonoImageWithExtent<byte> searchMask, bool sampleIsTMA, bool permitEdgeTouchingRegions)
        {
            const EImagingMode imagingMode = EImagingMode.im_Brightfield;
            // The median across colour planes gives a single 8-bit plane for the script.
            byte[,] rgbBinImage = DataExtensionHelper.PixelwiseMedianPlane(bfOverview.Image);
            double widthMicrons = bfOverview.PixelSizeMicrons.Width;

            // The trailing 4 sets BinningRoundSetting only for brightfield. Other paths leave the
            // script's own value in place.
            return ExecuteFindSampleAcapellaScript(engine, rgbBinImage, widthMicrons, searchMask.Image, imagingMode, sampleIsTMA, permitEdgeTouchingRegions, 4);
        }
         
        /// <summary>
        /// Uses Acapella scripts to find sample region on overall white-light or fluorescence overview for the purpose of 
        /// generating scan points and setting drive ranging constraints. This is done to avoid scanning when the instrument 
        /// is not loaded, or when slides are loaded for which the sample is laughably small. It provides additional 
        /// information over and above just identifying the coversip, for example removing marker pixels.
        /// </summary>
        internal static byte[,] FindSample(AcapellaEngine engine, MonoImageWithExtent<ushort> flOverview, MonoImageWithExtent<byte> searchMask, bool sampleIsTMA, bool permitEdgeTouchingRegions)
        {
            const EImagingMode imagingMode = EImagingMode.im_Fluorescence;

            // The training was done at .5 microns per pixel, and we need it to find
            // coverslip at the native resolution... so this resamples to the search mask's pixel scale.
            flOverview = DataExtensionHelper.ResampleToPixelScale(flOverview, searchMask.PixelSizeMicrons);

            byte[,] compareSearchMask = null;
            // The search mask is cut to the resampled overview's footprint, and any part outside
            // the mask is filled with zeros.
            Extent.ExtractRegion(ref compareSearchMask, searchMask.Image,
                new Rectangle(searchMask.MapToPixel(flOverview.Extent.Location), flOverview.ImageSizePixels),
                Cyvirel.ImageMath.BORDER.ZERO);

            ushort[,] u = null;
            // ApplyGamma writes its result into u, so the original overview image is left
            // unchanged.
            PixelMath.ApplyGamma(ref u, flOverview.Image, ConfigHelperBase.SampleFinderGammaFL);

            Array gammaImage;
            if (sampleIsTMA)
            {
                gammaImage = u;
            }
            else
            {
                /* For a single marker, let's guarantee that at least 3/4 of the DAPI dark blobs will be quenched... this ensures that
                * even in cases where a single blob occupies more than a quarter of the image the edges will not be merged by the time
                * the perimeter is detected. */
                ushort[] u0 = null;
                // Intensities are stretched between the 0.05% and 99.95% percentiles measured
                // inside the search mask, so a few extreme pixels do not set the range.
                Range<float> limitPercentile = new Range<float>(.0005f, .9995f);
                Inspect.PopulationLimitsMask(ref u0, u, compareSearchMask, limitPercentile.Min, limitPercentile.Max);

                byte[,] s = null;
                // This maps to 8 bits, so the non-TMA path hands the script a byte image while the
                // TMA path hands it ushort.
                Transform.Stretch(ref s, u, 0, 255, u0[0], u0[1], true);
                gammaImage = s;
            }

            AcapellaEngine acapella = engine;
            Array imageInput = gammaImage;
            SizeD imagePixelSize = flOverview.PixelSizeMicrons;
            return ExecuteFindSampleAcapellaScript(acapella, imageInput, imagePixelSize.Width, compareSearchMask, imagingMode, sampleIsTMA, permitEdgeTouchingRegions);
        }

        /// <summary>
        /// With a null searchMask or null mask image, percentiles are taken over the whole overview
        /// and no search mask goes to the script. The algorithm is always forced to ALGO_A.
        /// </summary>
        public static byte[,] FindSampleFromFlowCellOverview(AcapellaEngine engine, MonoImageWithExtent<ushort> overview,
             bool sampleIsTMA, MonoImageWithExtent<byte> searchMask, double gamma)
        {
            // Scripts expect/prefer gamma-stretched image
            ushort[,] gammaStretchedOverview = null;

            // A gamma of exactly 1 skips the power step. The clone keeps the caller's image
            // untouched either way.
            if (gamma == 1)
                gammaStretchedOverview = overview.Image.Clone() as ushort[,];
            else
                PixelMath.ApplyGamma(ref gammaStretchedOverview, overview.Image, gamma);

            Array imageInput = null;
            if (sampleIsTMA)
            {
                imageInput = gammaStretchedOverview;
            }
            else
            {
                ushort[] u0 = null;
                Range<float> limitPercentile = new Range<float>(.0005f, .9995f);
                if (searchMask == null || searchMask.Image == null)
                    Inspect.PopulationLimits(ref u0, gammaStretchedOverview, limitPercentile.Min, limitPercentile.Max);
                else
                    Inspect.PopulationLimitsMask(ref u0, gammaStretchedOverview, searchMask.Image, limitPercentile.Min, limitPercentile.Max);

                byte[,] u1 = null;
                Transform.Stretch(ref u1, gammaStretchedOverview, 0, 255, u0[0], u0[1], true);

                imageInput = u1;
            }

            return ExecuteFindSampleAcapellaScript(
                            engine, 
                            imageInput, 
                            overview.PixelSizeMicrons.Width, 
                            searchMask == null ? null : searchMask.Image,
                            EImagingMode.im_Fluorescence, 
                            sampleIsTMA, 
                            true,
                            null,
                            ALGO_A
            );
        }

        /// <summary>
        /// Only byte[,] and ushort[,] inputs are accepted. When doPadding is set, the image and
        /// mask are padded by BORDER on every side before the script runs and trimmed back
        /// afterwards, so the mask returned has the input's size.
        /// </summary>
        private static byte[,] ExecuteFindSampleAcapellaScript(AcapellaEngine acapella, Array imageInput, double pixelSizeMicrons, 
            byte[,] searchMask, EImagingMode imagingMode, bool sampleIsTMA, bool doPadding, int? binningRound = null, 
            string overrideAlgorithm = null)
        {
            if (!(imageInput is byte[,]) && !(imageInput is ushort[,]))
                throw new ArgumentException("image input must be byte[,] or ushort[,]");

            AcapellaContainer container = null;

            try
            {
                string typeOfImageAsString = SampleAndCoverslipFinder.GetTypeOfImageAsString(imagingMode);
                double smallestIslandRatio = ConfigHelperBase.SampleFindingSmallestIslandRatio;
                double sampleFindingMinAreaMM2 = ConfigHelperBase.SampleFindingMinAreaMM2;
                double confidenceThreshold = ConfigHelperBase.SampleFindingConfidenceThreshold;
                double mmClosingDistance = ConfigHelperBase.SampleFindingClosingDistanceMM;
                bool discardNarrowStrips = ConfigHelperBase.SampleFindingDiscardNarrowStrips;
                bool autoDetectAlgorithm = ConfigHelperBase.SampleFindingAutoDetectAlgorithm;
                string attributeAlgorithm = ConfigHelperBase.SampleFindingAlgorithm;

                string algorithm;
                // A non-empty override wins over configuration. An empty string counts as no
                // override.
                if (!string.IsNullOrEmpty(overrideAlgorithm))
                    algorithm = overrideAlgorithm;
                else
                    algorithm = autoDetectAlgorithm ? "default" : attributeAlgorithm;

                double autoDetectOverlap = ConfigHelperBase.SampleFinderAutoDetectOverlap;

                container = new AcapellaContainer();
                
                if (imageInput is byte[,])
                {
                    byte[,] sample = imageInput as byte[,];
                    if (doPadding)
                    {
                        byte[] u1 = null;
                        // The pad value is the low population limit between the 5th and 50th
                        // percentiles, which fills the border with a dark, background-like level.
                        Inspect.PopulationLimits(ref u1, sample, .05f, .5f);
                        sample = PadArray(sample, u1[0]);
                    }
                    container.SetArray(sample, "InputImage");
                }
                else
                {
                    ushort[,] sample = imageInput as ushort[,];
                    if (doPadding)
                    {
                        ushort[] u1 = null;
                        Inspect.PopulationLimits(ref u1, sample, .05f, .5f);
                        sample = PadArray(sample, u1[0]);
                    }
                    container.SetArray(sample, "InputImage");
                }

                if (searchMask != null)
                {
                    byte[,] paddedMask = searchMask;
                    if (doPadding)
                    {
                        // The mask is padded with zeros and then inflated by the border width, so
                        // regions that touch the edge can reach into the padding.
                        paddedMask = PadArray(searchMask, 0);
                        Morphology.MaskInflate(ref paddedMask, paddedMask, BORDER().X);
                    }
                    container.SetArray(paddedMask, "SearchMask");
                }

                if (binningRound.HasValue)
                    container.SetScalar(binningRound.Value, "BinningRoundSetting");

                container.SetScalar(typeOfImageAsString, "TypeOfImage");
                container.SetScalar(pixelSizeMicrons, "PixelSize");
                container.SetScalar(sampleFindingMinAreaMM2, "SampleFindingMinAreaMM2");
                container.SetScalar(smallestIslandRatio, "SmallestIslandRatio");
                container.SetScalar(confidenceThreshold, "ConfidenceThreshold");
                container.SetScalar(mmClosingDistance, "MMClosingDistance");
                container.SetScalar(discardNarrowStrips, "DiscardNarrowStrips");
                // The TMA flag always replaces whatever algorithm was chosen above, including an
                // override, with "TMA A".
                if (sampleIsTMA)
                {
                    container.SetScalar(0.5, "PortionOfMinimumDistanceRequired");
                    container.SetScalar(0.75, "TransitionRadiusFraction");
                    container.SetScalar(3.0, "MinDistFinetune");
                    algorithm = "TMA A";
                }

                Log.TraceInformation("Attempting to instruct Acapella to approach image with algorithm " + algorithm);
                container.SetScalar(algorithm, "SampleAlgorithmSetting");
                container.SetScalar(autoDetectOverlap, "AutoDetectOverlap");

                using (AcapellaScript script = new AcapellaScript())
                {
                    acapella.ParseScript(script, SampleAndCoverslipFinder.SampleScript());
                    acapella.RunScript(script, container);
                }

                byte[,] mask = container.GetArray<byte>("SampleMask");

                if (doPadding)
                {
                    // strip off border width
                    mask = TrimArray(mask);
                    // After the trim, the result is limited to the original, uninflated search
                    // mask, which removes anything the inflation let in.
                    if (searchMask != null)
                    {
                        Combine.MaskImage(ref mask, mask, searchMask);
                    }
                }

                return mask;
            }
            finally
            {
                container?.Dispose();
            }
        }

        /// <summary>
        /// Pads the array on every side by the border width, filling the padding with the given value.
        /// </summary>
        private static byte[,] PadArray(byte[,] array, byte padVal)
        {
            Point border = BORDER();

            // The array is indexed [rows, columns], so Height is added to border.Y and Width to
            // border.X. A 1000 x 800 input becomes 1600 x 1400.
            byte[,] result = new byte[array.Height() + 2 * border.Y, array.Width() + 2 * border.X];
            General.SetAll(ref result, padVal);
            Insert.Region(ref result, array, border);
            return result;
        }

        /// <summary>
        /// Pads the array on every side by the border width, filling the padding with the given value.
        /// </summary>
        private static ushort[,] PadArray(ushort[,] array, ushort padVal)
        {
            Point border = BORDER();

            ushort[,] result = new ushort[array.Height() + 2 * border.Y, array.Width() + 2 * border.X];
            General.SetAll(ref result, padVal);
            Insert.Region(ref result, array, border);
            return result;
        }

        private static byte[,] TrimArray(byte[,] array)
        {
            // This reverses PadArray: 600 is taken off each dimension and the copy starts at (300,
            // 300).
            Size arr = ArrayUtil.Size(array) - DrawingUtil.MultiplyBy(new Size(BORDER()), 2);
            Rectangle toExtract = new Rectangle(BORDER(), arr);

            byte[,] sample = null;
            Extent.ExtractRegion(ref sample, array, toExtract, Cyvirel.ImageMath.BORDER.ZERO);

            return sample;
        }

        private static string GetTypeOfImageAsString(EImagingMode imagingMode)
        {
            if (imagingMode != EImagingMode.im_Brightfield)
                return "FL";
            return "BF";
        }
    }
}
