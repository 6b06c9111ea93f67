using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing; //Representing colors
using FenteRia;
using Cyvirel.ImageMath;

namespace Mango.Data
{
    public static partial class SpectralHelpers
    {
        /// <summary>  
        /// A simple helper method for converting a 
        /// signal and wavelength to a SpectralSegment with no exposure time.  
        /// </summary>  
        /// <param name="wls">Wavelengths.</param>  
        /// <param name="signal">Signal.</param>  
        /// <returns>SpectralSegment constructed from partial information.</returns>  
        public static SpectralSegment SpectralSegmentFromPartialInformation(
            float[] wls, float[] exposure, float[] signal)
            => new SpectralSegment(SegmentBasisFromPartialInformation(wls, exposure), signal);

        /// <summary>
        /// A simple helper method for converting a signal and wavelength 
        /// to a SpectralSegment with no exposure time.
        /// </summary>
        /// <param name="wls">Wavelengths.</param>
        /// <param name="exposure">Exposure times per wavelength. Pass null to use zeros.</param>
        /// <returns></returns>
        public static SpectralSegmentBasis SegmentBasisFromPartialInformation(
            float[] wls, float[] exposure)
        {
            return SegmentBasisFromPartialInformation(wls, exposure, TunableFilterBandwidth.Unknown);
        }

        /// <summary>
        /// A simple helper method for converting a signal and wavelength to a SpectralSegment
        /// with no exposure time.
        /// </summary>
        /// <param name="wls">Wavelengths.</param>
        /// <param name="exposure">Exposure times per wavelength. Pass null to use zeros.</param>
        /// <param name="tunableFilterBW">Tunable filter bandwidth.</param>
        /// <returns>SpectralSegmentBasis constructed from partial information.</returns>
        public static SpectralSegmentBasis SegmentBasisFromPartialInformation(
            float[] wls, float[] exposure, TunableFilterBandwidth tunableFilterBW)
        {
            // Null and empty exposure arrays are treated alike: one zero exposure per wavelength.
            if (exposure == null || exposure.Length == 0)
            {
                exposure = new float[wls.Length];
                exposure.AssignAll(0f);
            }
            // Each wavelength becomes a tunable filter state with null retardances, and no excited
            // filter pair is attached.
            return new SpectralSegmentBasis(
                ExposureFilterStatePair.MakeArray(
                    wls.Select(wl => new TunableFilterState(wl, null)).ToArray(),
                    exposure),
                tunableFilterBW,
                (ExcitedFilterPair)null);
        }

        /// <summary>
        /// Create a set of scale factors for each pixel unit that maps native units to those units.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="segments"></param>
        /// <param name="units"></param>
        /// <returns></returns>
        public static UnitConversionTable UnitScalingForSegments<T>(
            this IEnumerable<T> segments, EPixelUnitType units)
            where T : SpectralSegmentRules
        {
            // One scale factor per wavelength across all segments, each 1 with offset 0, so
            // converting to the given units leaves values unchanged.
            double[] allOne = new double[segments.Wavelengths().Length];
            allOne.AssignAll(1d);
            return new UnitConversionTable(
                units,
                new LinearScaleInfo<double>(0, allOne));
        }

        /// <summary>
        /// Given regional library information (SpectralLibraryElement) this function combines it
        /// with signal values to form spectral regions to be placed in a spectral library.
        /// </summary>
        /// <param name="bases">Spectral library elements with all spectral data except for signal values.</param>
        /// <param name="signalLevels">Signal values corresponding to spectral data in element.</param>
        /// <returns>Library elements.</returns>
        public static SpectralSegment[] ApplySignalLevels(
            this IEnumerable<SpectralSegmentBasis> bases, 
            float[] signalLevels)
        {
            // The signal array must hold exactly one value per wavelength summed over all bases,
            // e.g. bases of 3 and 5 wavelengths need 8 signals.
            if (bases.Wavelengths().Count() != signalLevels.Length)
                throw new ArgumentException("Incompatible signal levels and spectral library");
            List<float[]> data =
                SpectralHelpers.BreakToSegments(signalLevels, bases);

            SpectralSegment[] ret = new SpectralSegment[bases.Count()];
            for (int i = 0; i < ret.Length; ++i)
            {
                // The bases are enumerated into an array again on every pass; data[i] is the slice
                // of signals matching basis i.
                ret[i] = new SpectralSegment(bases.ToArray()[i], data[i]);
            }
            return ret;
        }

        /// <summary>
        /// Given segment rules (everything but exposure times),
        /// create a set of SpectralSegmentBasis from this rules and the exposure times given.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rules"></param>
        /// <param name="timesList"></param>
        /// <returns></returns>
        public static SpectralSegmentBasis[] ApplyExposureTimes<T>(
            this T[] rules, IEnumerable<float[]> timesList)
            where T: SpectralSegmentRules
        {
            // There must be one exposure array per rule, and their lengths together must equal the
            // total wavelength count.
            if (rules.Length != timesList.Count())
                throw new ArgumentException("Incompatible exposure times and spectral rules");
            int wlCnt = rules.Wavelengths().Count();
            if (wlCnt != timesList.Sum(a => a.Length))
                throw new ArgumentException("Incompatible exposure times and spectral rules");
            SpectralSegmentBasis[] ret = new SpectralSegmentBasis[rules.Length];
            int i = 0;
            // Exposure arrays are paired with rules by position, so timesList must be in the same
            // order as rules.
            foreach (float[] lights in timesList)
            {
                ret[i] = new SpectralSegmentBasis(rules[i], lights);
                ++i;
            }
            return ret;

        }

