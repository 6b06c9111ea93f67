using System;
using System.Drawing;
using System.Linq;
using System.Xml.Serialization;

using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Mango.Serialization;
using Mango.Views;
using Scanner.Data;

namespace Scanner.Acquisition
{
    /// <summary>
    /// A few random utility functions used during the acquisition.
    /// </summary>
    public static class AcqUtilities
    {
        /// <summary>
        /// Get a FluorescenceReferenceExtract.  This is used for adjusting the transmitted light illumination values in thick sections.
        /// </summary>
        public static FluorescenceReferenceExtract MakeFluorescenceReferenceExtract(
            this IVectorizedSlideScanner scanner,
            string objectiveName, 
            ExcitedFilterPair excitedFilter,
            TunableFilterPosition filterPosition,
            CameraSettings camSettings, 
            byte resampleBinning)
        {
            // A Home filter position is passed on to the store as a flag; no crop region is
            // requested.
            return scanner.FluorescenceReferenceStore.GetExtract(scanner.ScopeInfo.GetObjectiveByName(objectiveName), excitedFilter, camSettings,
                Rectangle.Empty,resampleBinning, filterPosition == TunableFilterPosition.Home);
        }
        
        /// <summary>
        /// Get the spectral band necessary for applying the home wavelength to the contrast image.
        /// </summary>
        public static SpectralSegmentBasis MonoBFBand(this IVectorizedSlideScanner scanner, float homeWavelength = 540, float expWs = 10)
        {
            var bf = HWAccess.GetRgbBFBand(scanner).ApplyExposureTime(expWs);
            return BandUtilities.HomeStateOnly(bf.ApplyHomeWavelength(homeWavelength));
        }
        
        /// <summary>
        /// Get all of the wavelengths used in taking an RGB image.
        /// </summary>
        public static SpectralSegmentBasis RgbBand(this IVectorizedSlideScanner scanner, float homeWavelength = 540, float expWs = 10)
        {
            var bfBand = HWAccess.GetMultispectralBFBand(scanner);
            var rgbLambdas = new[] { 450f, 540f, 620f };
            Func<float,float> findClosestLambda = q =>
                {
                    // Picks the band wavelength nearest each target; on a tie MinIndex decides
                    // which one wins. If two targets map to the same wavelength, SubRange receives
                    // it twice.
                    var distances = bfBand.Wavelengths.Select(e => Math.Abs(e - q));
                    return bfBand.Wavelengths[distances.MinIndex()];
                };

            // The RGB band is normalised to a 1.0 exposure time, so the expWs and homeWavelength
            // parameters have no effect here.
            var rgb = bfBand.SubRange(rgbLambdas.Select(findClosestLambda)).ApplyExposureTime(1.0f);

            return rgb;
        }

        /// <summary>
        /// Create a BF RGB view settings object.
        /// </summary>
        public static CubeImageViewSettings CreateBfRgbViewSettings()
        {
            var settings = new CubeImageViewSettings
            {
                ColorWeighting = new HumanEyeRgbRules(),
                ScalingType = ScalingType.est_Raw,
                RawScaleLimits = new[] { new SerializableRange<decimal>(0, 255), new SerializableRange<decimal>(0, 255), new SerializableRange<decimal>(0, 255) },
                ScaleAcrossLayers = true
            };
            return settings;
        }

        /// <summary>
        /// Obtain the effective sensor pixel size based on the optics coupler magnification.
        /// </summary>
        /// <returns>Micrometers per pixel</returns>
        public static SizeD EffectiveSensorPixelSize(this IVectorizedSlideScanner scanner)
        {
            var pixelSize = scanner.TriggeredImagingSensor.PixelInfo;
            var sensorNm = new SizeD(pixelSize.xSizeNm, pixelSize.ySizeNm);
            // Sensor pixel info is in nanometres; dividing by 1000 gives micrometres, and dividing
            // by the coupler magnification gives the size at the sample, e.g. 6500 nm at 20x is
            // 0.325 um.
            var sensorUm = sensorNm/1000.0;
            var mag = scanner.OpticsCouplerInfo.Magnification;
            return sensorUm/mag;
        }

        /// <summary>
        /// Adjust an exposure time for a change in binning.
        /// </summary>
        public static float AdjustForBinning(float exposureTimeMs, int fromBinning, int toBinning)
        {
            // Exposure scales with the inverse of binned pixel area: going from 1x1 to 2x2 binning
            // turns 40 ms into 40*1/4 = 10 ms. Integer arithmetic on the factors is exact; a
            // toBinning of zero yields infinity rather than throwing, since the division is in
            // float.
            return exposureTimeMs*(fromBinning*fromBinning)/(toBinning*toBinning);
        }

        /// <summary>
        /// Check a slide seating for problems/errors.  Throws if it is wrong.
        /// </summary>
        public static void Validate(this FocusInfo.SlideSeating seating)
        {
            // Each flag is tested on its own, so a seating with several flags set reports only the
            // first, in the order thick, tilted, warped.
            if ((seating & FocusInfo.SlideSeating.ZTooPositive) == FocusInfo.SlideSeating.ZTooPositive)
                throw new SlideTaskFailedException("Sliding?  Really? The slide is too thick, and we can't adjust for that, so the image is too fuzzy.");

            if ((seating & FocusInfo.SlideSeating.ExcessiveTilt) == FocusInfo.SlideSeating.ExcessiveTilt)
                throw new SlideTaskFailedException("The slide is sufficiently tilted that the SlideSmart algorithms cannot correct adequately.");

            if ((seating & FocusInfo.SlideSeating.Inconsistent) == FocusInfo.SlideSeating.Inconsistent)
                throw new SlideTaskFailedException("The slide is too warped for our algorithms to adjust.");
        }


        /// <summary>
        /// Use the specified filter to obtain the appropriate artifact from the stage.
        /// </summary>
        public static StageRegionType GetArtifactForFilter(this ExcitedFilterPair filter)
        {
            // A blue-excited filter with far-red emission (excitation below 500 nm, emission above
            // 600 nm) is checked first, so it takes the Rainbow target even if it would also pass
            // the 445 nm test below.
            if ((filter.ExcitedWavelengthRange.Max < 500f) && (filter.ExcitedEmissionBand.Min > 600f))
            {
                return StageRegionType.Rainbow;
            }

            // Only filters whose excitation ends at or below 445 nm use the white lamp region;
            // every other filter falls through to Rainbow.
            if (filter.ExcitedWavelengthRange.Max <= 445f)
            {
                return StageRegionType.WhiteLamp;
            }

            return StageRegionType.Rainbow;
        }


    }
}
