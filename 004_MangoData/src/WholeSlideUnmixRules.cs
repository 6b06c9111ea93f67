using System;
using System.Collections.Generic;
using System.Linq;
using Mango.Data;
using PelbeTor;
using FenteRia;

namespace Mango.Data
{
    /// <summary>
    /// Default filter arrangement for WS Tools.
    /// </summary>
    public static class WholeSlideUnmixRules
    {
        /// <summary>
        /// Filter band names to use when unmixing.
        /// </summary>
        public static string DAPI { get { return FilterPairUtils.ExcitationBands(FilterFileMakerHelper.SemrockCALI0361)[0]; } }
        /// <summary>
        /// Each property re-reads the band list of its filter pair on every access. The index picks
        /// the position of the band within that pair.
        /// </summary>
        public static string O570 { get { return FilterPairUtils.ExcitationBands(FilterFileMakerHelper.SemrockCALI0361)[1]; } }
        public static string O690 { get { return FilterPairUtils.ExcitationBands(FilterFileMakerHelper.SemrockCALI0361)[2]; } }
        public static string O480 { get { return FilterPairUtils.ExcitationBands(FilterFileMakerHelper.SemrockCALI0362)[0]; } }
        public static string O620 { get { return FilterPairUtils.ExcitationBands(FilterFileMakerHelper.SemrockCALI0362)[1]; } }
        public static string O780 { get { return FilterPairUtils.ExcitationBands(FilterFileMakerHelper.SemrockCALI0362)[2]; } }
        public static string O520 { get { return FilterPairUtils.ExcitationBands(FilterFileMakerHelper.SemrockCALI0363)[0]; } }
        /// <summary>
        /// AF comes from the same filter pair that HasUnmixFilterPair requires.
        /// </summary>
        public static string AF { get { return FilterPairUtils.ExcitationBands(FilterFileMakerHelper.SemrockCALI0374)[0]; } }

        /// <summary>
        /// Order of fluors must match order of bands.
        /// </summary>
        private static readonly string[] fluors = new string[]
        {
            AF,  DAPI, O480, O520, O570, O620, O690, O780,
        };

        /// <summary>
        /// Order of bands must match order of fluors.
        /// </summary>
        private static readonly string[] bands = fluors;

        /// <summary>
        /// Spectral response of filter bands. Rows are normalized by exposure; columns are normalized to sum to 1 for conservation of photons emitted by fluors.
        /// </summary>
        private static readonly double[,] spectra = new double[,] {
            //				AF     DAPI   O480   O520   O570   O620   O690   O780
            /*AF  Base*/   { 1   , 0    , 0    , 0    , 0    , 0    , 0    , 0    , },
            /*DAPI*/       { 0   , 1    , 0    , 0    , 0    , 0    , 0    , 0    , },
            /*576-490ish*/ { 0   , 0.213, 0.441, 0.414, 0.439, 0.005, 0    , 0    , },
            /*576-409ish*/ { 0   , 0.787, 0.36 , 0.337, 0.347, 0    , 0.002, 0    , },
            /*576-535ish*/ { 0   , 0    , 0.199, 0.229, 0.214, 0.001, 0.001, 0.001, },
            /*690-544ish*/ { 0   , 0    , 0    , 0    , 0    , 0.622, 0    , 0    , },
            /*690-629ish*/ { 0   , 0    , 0    , 0    , 0    , 0    , 0.996, 0.016, },
            /*780        */{ 0   , 0    , 0    , 0    , 0    , 0    , 0.003, 0.983, },
            /*TOTAL      */{ 1   , 1    , 1    , 1    , 1    , 1    , 1    , 1    , },
        };

        /// <summary>
        /// Takes the CubeReader and generates a reasonable default for the unmixing parameter.
        /// </summary>
        /// <param name="reader">The <see cref="PelbeTorReader"/> to pull extra required details from. Cannot be null.</param>
        /// <returns>An <see cref="UnmixingDescription"/> or <c>null</c> if the WS Tools data format is unusual.</returns>
        public static UnmixingDescription DefaultUnmixingParameters(PelbeTorReader reader)
        {
            // A null reader throws here. A null SlideInfo makes FromSpectra return null after the
            // inversion has run.
            return FromSpectra(spectra, fluors, bands, reader.SlideInfo);
        }