        /// <summary>
        /// Given segment rules (everything but exposure times),
        /// create a set of SpectralSegmentBasis from this rules and the exposure times given.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rules"></param>
        /// <param name="times"></param>
        /// <returns></returns>
        public static SpectralSegmentBasis[] ApplyExposureTimes<T>(
            this T[] rules, float[] times)
            where T : SpectralSegmentRules
        {
            // The flat exposure array is split by each rule's wavelength count, e.g. rules of 2
            // and 3 wavelengths split 5 times into [0..1] and [2..4].
            var timesList = SpectralHelpers.BreakToSegments(times, rules);
            return rules.ApplyExposureTimes(timesList);
        }

        /// <summary>
        /// Given segment rules (everything but exposure time),
        /// create a SpectralSegment from this rule and the exposure time given.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="rule"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        public static SpectralSegmentBasis ApplyExposureTime<T>(
            this T rule, float time)
            where T : SpectralSegmentRules
        {
            // The same exposure time is used for every wavelength of the rule.
            float[] times = Enumerable.Repeat(time, rule.Wavelengths.Length).ToArray();
            return new SpectralSegmentBasis(rule, times);
        }

        /// <summary>
        /// Utility function for pulling an array apart into pieces defined by the spectral rules of
        /// a set of MetaStains
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <typeparam name="R"></typeparam>
        /// <param name="array"></param>
        /// <param name="rules"></param>
        /// <returns>An array with elements mapping one to one to the input spectral rules.</returns>
        public static List<R[]> BreakToSegments<T,R>(this R[] array, IEnumerable<T> rules)
            where T: SpectralSegmentRules
        {
            List<R[]> ret = new List<R[]>();
            int i = 0;
            foreach(var rule in rules)
            {
                int wlCnt = rule.Wavelengths.Length;
                // Slices are taken in rule order; if the array is short, later slices come back
                // shorter or empty instead of throwing.
                ret.Add(array.Skip(i).Take(wlCnt).ToArray());
                i += wlCnt;
            }
            return ret;
        }

        /// <summary>
        /// Debugging function to extract an entire spectrum out of a cube at a point
        /// </summary>
        /// <param name="cube"></param>
        /// <param name="point"></param>
        /// <returns></returns>
        public static SpectralLibraryElement ExtractSpectralElement(ICube cube, Point point)
        {
            // Signals at the point are matched to the cube's segments, so their count must match
            // the cube's total wavelength count.
            SpectralSegment[] segments =
                cube.Info.SpectralSegments.ApplySignalLevels(cube.GetSignalsAt(point));

            Stain stain =
                new Stain(
                    "Extracted",
                    DateTime.Now,
                    cube.Info.ImagingMode,
                    segments,
                    cube.Info.ScalingInfoTable,
                    cube.Info.NativePixelUnits,
                    "Extracted",
                    Color.DarkGray);
            // The extracted stain is wrapped with fixed flags and no extra data.
            return new SpectralLibraryElement(
                true,
                stain,
                false,
                null);
        }

        /// <summary>
        /// Adapt a color table suitable for a legacy spectral library into one suitable for the new spectral library
        /// </summary>
        public static string[] RekeyColorTableToBands<B>(
            this Dictionary<string /*Filter ID*/, Color> colorTable, IEnumerable<B> segments)
            where B : SpectralSegmentRules
        {
            try
            {
              // Copy the colours keyed by old ID before clearing, because the table is rebuilt in
              // place under the excited band keys.
              var colorByOldID =
                new Dictionary<string, Color>(
                  colorTable
                  .MapToExcitedFilterID(segments));
              colorTable.Clear();
              foreach (var segment in segments)
                colorTable[segment.ExcitedFilterPair.ExcitedBand] = colorByOldID[segment.ExcitedFilterPair.IDString];
            }
            catch (InvalidOperationException)
            {
            }
            // The returned band names follow segment order whether or not the remap succeeded.
            return segments.Select(spectralSegmentRules => spectralSegmentRules.ExcitedFilterPair.ExcitedBand).ToArray();
        }

        private static Dictionary<string, T> ReplaceLegacyOpal520Keys<T>(this Dictionary<string, T> table)
        {
            // Returns the same dictionary when the legacy key is absent, and a new one with only
            // that key renamed otherwise.
            if (table.ContainsKey(FilterFileMakerHelper.LegacyOpal520ExcitedFilterID))
            {
                var massaged = new Dictionary<string, T>();
                foreach (var excitedFilterID in table.Keys)
                {
                    if (excitedFilterID == FilterFileMakerHelper.LegacyOpal520ExcitedFilterID)
                        massaged[FilterFileMakerHelper.ReplacementOpal520ExcitedFilterID] = table[excitedFilterID];
                    else
                        massaged[excitedFilterID] = table[excitedFilterID];
                }
                return massaged;
            }
            else return table;
        }
    }
}
