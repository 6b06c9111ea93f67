using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;

namespace Mango.Data.Synthetic
{
    /// <summary>Synthetic Response System</summary>
    /// <remarks>
    /// <para>
    /// A synthetic response system is a high-level model using simple physical
    /// equations to approximate the optical signal chain of a hyperspectral
    /// microscope. The signal chain consists of the light source, tunable filter,
    /// sensor, and sometimes slide. For each of the components, we model
    /// approximate physical equations relating input to output spectral responses.
    /// </para>
    /// <para>
    /// Fluors, as used in fluorescent imagery, are also modeled using a physical
    /// equation relating its excitation spectral response and emission spectral
    /// response. Hence, such an equation will also approximate the full
    /// measurement signal chain of a fluorescent measurement given the lamp,
    /// tunable filter, excitation/emission filter cube, sensor, and fluor.
    /// </para>
    /// </remarks>
    public class SyntheticResponse
    {
        private readonly InstrumentConfiguration configuration;

        /// <summary>Constructor</summary>
        /// <param name="lamp">lamp</param>
        /// <param name="lctf">tunable filter. Can be null if no tunable filter.</param>
        /// <param name="sensor">sensor</param>
        /// <param name="config">Instrument configuration from which synthetic response will be calculated.</param>
        public SyntheticResponse(Lamp lamp,
                                 LCTF lctf,
                                 Sensor sensor,
                                 InstrumentConfiguration config)
        {
            Lamp = lamp;
            LCTF = lctf;
            Sensor = sensor;
            configuration = config;
        }

        /// <summary>Map of stain names to colors used when creating spectral libraries</summary>
        internal static Dictionary<string, Color> FluorColors = new Dictionary<string, Color> {
                {"Alexa Fluor 488", Color.Blue},
                {"Alexa Fluor 568", Color.LimeGreen},
                {"Alexa488", Color.LimeGreen},
                {"Alexa 488", Color.Yellow},
                {"FITC", Color.Yellow},
                {"GFP", Color.Orange},
                {"Alexa594", Color.Red},
                {"Alexa 594", Color.Red},
                {"Alexa647", Color.DarkRed},
                {"Alexa 647", Color.DarkRed},
                {"Alexa Fluor 647", Color.DarkRed},
                { "CFP", Color.Cyan },
                { "EGFP", Color.Lime},
                { "YFP", Color.Yellow },
                { "MCherry", Color.FromArgb(0xFF, 0x80, 0x00) },
                { "Katushka2S", Color.Red },
                { "iRFP", Color.Magenta},
                { MotifResponse.MotifPartNo, Color.DarkSlateGray}
            };

        /// <summary>Lamp</summary>
        public Lamp Lamp { get; private set; }

        /// <summary>Tunable filter used to get a high resolution spectral signal. Can be null.</summary>
        public LCTF LCTF { get; private set; }

        /// <summary>Sensor</summary>
        public Sensor Sensor { get; private set; }

        /// <summary>Creates a SpectralLibrary containing synthetic stains for each of the fluors.</summary>
        /// <param name="rules">Array of SpectralSegmentRules which determine the resolution at which to calculate each synthetic stain.</param>
        /// <param name="filters">Filters for which to calculate each synthetic stain.</param>
        /// <param name="fluors">Fluors for which to calculate synthetic stains.</param>
        /// <returns>A SpectralLibrary containing synthetic stains for each fluor in <paramref name="fluors"/>.</returns>
        public AbstractSpectralLibrary CreateSpectralLibrary(IEnumerable<SpectralSegmentRules> rules,
                                                             List<Filter> filters,
                                                             List<Fluor> fluors)
        {
            // Each rule is paired with the filter at the same index, so the counts must match
            // before any stain is built.
            if (rules.Count() != filters.Count) throw (new ArgumentException($"Number of {nameof(rules)} and number of {nameof(filters)} must match"));
            // Rejecting an empty fluor list here means no empty library is ever returned.
            if (fluors.Count == 0) throw (new ArgumentException($"{nameof(fluors)} must not be empty"));

            // Create stains using the given spectral segment information
            List<AbstractStain> stains =
                fluors.Select((fluor, i) => CreateStain(rules, filters, fluor, fluor.Name)).ToList();

            // Create SpectralLibrary, which assumes that all spectra are in the same SpectralSegment
            if (rules.All(a => a.WellFormed()))
            {
                return new SpectralLibrary(stains);
            }
            // Create SpectralContiguousSlidesSpectralLibrary, which allows spectra to be in different SpectralSegments
            else
            {
                return new SpectralLibraryFromCSL(stains);
            }
        }