        /// <summary>
        /// Takes the CubeReader and generates a reasonable default for the unmixing parameter.
        /// </summary>
        /// <param name="slideInfo">The <see cref="DRALARENSlideInfo"/> to pull extra required details from. Cannot be null.</param>
        /// <returns>An <see cref="UnmixingDescription"/> or <c>null</c> if the WS Tools data format is unusual.</returns>
        public static UnmixingDescription DefaultUnmixingParameters(DRALARENSlideInfo slideInfo)
        {
            return FromSpectra(spectra, fluors, bands, slideInfo);
        }

        /// <summary>
        /// Takes the CubeReader and generates reasonable default unmixing weights.
        /// </summary>
        /// <param name="reader">The <see cref="PelbeTorReader"/> to pull extra required details from. Cannot be null.</param>
        /// <returns>The unmixing weights or <c>null</c> if the WS Tools data format is unusual.</returns>
        public static float[] DefaultUnmixingWeights(PelbeTorReader reader)
        {
            return UnmixingWeights(spectra, fluors, bands, reader.SlideInfo);
        }

        /// <summary>
        /// Takes the slide info and generates reasonable default unmixing weights.
        /// </summary>
        /// <param name="slideInfo">The <see cref="DRALARENSlideInfo"/> to pull extra required details from. Cannot be null.</param>
        /// <returns>The unmixing weights or <c>null</c> if the WS Tools data format is unusual.</returns>
        public static float[] DefaultUnmixingWeights(DRALARENSlideInfo slideInfo)
        {
            return UnmixingWeights(spectra, fluors, bands, slideInfo);
        }

        /// <summary>
        /// Generates the unmixing weights.
        /// </summary>
        /// <param name="spectra">Array of raw spectral info. Fluors are rows, bands are columns</param>
        /// <param name="fluors">Fluors in the same order as rows</param>
        /// <param name="bands">Fluor bands in the same order as columns</param>
        /// <param name="slideInfo">Image file header.</param>
        public static float[] UnmixingWeights(double[,] spectra, string[] fluors, string[] bands, DRALARENSlideInfo slideInfo)
        {
            // A null or unsuitable slide gives null rather than an exception.
            if (!slideInfo.CanUnmix())
                return null;
            var areas = GetSpectralBinWidths(slideInfo);
            var exps = GetFilterExposures(slideInfo, spectra, fluors, bands);
            // Zip stops at the shorter sequence, so the weight count is the smaller of the segment
            // count and the band count.
            var wts = exps.Zip(areas, (x, y) => (float)(x * y));
            return wts.ToArray();
        }

        /// <summary>
        /// Returns unmixing parameters computed from the pseudo-inverse of the spectra,
        /// adjusted for the exposure of each band.
        /// </summary>
        public static UnmixingDescription FromSpectra(double[,] spectra, string[] fluors, string[] bands, DRALARENSlideInfo slideInfo)
        {
            // Spectra columns are fluors and rows are bands, with any extra rows such as TOTAL after
            // them; the first three checks run before any inversion so shape errors surface as
            // ArgumentException.
            if (spectra.GetLength(1) != fluors.Length)
                throw new ArgumentException("input spectra must have one column per fluor");
            if (spectra.GetLength(0) < bands.Length)
                throw new ArgumentException("input spectra must have one row per filter band");
            // A Moore-Penrose pseudo-inverse only separates every fluor when there are at least as
            // many bands as fluors.
            if (bands.Length < fluors.Length)
                throw new ArgumentException("input spectra must include all fluors");

            // Call general-purpose Moore-Penrose inversion algorithm
            double[,] mix = null;
            // PInvert fills mix through the ref argument; any failure is rethrown as
            // ArgumentException and the inner exception is not kept.
            try { Cyvirel.ImageMath.Algebra.PInvert(ref mix, spectra); }
            catch { throw new ArgumentException("input spectra could not be inverted"); }

            // unity normalization/exposure adjustment
            if (!slideInfo.CanUnmix())
                return null;
            var exps = GetFilterExposures(slideInfo);

            var ud = new UnmixingDescription();
            for (int i = 0; i < fluors.Length; i++)
            {
                for (int j = 0; j < bands.Length; j++)
                {
                    AddIfOk(ud, fluors[i], bands[j], mix[i, j], exps);
                }
            }

            return ud;
        }

        private static void AddIfOk(UnmixingDescription ud, string fluor, string band, double power, Dictionary<string, double> exps)
        {
            // Pairs whose fluor or band has no named frame on the slide are skipped, so the
            // description may hold fewer inputs than fluors times bands and no lookup on a missing
            // key happens.
            if (exps.Keys.Contains(fluor) && exps.Keys.Contains(band))
            {
                // Each coefficient is scaled by fluor exposure over band exposure. For example, a
                // coefficient of 0.5 with a fluor exposure of 0.2 s and a band exposure of 0.1 s
                // gives 1.0.
                ud.AddInput(fluor, new UnmixingDescription.PlaneInputs(band, power * exps[fluor] / exps[band]));
            }
        }

