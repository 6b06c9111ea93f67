/*
 * Keeps brightfield shading references and uses them to correct and render images: spectral cubes
 * are stored per objective and bandwidth in a nested store, and a single label color reference is
 * held beside them. Correction normalizes each incoming plane against a reference, together with
 * the image's offset, using a factor of ShadingWhitePoint times reference exposure over image
 * exposure. The label path and the cube path each keep a cache of a reference that has been
 * reshaped for the request. Saving a new reference clears the matching cache, so the next
 * correction rebuilds it. Rendering maps shaded 16-bit data to bytes through a color matrix and
 * the shared GammaLut, while reference previews use band weights, per-band stretching and a 1.8
 * gamma.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Dralaren.Acquisition;
using Scanner.Data;

namespace Lego.Data
{

    public partial class BFCompensation : IMangoSerializable
    {
        /// <summary>
        /// Named filter sets; both the overview and scan constants below select ThreeBand.
        /// </summary>
        public enum ColorFilterSet
        {
            ThreeBand,
            FourBand,
            FiveBand,
            SixBand,
            ThirdBandDownAndQuarterBand,
            Unit,
            Glass,
        }
        public const ColorFilterSet OVERVIEW_FILTER_SET = ColorFilterSet.ThreeBand;
        public const ColorFilterSet SCAN_FILTER_SET = ColorFilterSet.ThreeBand;

        /// <summary>
        /// Version number written by both this class and the nested reference store; Deserialize in
        /// either accepts only this value.
        /// </summary>
        private const int s_serVersion = 1;

        /// <summary>
        /// File that Save writes to and Load reads from; it is fixed by the constructor.
        /// </summary>
        private string m_storePath;
        /// <summary>
        /// Built once on first access to GammaLut and shared by every instance, because the field
        /// is static.
        /// </summary>
        private static byte[] s_gammaLut;
        /// <summary>
        /// Spectral cube references, keyed by objective name and tuning bandwidth.
        /// </summary>
        protected BFCubeReferenceStore m_spectralShadingStore = new BFCubeReferenceStore();
        /// <summary>
        /// Single label shading image; null until SaveLabelReference is called or Load restores
        /// one.
        /// </summary>
        protected ColorImage<ushort> m_labelShading = null;

        // Cache for the selected Cube
        private Mango.Data.Cube m_selectedCube;
        /// <summary>
        /// Exposure times of the bands kept in m_selectedCube, in the same order as its layers;
        /// CorrectCubeShading indexes both with the image index.
        /// </summary>
        private float[] m_selectedExposures;

        /// <summary>
        /// Load runs at construction, so a missing or unreadable store file leaves an empty
        /// spectral store and no label reference.
        /// </summary>
        public BFCompensation(string storePath)
        {
            m_storePath = storePath;
            Load();
        }

        public bool DisableSaveForTesting { get; set; } = false;
        /// <summary>
        /// Target value for shading: when reference and image exposures are equal, the
        /// normalization factor is exactly this value, and in GammaLut this input maps to
        /// RenderingWhitePoint.
        /// </summary>
        public const ushort ShadingWhitePoint = 3480;
        public const byte RenderingWhitePoint = 240; 

        /// <summary>
        /// Builds a new list on every read, in the order Purple, Green, Red.
        /// </summary>
        public IReadOnlyList<ColorWheelColor> ColorPlaneOrder { get { return new List<ColorWheelColor>() { ColorWheelColor.Purple, ColorWheelColor.Green, ColorWheelColor.Red }; } }

        public static byte[] GammaLut
        {
            get
            {
                if (s_gammaLut == null)
                    MakeGammaLut();
                return s_gammaLut;
            }
        }

        #region Correction members

        /// <summary>
        /// Accepts only raw ushort cubes taken with the tunable filter engaged, judged from the
        /// first spectral segment. A reference with the FlyThrough_Narrowband_6nm bandwidth is
        /// refused.
        /// </summary>
        public void SaveSpectralReference(Mango.Data.Cube cube)
        {
            var elemType = cube.Info.ElementType;
            if (Type.GetTypeCode(elemType) != TypeCode.UInt16)
                throw new ArgumentException("Shading reference has to be in raw intensity units(ushort)");
            if (cube.Info.NativePixelUnits != Mango.Data.EPixelUnitType.pu_Raw)
                throw new ArgumentException("Shading reference has to be in raw intensity units");
            var sr = (SpectralSegmentRules)cube.Info.SpectralSegments.First();
            if (!sr.TunableFilterEngaged)
                throw new ArgumentException("References for shading correction have to be collected using tunable filter. Use 6nm calibration configuration to collect references.");
            if (sr.TuningInfo.Bandwidth == TunableFilterConfig.FlyThrough_Narrowband_6nm)
                throw new ArgumentException("The system does not support sub-6nm bandwidth for now.");
            // Stores under the cube's objective and bandwidth, replacing any earlier reference
            // with the same key.
            m_spectralShadingStore.SaveReference(new Mango.Data.Cube(cube.Data, cube.Info));

            // Drops the cached reduced cube so the next CorrectCubeShading rebuilds it from the
            // store, even if its cache key would still match.
            m_selectedCube = null;
        }

        /// <summary>
        /// Only the pixel units are checked here; camera settings and exposures are checked later,
        /// when UpdateCache first needs them.
        /// </summary>
        public void SaveLabelReference(ColorImage<ushort> labelShading)
        {
            if (labelShading.Info.NativePixelUnits != Mango.Data.EPixelUnitType.pu_Raw)
                throw new ArgumentException("Shading reference has to be in raw intensity units");

            m_labelShading = labelShading;

            // Keep the cached image up to date.
            m_labelCache = null;
        }

        public bool HasSpectralReference(Mango.Data.Objective o, SpectralSegmentRules r) => m_spectralShadingStore.ReferenceExist(o.Name, r);

        public bool HasLabelReference() => m_labelShading != null;

        public float[] GetLabelExposureTime()
        {
            if (m_labelShading == null)
                throw new InvalidOperationException("Label shading reference does not exist yet");
            // A copy is returned so that callers cannot change the stored reference's exposure
            // array.
            return (float[])m_labelShading.Info.ExposureMs.Clone();
        }

        /// <summary>
        /// Returns the exposures of every band in the stored reference, not only those of a later
        /// reduced request.
        /// </summary>
        public float[] GetCubeExposureTime(string objectiveName, SpectralSegmentRules rules)
        {
            if (!m_spectralShadingStore.ReferenceExist(objectiveName, rules))
                throw new InvalidOperationException($"Reference for objective {objectiveName} bw {rules.TuningInfo.Bandwidth} does not exist");
            return m_spectralShadingStore.GetReference(objectiveName, rules).Info.SpectralSegments.ExposureTimes().ToArray();
        }

        /// <summary>
        /// Shades the raw image against the label reference, then converts it to 8-bit color with
        /// LabelLedCorrectionMatrix and GammaLut.
        /// </summary>
        public RgbImageWithExtent RenderLabelImage(ColorImage<ushort> rawImage)
        {
            CorrectLabelShading(rawImage);

            ColorImageInfo info;
            SizeD size;
            byte[,,] plane = null;
            // The plane starts null, so the library allocates the byte output.
            Cyvirel.ImageMath.PixelMath.ApplyColorCorrectionWithGamma(ref plane, rawImage.Image, LabelLedCorrectionMatrix,
              (ushort)rawImage.Info.OffsetForShading(), GammaLut);

            info = rawImage.Info;
            if ((!info.SampleLocation.HasValue) || (!info.InstrumentConfiguration.MicronsPerPixel.HasValue))
                throw new ArgumentException("The info record in the color image does not have the correct microns per pixel or sample location");
            var Location = info.SampleLocation.Value;
            // The physical size is microns per pixel times the pixel size. For example, 0.5 µm on
            // a 1000×800 image gives 500×400 µm, and the extent is centred on the sample location,
            // so its corner is the location minus (250, 200).
            size = new SizeD(info.InstrumentConfiguration.MicronsPerPixel.Value, info.InstrumentConfiguration.MicronsPerPixel.Value) * info.ImageSize;
            return new RgbImageWithExtent() { Extent = new RectangleD(Location.XY - (size / 2.0), size), Image = plane };
        }

        /// <summary>
        /// Label reference re-described for the last camera settings and exposures seen;
        /// CacheMatchesRequest compares against its info.
        /// </summary>
        ColorImage<ushort> m_labelCache = null;

        /// <summary>
        /// For each channel the factor is ShadingWhitePoint × reference exposure ÷ image exposure,
        /// rounded. For example, a 10 ms reference with a 20 ms image gives 3480 × 10 / 20 = 1740.
        /// Zip pairs the channels by position, so both exposure arrays must list channels in the
        /// same order.
        /// </summary>
        protected void CorrectLabelShading(ColorImage<ushort> image)
        {
            if (!CacheMatchesRequest(image.Info))
                UpdateCache(image.Info);

            var plane = image.Image;
            var shadingExposureTimes = m_labelCache.Info.ExposureMs; //also called ref exposure
            var imageExposureTimes = image.Info.ExposureMs;
            var exposureRatio = shadingExposureTimes.Zip(imageExposureTimes, (shading, actual) => (ushort)Math.Round(ShadingWhitePoint * shading / actual)).ToArray();
            var offset = image.Info.OffsetForShading();
            Cyvirel.ImageMath.Combine.NormalizeWithOffset(ref plane, plane, (ushort)offset, m_labelCache.Image, exposureRatio);
        }

        /// <summary>
        /// A null cache never matches. Otherwise the camera settings must be value-equal and the
        /// exposure arrays equal element by element.
        /// </summary>
        protected bool CacheMatchesRequest(ColorImageInfo info) => (m_labelCache != null && info.CameraSettings.ValueEqualsSafe(m_labelCache.Info.CameraSettings)) && info.ExposureMs.ElementsEqual(m_labelCache.Info.ExposureMs);

        /// <summary>
        /// Rebuilds m_labelCache for the given image. It throws if there is no label reference, if
        /// the camera settings or exposures are missing, or if the binning differs from the
        /// reference's binning.
        /// </summary>
        void UpdateCache(ColorImageInfo info)
        {
            if (m_labelShading is null)
                throw new InvalidOperationException("The current Label shading reference is invalid. Please collect a Label shading reference.");
            if (info.CameraSettings is null)
                throw new ArgumentException("The camera settings collected on the raw color image must not be null");
            if (info.ExposureMs == null)
                throw new ArgumentException("TE info must be provided in the color image info.");

            // We just assume shading and image alignment. If this is ever false, we need to handle contingencies
            if (info.CameraSettings.Binning != m_labelShading.Info.CameraSettings.Binning)
                throw new ArgumentException("Currently we just assume shading and image alignment, thus the binnings must match");

            var shadingInfo = m_labelShading.Info;

            if (info.CameraSettings.Binning != shadingInfo.CameraSettings.Binning)
                throw new InvalidOperationException("You must set shading to the same hbinning as the scan颅");

            // Compute the ROI of the shading image in scan-relative coordinates
            var refRoi = shadingInfo.CameraSettings.ROI;
            var scanRoi = info.CameraSettings.ROI;
            // Expresses the scan ROI relative to the reference ROI's upper-left corner. For
            // example, a reference at (100, 50) and a scan at (300, 250) give an offset of (200,
            // 200). Only the size of this rectangle is used below.
            scanRoi.Offset(-refRoi.X, -refRoi.Y); // Move region relative to scan ROI (Zero is upper left)

            // Keeps the reference's exposures, units and instrument data, but takes the image size
            // from the scan ROI divided by binning. With a 512×512 ROI at binning 2, that size is
            // 256×256.
            ColorImageInfo shadingCacheInfo = new ColorImageInfo(
                shadingInfo.ImagingFilters,
                shadingInfo.ExposureMs, // effectively, "ref exposure times" but again we are relying on the LED to exposure ratio invariant holding
                scanRoi.Size.DivideBy(info.CameraSettings.Binning), // resized for the image we shade
                shadingInfo.NumChannels, // grab the num channels from the shading info
                ResampleSettings.Unity,
                string.Empty, // Destination root folder is irrelevant for the bf compensation class since we do not save the image
                string.Empty,
                false, // we don't do onboard rendering
                EImagingMode.im_Brightfield, 
                typeof(ushort), 
                info.CameraSettings, 
                shadingInfo.NativePixelUnits, 
                shadingInfo.ScalingInfoTable, 
                shadingInfo.InstrumentConfiguration, 
                shadingInfo.AcquiredTime, 
                shadingInfo.ImageID, 
                shadingInfo.SampleLocation);

            // The cache shares the label reference's pixel array; only its info record is new.
            m_labelCache = new ColorImage<ushort>()
            {
                Info = shadingCacheInfo,
                Image = m_labelShading.Image
            };
        }

        /// <summary>
        /// Shade correct the image passed into the proc info
        /// </summary>
        /// <param name="info"></param>
        public void CorrectCubeShading(ImagePipelineInfo info, string objectiveName, SpectralSegmentBasis rules, CameraSettings cameraSettings)
        {
            // UpdateSelectedCube runs only when the objective, rules or camera settings change, so
            // consecutive images of the same acquisition reuse the reduced reference.
            if (!CacheMatchesRequest(objectiveName, rules, cameraSettings))
                UpdateSelectedCube(objectiveName, rules, cameraSettings);

            var refData = (ushort[,,])m_selectedCube.Data;
            var exposureTimes = rules.Exposure;
            // Same factor as the label path, but for a single band: ShadingWhitePoint × reference
            // exposure ÷ requested exposure, both taken at info.ImageIndex. That index must
            // therefore be within both the reduced cube's layers and the exposure array of rules.
            var ratio = (ushort)Math.Round(ShadingWhitePoint * m_selectedExposures[info.ImageIndex] / exposureTimes[info.ImageIndex]);
            Cyvirel.ImageMath.Combine.NormalizeWordInPlaceWithOffset(info.Image, info.ImageSize, info.DarkOffset, refData, info.ImageIndex, ratio);
        }

        /// <summary>
        /// The cube must have exactly three channels. The result goes into rendered through
        /// LctfCorrectionMatrix3Band and GammaLut, and the cube's shading offset is passed along.
        /// </summary>
        public void RenderColorImage(ICube cube, ref byte[,,] rendered, byte whitePoint = RenderingWhitePoint)
        {
            var info = cube.Info;
            if (info.NumChannels != 3)
                throw new InvalidOperationException("The given cube must have exactly three layers!");

            var offset = info.OffsetForShading();
            
            Cyvirel.ImageMath.PixelMath.ApplyColorCorrectionWithGamma(
                ref rendered,
                cube.Data as ushort[,,],
                LctfCorrectionMatrix3Band,
                ((ushort)offset),
                GammaLut);
        }
        /// <summary>
        /// Returns a result from the label reference if its objective name matches. Otherwise it
        /// uses the first stored cube for that objective, reached through that cube's first
        /// spectral segment. It returns null when neither exists.
        /// </summary>
        private T PerformActionOnShadingReference<T>(string objName, Func<ICube, T> onCube, Func<ColorImage<ushort>, T> onImage) where T: class
        {
            if (m_labelShading != null && m_labelShading.Info != null && m_labelShading.Info.InstrumentConfiguration.Objective.Name.NamesMatch(objName)) // label shading does not have rules
                return onImage(m_labelShading);
            var cubeInfos = m_spectralShadingStore.ReferencesForObjective(objName);
            if (cubeInfos.Any())
            {
                var rule = cubeInfos.First().SpectralSegments.First(); // the first spectral segment of the first reference
                var cube = m_spectralShadingStore.GetReference(objName, rule);
                return onCube(cube);
            }
            return null;
        }

        /// <summary>
        /// Provide a rendering of a reference to identify the tuned LED types
        /// </summary>
        /// <param name="selectedRef"></param>
        /// <param name="simple"></param>
        /// <returns></returns>
        private System.Drawing.Bitmap RenderSelectedReference(ICube selectedRef, bool simple)
        {
            var renderedArray = RenderCubeToByteArray(selectedRef, simple);
            return RenderToBitmap(renderedArray);
        }

        /// <summary>
        /// Provide a rendering of a reference to identify the tuned LED types
        /// </summary>
        /// <param name="selectedRef"></param>
        /// <param name="simple"></param>
        /// <returns></returns>
        private System.Drawing.Bitmap RenderSelectedReference(ColorImage<ushort> selectedRef, bool simple)
        {
            var renderedArray = RenderImageToByteArray(selectedRef, simple);
            return RenderToBitmap(renderedArray);
        }

        /// <summary>
        /// Given a cube, reduce to three bands of equal width, and normalize. Call RenderToBitmap() to render to a bitmap
        /// </summary>
        /// <param name="selectedRef"></param>
        /// <param name="simple"></param>
        /// <returns></returns>
        private byte[,,] RenderCubeToByteArray(ICube selectedRef, bool simple)
        {
            var info = selectedRef.Info;
            // The weight matrix folds the channels into three groups in index order; the first
            // group becomes plane 0.
            var weights = MakeEqualBGRWeights((int)info.NumChannels); // Compress into B,G,R
            float[,,] spectralDotProduct = null; // output
            // The dot product gives a float cube with three layers, one per weight row.
            Cyvirel.ImageMath.PixelMath.SpectralDotProduct(ref spectralDotProduct, (ushort[,,])selectedRef.Data, 0, weights);
            return RenderToByteArrayCommon(spectralDotProduct, simple);
        }

        /// <summary>
        /// Swap Red/Blue planes since shading label images currently come in BGR image order
        /// </summary>
        /// <param name="selectedRef"></param>
        /// <param name="simple"></param>
        /// <returns></returns>
        private byte[,,] RenderImageToByteArray(ColorImage<ushort> selectedRef, bool simple)
        {
            // The label reference is swapped and converted to float, so it takes no band
            // weighting, unlike the cube path.
            ushort[,,] swapped = null;
            Cyvirel.ImageMath.General.SwapRedAndBlue(ref swapped, selectedRef.Image);
            float[,,] spectralDotProduct = null;
            Cyvirel.ImageMath.General.ToFloat(ref spectralDotProduct, swapped);
            return RenderToByteArrayCommon(spectralDotProduct, simple);
        }

        /// <summary>
        /// Rescale and apply gamma.
        /// </summary>
        /// <param name="spectralDotProduct"></param>
        /// <param name="simple"></param>
        /// <returns></returns>
        private byte[,,] RenderToByteArrayCommon(float[,,] spectralDotProduct, bool simple)
        {
            // MinMaxCube fills one row per layer; the code reads column 1 as that layer's maximum.
            float[,] minMaxs = null; // output
            Cyvirel.ImageMath.Inspect.MinMaxCube(ref minMaxs, spectralDotProduct);
            // In simple mode all three layers share the largest maximum, so their relative
            // brightness survives the stretch. Without it, each layer is stretched to its own
            // maximum, which balances the colors.
            if (simple)
            {
                // stretch then render contour
                var maxValue = (float)Math.Max(minMaxs[0, 1], Math.Max(minMaxs[1, 1], minMaxs[2, 1]));  // to render a contour, we must stretch to the max of the max of all three bands.
                minMaxs[2, 1] = minMaxs[1, 1] = minMaxs[0, 1] = maxValue;
            }
            // scale each layour to have equal best and worst values ("balance" colors)
            for (int layer = 0; layer < 3; layer++)
                Cyvirel.ImageMath.Transform.StretchLayer(ref spectralDotProduct, spectralDotProduct, layer, 0, 250, 0, minMaxs[layer, 1], true);

            byte[,,] byteCube = null; // output
            Cyvirel.ImageMath.General.ToByte(ref byteCube, spectralDotProduct);
            // apply gamma
            ApplyLut(byteCube, (double)1.8);
            return byteCube;
        }

        /// <summary>
        /// Render the given three-band byte cube to a bitmap
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        internal Bitmap RenderToBitmap(byte[,,] a)
        {
            // The bitmap takes the array's width and height, and BitmapHelpers draws the byte cube
            // into it.
            Bitmap bm = new Bitmap(a.Width(), a.Height(), PixelFormat.Format32bppRgb);
            using (var g = Graphics.FromImage(bm))
            {
                BitmapHelpers.RenderToGraphic(g, a, a.Rectangle());
            }

            return bm;
        }

        /// <summary>
        /// Splits n channels into three equal-width windows and gives each channel a weight for
        /// each window. The first index in a window gets 1, interior indexes get min(distance from
        /// the window start, 1), and the index just past the window end gets the fraction that
        /// falls inside. For n=4 the width is 4/3, so window 0 weights the channels as 1, 1, 0.333,
        /// 0.
        /// </summary>
        internal double[,] MakeEqualBGRWeights(int n)
        {
            int ii;
            double wid = (double)n / 3;
            double[,] res = new double[3, n];
            for (int color = 0; color < 3; color++)
            {
                double x1 = color * wid;
                double x2 = x1 + wid;
                var lhi = (int)Math.Floor(x1);
                var uhi = (int)Math.Ceiling(x2);
                double kern;
                for (ii = 0; ii < n; ii++)
                {
                    kern = 0;
                    if ((ii >= lhi) && (ii <= uhi))
                    {
                        if (ii > x2)
                            kern = x2 - (ii - 1);
                        else
                        {
                            if (ii == lhi) 
                                kern = 1;
                            else 
                                kern = Math.Min((double)(ii - x1), 1d);
                        }
                    }
                    res[color, ii] = kern;
                }
            }

            return res;
        }

        /// <summary>
        /// Builds a 256-entry table i^(1/gamma) × norm, where norm makes 255 map to 255 and 0 stays
        /// 0. With gamma 1.8, input 64 gives (64/255)^0.556 × 255 ≈ 118.
        /// </summary>
        internal void ApplyLut(byte[,,] cube, double gamma)
        {
            var eightBitmax = 255.0;
            var norm = eightBitmax / Math.Pow(eightBitmax, 1.0 / gamma);
            var lut = new byte[256];
            for (var i = 0; i < 256; ++i)
                lut[i] = (byte)(Math.Pow(i, 1.0 / gamma) * norm);

            Cyvirel.ImageMath.PixelMath.ApplyLut(ref cube, cube, lut, 0, true);
        }

        /// <summary>
        /// Cuts the stored reference down to the bands of rules and to the region and binning of
        /// camSettings, then caches the result with its matching exposures. It throws if the
        /// reference is missing or if the reference's first segment cannot span the requested
        /// rules.
        /// </summary>
        private void UpdateSelectedCube(string objName, SpectralSegmentRules rules, CameraSettings camSettings)
        {
            if (!m_spectralShadingStore.ReferenceExist(objName, rules))
                throw new InvalidOperationException($"Reference for objective {objName} bw {rules.TuningInfo.Bandwidth} does not exist");

            if (camSettings == null)
                throw new ArgumentException("Camera settings must not be null.");

            if (rules == null)
                throw new ArgumentException("Spectral rules must not be null.");

            // The reference is reduced to the requested bands and to the requested region.
            var reference = m_spectralShadingStore.GetReference(objName, rules);
            var info = reference.Info;
            if (!info.SpectralSegments.First().SpansRules(rules))
                throw new InvalidOperationException($"{info.SpectralSegments.First().PublicName} can not cover {rules.PublicName}");

            var requestedRules = new[] { rules };
            var wavelengths = info.SpectralSegments.Wavelengths();
            var requestedWavelengths = requestedRules.Wavelengths();
            // Marks each reference band whose wavelength is requested. For example, reference
            // bands 450, 500, 550, 600 with a request for 500 and 550 give false, true, true,
            // false.
            var includedBands = wavelengths.Select(w => requestedWavelengths.Contains(w)).ToArray();
            ushort[,,] outData = null;
            var referenceData = (ushort[,,])reference.Data;
            float[] outExposures;

            // it is slow to copy unnecessarily, so check whether all bands are included and no-op if we can.
            if (includedBands.All((bool a) => a))
            {
                outData = referenceData;
                // When every band is kept, the stored array is used directly rather than
                // extracted.
                outExposures = info.SpectralSegments.ExposureTimes();
            }
            else
            {
                Cyvirel.ImageMath.General.ExtractCube(ref outData, referenceData, includedBands);
                // Keeps the exposure of each included band, in layer order, so that
                // m_selectedExposures lines up with the extracted layers.
                outExposures = info.SpectralSegments.ExposureTimes()
                                                    .Zip(includedBands, (t, b) => new Pair<float, bool>(t, b))
                                                    .Where(p => p.Second)
                                                    .Select(p => p.First).ToArray();
            }

            // All shading libraries are raw Intensity, so the reference's pixel units are used.
            var subsetInfo = new Mango.Data.CubeInfo(
                imSize: camSettings.ROI.Size.DivideBy(camSettings.Binning), 
                numChannels: (uint)outData.Layers(), 
                postSampling: ResampleSettings.Unity, 
                path: string.Empty, 
                name: string.Empty, 
                isOD: false,
                im3FromTiff: false,
                format: EImageFormat.cft_Cube, 
                mode: EImagingMode.im_Brightfield,
                elementType: typeof(ushort), 
                nativePixelUnits: info.NativePixelUnits, 
                scalingInfo: info.ScalingInfoTable, 
                spectralSegments: SpectralHelpers.ApplyExposureTimes(requestedRules, outExposures),
                cameraSettings: camSettings, 
                instrumentConfiguration: info.InstrumentConfiguration, 
                acquiredTime: info.AcquiredTime,
                imageId: info.ImageID,
                sampleLocation: info.SampleLocation);
            //  copy a subset of the cube (ROI) just like in the BF image
            var foundROI = info.CameraSettings.ROI;
            var neededROI = camSettings.ROI;
            // As in the label path, the requested ROI is made relative to the reference's ROI
            // origin before cropping.
            neededROI.Offset(-foundROI.X, -foundROI.Y); // Move region relative to scan ROI (Zero is upper left)
            // With binning other than 1, the region is resampled by the binning factor; otherwise
            // it is only cropped.
            if (subsetInfo.CameraSettings.Binning != 1)
                Cyvirel.ImageMath.Extent.ReSample(ref outData, outData, neededROI, subsetInfo.CameraSettings.Binning, RESAMPLETYPES.RES_LAYER_LINEAR);
            else
                Cyvirel.ImageMath.Extent.ExtractRegion(ref outData, outData, neededROI, BORDER.RIGHT_OUTSIDE);

            m_selectedCube = new Mango.Data.Cube(outData, subsetInfo);
            m_selectedExposures = outExposures;
        }
        /// <summary>
        /// Matches only if a cube is cached, its objective name is exactly equal (this uses ==, not
        /// NamesMatch), rules equal its first spectral segment, and the camera settings are
        /// value-equal.
        /// </summary>
        public bool CacheMatchesRequest(string objName, SpectralSegmentRules rules, CameraSettings camSettings) => m_selectedCube is Mango.Data.Cube
            && m_selectedCube.Info.InstrumentConfiguration.Objective.Name == objName
            && new[] { rules }.First().ValueEqualsSafe(m_selectedCube.Info.SpectralSegments.First())
            && m_selectedCube.Info.CameraSettings.ValueEqualsSafe(camSettings);

        #endregion

        #region Color Correction
        /// <summary>
        /// Creates a LUT that can be used to convert a shading reference to rendered color space.
        /// </summary>
        private static void MakeGammaLut()
        {
            // The table is long enough for inputs somewhat above ShadingWhitePoint: 3480 ×
            // (17/16)^1.8 + 1 is about 3882 entries, so indexes up to about 3881 are covered.
            var digestConversionFactor = Math.Pow(17.0 / 16.0, 1.8);
            s_gammaLut = new byte[(int)((ShadingWhitePoint * digestConversionFactor) + 1)];
            var range = new Range<int>(0, 255);

            for (int i = 0; i < s_gammaLut.Length; i++)
            {
                // Output is 240 × (i / 3480)^(1.8/3.24), clamped to 0…255. Input 3480 gives 240,
                // input 0 gives 0, and the largest index gives about 250.
                var ow = Math.Pow(i / (double)ShadingWhitePoint, 1.8 / 3.24);
                s_gammaLut[i] = (byte)range.Bound((int)(RenderingWhitePoint * ow));
            }
        }

        #endregion

        #region Serialization

        public void Save()
        {
            // With DisableSaveForTesting set, nothing is written to disk.
            if (DisableSaveForTesting) return;

            Serializer.SerializeToFile(m_storePath, this);
        }

        public void Load()
        {
            try
            {
                // Only IOException is caught, and in that case the current fields are left as they
                // were. Other deserialization failures, such as a bad version, propagate to the
                // caller.
                Serializer.DeserializeFromFile(m_storePath, this);
            }
            catch (IOException)
            {
                return;
            }
        }

        /// <summary>
        /// The field order here (version, spectral store, label shading) is the format that
        /// Deserialize reads back.
        /// </summary>
        public void Serialize(Serializer ser)
        {
            ser.Serialize(s_serVersion, VersionSN);
            ser.Serialize(m_spectralShadingStore, SpectralShadingStoreSN);
            ser.Serialize(m_labelShading, LabelShadingSN);
        }

        public void Deserialize(Serializer ser)
        {
            int version = ser.Deserialize<int>(VersionSN);
            if (version == 1)
            {
                m_spectralShadingStore = ser.Deserialize<BFCubeReferenceStore>(SpectralShadingStoreSN);
                m_labelShading = ser.Deserialize<ColorImage<ushort>>(LabelShadingSN);
            }
            else
                throw SerializerUtilities.MakeBadVersionException(this, version, GetType().Name);
        }

        #region Serialization helpers

        /// <summary>
        /// One cube per objective and bandwidth; the key is built from the objective name and the
        /// bandwidth only.
        /// </summary>
        protected class BFCubeReferenceStore : IMangoSerializable
        {
            private Dictionary<string, Mango.Data.Cube> m_byBandwidthCube;

            public BFCubeReferenceStore()
            {
                m_byBandwidthCube = new Dictionary<string, Mango.Data.Cube>();
            }

            public IEnumerable<ICubeInfo> ReferencesForObjective(string objName)
            {
                // Matching here uses NamesMatch, whereas the keyed lookups below need the exact
                // name used when saving. The result is materialized into a list.
                return m_byBandwidthCube.Values.Where(c => c.Info.InstrumentConfiguration.Objective.Name.NamesMatch(objName))
                    .Select(c => c.Info).ToList();
            }

            public bool ReferenceExist(string objName, SpectralSegmentRules rules) => m_byBandwidthCube.ContainsKey(KeyForCube(objName, rules));

            public void SaveReference(Mango.Data.Cube cube)
            {
                var objName = cube.Info.InstrumentConfiguration.Objective.Name;
                var rules = (SpectralSegmentRules)cube.Info.SpectralSegments.First();
                // Assigns through the indexer, so a repeated key replaces the earlier cube.
                m_byBandwidthCube[KeyForCube(objName, rules)] = cube;
            }

            public Mango.Data.Cube GetReference(string objName, SpectralSegmentRules rules)
            {
                var key = KeyForCube(objName, rules);
                // Unlike the dictionary indexer, this throws InvalidOperationException with the
                // objective and bandwidth in the message.
                if (!m_byBandwidthCube.ContainsKey(key))
                    throw new InvalidOperationException($"Objective {objName}, rule {rules.TuningInfo.Bandwidth} does not exist.");
                return m_byBandwidthCube[key];
            }

            /// <summary>
            /// For example, objective "X" with bandwidth B gives the key "X_B", so references that
            /// differ in other rule fields share one slot.
            /// </summary>
            private string KeyForCube(string objName, SpectralSegmentRules rules) => $"{objName}_{rules.TuningInfo.Bandwidth}";

            #region Serialization

            public void Serialize(Serializer ser)
            {
                ser.Serialize(s_serVersion, VersionSN);
                ser.Serialize(m_byBandwidthCube, ByBandwidthCubeSN);
            }

            public void Deserialize(Serializer ser)
            {
                int version = ser.Deserialize<int>(VersionSN);
                if (version == 1)
                {
                    // Replaces the whole dictionary with the deserialized one.
                    m_byBandwidthCube = ser.Deserialize<Dictionary<string, Mango.Data.Cube>>(ByBandwidthCubeSN);
                }
                else
                    throw SerializerUtilities.MakeBadVersionException(this, version, GetType().Name);
            }
            #endregion
        }

        /// <summary>
        /// Holds a rendered reference bitmap together with its acquisition date and exposure times;
        /// all three are set only through the constructor.
        /// </summary>
        public class RenderedReference
        {
            private Bitmap m_bmp;
            private DateTime m_acquisitionDate;
            private float[] m_cubeTE;

            public RenderedReference(Bitmap bmap, DateTime acqDate, float[] exposureMs)
            {
                Image = bmap;
                AcquisitionDate = acqDate;
                ExposureMs = exposureMs;
            }

            public Bitmap Image { get => m_bmp; private set => m_bmp = value; }

            public DateTime AcquisitionDate { get => m_acquisitionDate; private set => m_acquisitionDate = value; }

            public float[] ExposureMs { get => m_cubeTE; private set => m_cubeTE = value; }
        }
        #endregion
        #endregion
    }
}