        /// <summary>Creates a synthetic stain using the given filter cube and fluor.</summary>
        /// <param name="rules">Array of SpectralSegmentRules which determine the resolution at which to calculate the synthetic stain.</param>
        /// <param name="filters">Filters for which to calculate the synthetic stain. Should be a singleton list.</param>
        /// <param name="fluor">Fluor for which the stain will be synthesized.</param>
        /// <param name="categoryName">Stain category to use in the output stain.</param>
        /// <returns>Synthetic stain.</returns>
        public AbstractStain CreateStain(IEnumerable<SpectralSegmentRules> rules,
                                         List<Filter> filters,
                                         Fluor fluor,
                                         string categoryName)
        {
            // Build up each vector
            List<double[]> pixelVectors;
            if (IsMotifAF(rules, fluor.Name))
            {
                // The motif path calls MotifResponse once per filter and ignores the rules'
                // wavelengths.
                pixelVectors = filters.Select(filter => MotifResponse.Response(fluor, filter, this.configuration)).ToList();
            }
            else
            {
                // Perform a computation at the center of each SpectralSegment
                pixelVectors = rules.Select((rule, i) =>
                        SystemResponseToFluor(
                            filters[i], fluor, rule.Wavelengths.Select(w => (int)w).ToArray()))
                    .ToList();
            }

            AbstractStain stain = CreateMonoStain(rules,
                                                  fluor.Name,
                                                  categoryName,
                                                  pixelVectors);
            return stain;
        }

        /// <summary>Creates a synthetic stain for the motif.</summary>
        /// <param name="rules">Array of SpectralSegmentRules which determine the resolution at which to calculate the synthetic stain.</param>
        /// <param name="filters">Filters of which to calculate the synthetic stain.</param>
        /// <remarks>Unlike normal fluors, the motif requires the entire filter cube (fluors require only the excitation filter) to compute the response.</remarks>
        /// <returns>Synthetic stain.</returns>
        public AbstractStain CreateMotifAFStain(IEnumerable<SpectralSegmentRules> rules, List<Filter> filters)
        {
            const string motifName = MotifResponse.MotifPartNo;
            // The motif stain is only valid when IsMotifAF holds for these rules and this lamp, so
            // any other state is treated as a programming error.
            if (!IsMotifAF(rules, motifName))
            {
                throw new InvalidOperationException("Unmixing spectral segments did not fit requirements for the Motif. This problem only happens if there is an error in the code.");
            }

            var motifSpectra = MotifResponse.Spectra(this.configuration)[motifName];
            // Each segment gets a one-element vector taken from the motif spectra by the filter's
            // excitation part number; a filter whose part number is missing there throws.
            List<double[]> pixelVectors = filters.Select(filter => new[] { motifSpectra[filter.ExcitationPartNo] }).ToList();
            return CreateMonoStain(rules, motifName, motifName, pixelVectors);
        }