        /// <summary>
        /// All of the exposures for a sldie
        /// </summary>
        /// <param name="si">image info metadata</param>
        /// <returns>A mapping from band name to exp time.</returns>
        private static Dictionary<string, double> GetFilterExposures(DRALARENSlideInfo si)
        {
            Dictionary<string, double> exps = new Dictionary<string, double>();
            for (int i = 0; i < si.NumberOfBands; i++)
            {
                // Exposure is stored in milliseconds, so 250 ms becomes 0.25 s.
                double exp = si.FrameInfo[i].ExposureTime / 1000.0; // convert milliseconds to seconds
                var name = si.FrameInfo[i].Name;
                // Frames with blank names get no entry, so every later lookup treats them as
                // absent.
                if (!string.IsNullOrWhiteSpace(name))
                    exps[name] = exp;
            }
            return exps;
        }

        /// <summary>
        /// Extracts the sprectral bin widths from a WS Tools version slide description.
        /// </summary>
        /// <param name="si">image info metadata</param>
        /// <returns>The spectral bin widths</returns>
        private static double[] GetSpectralBinWidths(DRALARENSlideInfo si)
        {
            // Get the spectral exposures
            var cinfo = CubeReader.CreateCubeInfo("GetSpectralBinWidths", si, 0, si.ImageExtent, "GetSpectralBinWidths", 1);
            var bits = si.FrameInfo[0].BitsPerSample;
            // Scale is 1 / (binning squared * gain * full-scale count). For example, binning 2,
            // gain 1 and 8 bits give 1 / (4 * 1 * 255) = 1/1020.
            var gain = 1.0 / (Math.Pow(cinfo.CameraSettings.Binning, 2) * cinfo.CameraSettings.Gain * (Math.Pow(2, bits) - 1));
            // There is one width per spectral segment, and the factor 1000 is applied before
            // dividing by the first exposure of the segment. For example, with exposure 100 and
            // gain 1/1020 the result is about 0.0098.
            return cinfo.SpectralSegments.Select(x => gain * 1000 / x.Exposure[0]).ToArray();
        }

        /// <summary>
        /// Returns a resolved spectral value for each fluor band. Value is not AF
        /// corrected. In order to produce meaningful results, the value of this
        /// method's result times the unmixed value should equal the filter direct
        /// measurement. If this is then AF corrected via subtraction, you'll get
        /// a reasonable concentration estimate.
        /// </summary>
        private static double[] GetFilterExposures(DRALARENSlideInfo si, double[,] spectra, string[] fluors, string[] bands)
        {
            // When bands is the same array as fluors, as in the defaults, this check never fails.
            if (fluors.Any(x => !bands.Contains(x)))
                throw new ArgumentException("Resolution missing one or more fluors");

            // FindIndex gives -1 for a frame whose name matches no entry. Both index lists are
            // ordered by the slide's frames, not by the fluor table.
            var fluor_indices = Enumerable.Range(0, si.NumberOfBands)
                .Select(x => Array.FindIndex(fluors, y => NameHelpers.NamesMatch(y, si.FrameInfo[x].Name))).ToArray();

            var band_indices = Enumerable.Range(0, si.NumberOfBands)
                .Select(x => Array.FindIndex(bands, y => NameHelpers.NamesMatch(y, si.FrameInfo[x].Name))).ToArray();

            var result = new double[fluor_indices.Length];
            for (int i = 0; i < fluor_indices.Length; i++)
            {
                // A position with no matching fluor gets weight 0 instead of a spectral sum.
                if (fluor_indices[i] == -1)
                {
                    result[i] = 0;
                    continue;
                }
                double sum = 0;
                for (int j = 0; j < band_indices.Length; j++)
                {
                    if (band_indices[j] == -1)
                        continue;
                    // Adds the spectral response of this fluor over every band present on the
                    // slide.
                    sum += spectra[band_indices[j], fluor_indices[i]];
                }
                result[i] = sum;
            }

            return result;
        }

        /// <summary>
        /// Returns whether or not this DRALARENSlideInfo has what it takes to unmix.
        /// </summary>
        public static bool CanUnmix(this DRALARENSlideInfo slideInfo)
        {
            // A null slide reports false instead of throwing, which is why the public methods
            // return null for it.
            if (slideInfo == null)
                return false;
            return GetBandNames(slideInfo).CanUnmix();
        }