        /// <summary>Whether to use motif AF spectral values for the given fluor and SpectralSegmentRules.</summary>
        /// <param name="rules">Unmixing rules to use</param>
        /// <param name="fluorName">Fluor name</param>
        /// <returns>Whether the motif response value is to be used instead of normal computatio.</returns>
        private bool IsMotifAF(IEnumerable<SpectralSegmentRules> rules, string fluorName)
        {
            // Motif AF calculations only work for instruments without an LCTF.
            if (this.Lamp.Name.Contains("MerchantBulb")
                && this.LCTF == null
                && MotifResponse.Spectra(this.configuration).ContainsKey(fluorName)
                && WholeSlideUnmixRules.CanUnmix(rules))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Creates a synthetic stain from the given SpectralSegmentRules with the given pixelVectors
        /// </summary>
        /// <param name="rules">Spectral segment rules to use.</param>
        /// <param name="fluorName">Name of mono stain</param>
        /// <param name="categoryName">Category name by which to group</param>
        /// <param name="pixelVectors">Pixel vector for each SpectralSegment</param>
        /// <returns>Synthetic stain</returns>
        private static AbstractStain CreateMonoStain(IEnumerable<SpectralSegmentRules> rules, string fluorName, string categoryName, List<double[]> pixelVectors)
        {
            // The norm is taken over every segment's values together, so the stain as a whole has
            // unit length; for vectors {3} and {4} the length is 5 and they become 0.6 and 0.8. If
            // every value is zero the length is zero and the division gives NaN.
            var vectorLength = Math.Sqrt(pixelVectors.Sum(d => d.Sum(v => v * v)));

            // Ensures pixel value lengths are in [-1,1]
            pixelVectors.ForEach(a => FenteRia.ArrayUtil.Transform<double>(a, d => d / vectorLength));

            // Synthetic stains should not have negative or very small pixel values
            pixelVectors.ForEach(a => ArrayUtil.Transform<double>(a, d => d <= 1e-5 ? 0 : d));

            // Create theoretical spectral segments
            List<SpectralSegment> specSegments = rules.Select((rule, i) =>
                {
                    // The basis weights every wavelength by 1.0, so segment values are the
                    // normalised vectors unchanged.
                    SpectralSegmentBasis basis = new SpectralSegmentBasis(rule,
                                                                          ArrayUtil.CreateSameSizeInitializedArray<float, float>(
                                                                              rule.Wavelengths,
                                                                              1.0f));
                    // Assumes one pixel vector per rule in matching order.
                    double[] vector = pixelVectors[i];
                    return new SpectralSegment(basis, vector.Select(d => (float)d).ToArray());
                }).ToList();

            // Directly add stain to the spectral library
            Color stainColor = GetStainColor(fluorName, specSegments);
            return new Stain(fluorName,
                             DateTime.Now,
                             EImagingMode.im_Fluorescence,
                             specSegments,
                             CreateUnitConversionTable(pixelVectors),
                             EPixelUnitType.pu_NormalizedCounts,
                             categoryName,
                             stainColor)
            {
                StainType = StainType.Synthetic
            };
        }

        /// <summary>
        /// Gets the color to assign to synthetic stains. Hand picks colors from <see cref="FluorColors"/> or defaults to non-linear tonemapping of proportional human eye RGB simulation.
        /// </summary>
        private static Color GetStainColor(string fluor, List<SpectralSegment> specSegments)
        {
            // Hand-picked colors take precedence; only names absent from FluorColors get a
            // computed color.
            if (FluorColors.ContainsKey(fluor))
            {
                return FluorColors[fluor];
            }

            Color stainColor = AbstractStain.CalculateColor(EImagingMode.im_Fluorescence, specSegments, EPixelUnitType.pu_NormalizedCounts, new HumanEyeRgbRules());

            // Non-linear tone mapping.
            return Color.FromArgb(TonemapForGraphics(stainColor.R), TonemapForGraphics(stainColor.G), TonemapForGraphics(stainColor.B));
        }

        /// <summary>
        /// Non-linear tonemap for graphics purposes. I am using a square root transform here.
        /// </summary>
        /// <param name="a">Value to remap from [0-255]</param>
        /// <returns>Tonemapped value in [0-255]</returns>
        private static int TonemapForGraphics(byte a)
        {
            byte x = a;
            // Square root brightens dark channels: 64 maps to about 127, while 0 and 255 stay
            // fixed.
            return (int)(Math.Sqrt(x / 255.0) * 255);
        }

        /// <summary>Valid conversions for the given pixel vectors</summary>
        internal static UnitConversionTable CreateUnitConversionTable(List<double[]> pixelVectors)
        {
            double[] allPixels = pixelVectors.SelectMany(x => x).ToArray();
            // Every pixel gets scale 1 and offset 0, so raw and normalised counts are the same
            // values.
            double[] m = FenteRia.ArrayUtil.CreateSameSizeInitializedArray(allPixels, 1.0);

            UnitConversionTable conversionTable = new UnitConversionTable();

            conversionTable[EPixelUnitType.pu_Raw]
                = new SerializableLinearScaleInfo<double>(0, m);

            conversionTable[EPixelUnitType.pu_NormalizedCounts] =
                new SerializableLinearScaleInfo<double>(0, m);

            return conversionTable;
        }

        public double[] SystemResponseToFluor(Filter filter, Fluor fluor, int[] lctfWavelengths)
        {
            Signal inputSignal = FluorExcitationResponse(filter, fluor);

            // LCTF systems need to integrate up into a grayscale image.
            if (LCTF != null)
            {
                return IntegrateSignal(inputSignal, lctfWavelengths);
            }
            // Otherwise, just go straight to sensor
            else
            {
                return SensorIntegrateToGrayscale(inputSignal);
            }
        }
        /// <summary>
        /// Calculates light that excite a fluor off a slide treated with 
        /// <paramref name="fluor"/> and viewed through <paramref name="filter"/>, 
        /// and the light emitted by the fluor that makes it through both the 
        /// dichroic and emission filters.
        /// </summary>
        /// <param name="filter">The filter cube</param>
        /// <param name="fluor">The fluor</param>
        /// <returns>A signal object which represents the emitted photons</returns>
        internal Signal FluorExcitationResponse(Filter filter, Fluor fluor)
        {
            var lampPhotons = this.Lamp.Intensity;
            var filteredForExcitation = lampPhotons * filter.Excitation;
            // Excitation light passes the dichroic where it does not reflect, hence the 1 -
            // Dichroic factor; the emitted light below is multiplied by Dichroic itself.
            var filteredForDichroic = filteredForExcitation * (1.0 - filter.Dichroic);
            var excitedFluors = filteredForDichroic * fluor.Excitation;
            // The total excited photon count is summed to a single scalar before scaling the
            // emission spectrum, so emission shape comes only from the fluor and filter cube, and
            // the excitation profile only sets its brightness.
            return (from ph in excitedFluors.Response select ph).Sum() * fluor.Emission * filter.Emission * filter.Dichroic;
        }

        /// <summary>Integrate a signal into a list of LCTF wavelengths</summary>
        /// <param name="signal">Signal to get response for</param>
        /// <param name="wavelengths">LCTF wavelengths to integrate</param>
        /// <returns>Response</returns>
        private double[] IntegrateSignal(Signal signal, int[] wavelengths)
        {
            var allFiltered = signal * Sensor.Response;
            // Each wavelength must be a key in LCTF.Bands; the cast to int in CreateStain drops
            // any fraction before lookup.
            return wavelengths.Select(w => (from ph in (LCTF.Bands[w] * allFiltered).Response select ph).Sum()).ToArray();
        }
        private double[] SensorIntegrateToGrayscale(Signal signal)
        {
            // Collapses the whole spectrum to one grayscale value for sensors without a tunable
            // filter.
            return new[] { System.Linq.Enumerable.Sum((signal * Sensor.Response).Response) };
        }
    }
}