        /// <summary>
        /// Returns <c>true</c> if the rule set has enough information to allow an unmixing operation.
        /// </summary>
        public static bool CanUnmix<T>(this IEnumerable<T> rules)
            where T : SpectralSegmentRules
        {
            if (rules == null)
                return false;

            // The filter-pair rules are checked before the band names, so a rule set without the
            // CALI0374 pair fails even when its names are valid.
            bool ruleSetOk = rules.HasFilterPairs();
            if (!ruleSetOk)
                return false;

            return GetBandNames(rules).CanUnmix();
        }

        /// <summary>
        /// Returns <c>true</c> if the band names are recognized and represent at least two bands.
        /// </summary>
        private static bool CanUnmix(this IEnumerable<string> bandNames)
        {
            // The names are enumerated once to count them, and again by each check below. Fewer
            // than two names means there is nothing to separate.
            if (bandNames.ToList().Count < 2)
                return false;

            var nameRequired = new[] { AF };
            // Without an AF band there is no autofluorescence base row, so unmixing is refused.
            bool hasRequired = bandNames.Any(x => nameRequired.Contains(x));
            if (!hasRequired)
                return false;

            var nameProhibited = new[] { AF, DAPI, O480, O520, O570, O620, O690, O780 };
            // Any single name outside the known eight rejects the whole set, so an extra or
            // misspelled band blocks unmixing.
            bool hasProhibited = bandNames.Any(x => !nameProhibited.Contains(x));
            if (hasProhibited)
                return false;

            return true;
        }

        /// <summary>
        /// Returns <c>true</c> if this rule set contains rules for the standard filter positions.
        /// </summary>
        private static bool HasFilterPairs<T>(this IEnumerable<T> rules)
            where T : SpectralSegmentRules
        {
            if (!rules.HasUnmixFilterPair())
                return false;

            if (!rules.HasNonExcitationFilterPairs())
                return false;

            return true;
        }

        /// <summary>
        /// Returns <c>true</c> if this rule set contains the two filter pair rule corresponding to the unmixing (excitation) filters.
        /// </summary>
        private static bool HasUnmixFilterPair<T>(this IEnumerable<T> rules)
            where T : SpectralSegmentRules
        {
            var unmixFilter = FilterFileMakerHelper.SemrockCALI0374.IDString;
            // Rules without a FilterPair cannot satisfy this check. At least one rule must carry
            // the CALI0374 pair.
            return rules.Any(x => x.FilterPair != null && NameHelpers.NamesMatch(x.FilterPair.IDString, unmixFilter));
        }

        /// <summary>
        /// Returns <c>true</c> if this rule set contains rules for only the filter pairs corresponding to the unmixing (emission) filters.
        /// </summary>
        private static bool HasNonExcitationFilterPairs<T>(this IEnumerable<T> rules)
            where T : SpectralSegmentRules
        {
            var emissionFilters = new string[] 
            { 
                FilterFileMakerHelper.SemrockCALI0361.IDString, 
                FilterFileMakerHelper.SemrockCALI0362.IDString, 
                FilterFileMakerHelper.SemrockCALI0363.IDString,
                FilterFileMakerHelper.SemrockCALI0374.IDString,
            };

            // Rules with a null FilterPair pass, so only rules that name a pair outside the four
            // known ones cause rejection.
            return rules.All(x => x.FilterPair == null || emissionFilters.Any(y => NameHelpers.NamesMatch(y, x.FilterPair.IDString)));
        }

        /// <summary>
        /// Returns the names of the rules in <paramref name="rules"/>.
        /// </summary>
        private static IEnumerable<string> GetBandNames<T>(IEnumerable<T> rules)
            where T : SpectralSegmentRules
        {
            // PublicName values are passed through unfiltered, so a null or blank name reaches the
            // name checks and fails the known-name test.
            return rules.Select(x => x.PublicName);
        }

        /// <summary>
        /// Returns the names of the frames in <paramref name="slideInfo"/>.
        /// </summary>
        private static IEnumerable<string> GetBandNames(DRALARENSlideInfo slideInfo)
        {
            var result = new List<string>();
            for (int ii = 0; ii < slideInfo.NumberOfBands; ii++)
            {
                string name = slideInfo.FrameInfo[ii].Name;
                // Blank frame names are dropped, so they count neither toward the two-band minimum
                // nor as unknown names.
                if (!string.IsNullOrWhiteSpace(name))
                    result.Add(name);
            }

            return result;
        }
    }
}
