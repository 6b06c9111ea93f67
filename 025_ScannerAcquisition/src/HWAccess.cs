using System;
using System.Collections.Generic;
using System.Linq;

using Mango.Data;

using Dralaren.Acquisition;

namespace Scanner.Acquisition
{
    /// <summary>
    ///     Simplifies retrieving information about objectives and filters from the scanner.
    /// </summary>
    public static class HWAccess
    {
        #region Objectives

        /// <summary>
        ///     Returns the 4x objective.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton AcaSlideScanner.
        /// </param>
        /// <returns>
        ///     Returns the 4x objective.
        /// </returns>
        public static Objective Get4xObjective(
            this ISlideScanner scanner)
        {
            // Finds and returns the 4x objective from the scanner
            return scanner.ScopeInfo.Objectives.First(e => NameHelpers.NamesMatch(e.Name, StringLookup.br(-409165806)));
        }

        /// <summary>
        ///     Returns the 10x objective.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton AcaSlideScanner.
        /// </param>
        /// <returns>
        ///     Returns the 10x objective.
        /// </returns>
        public static Objective Get10xObjective(
            this ISlideScanner scanner)
        {
            // Finds and returns the 10x objective from the scanner
            return scanner.ScopeInfo.Objectives.First(e => NameHelpers.NamesMatch(e.Name, StringLookup.br(-409165811)));
        }

        /// <summary>
        ///     Returns the 20x objective.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton AcaSlideScanner.
        /// </param>
        /// <returns>
        ///     Returns the 20x objective.
        /// </returns>
        public static Objective Get20xObjective(
            this ISlideScanner scanner)
        {
            // Finds and returns the 20x objective from the scanner
            return scanner.ScopeInfo.Objectives.First(e => NameHelpers.NamesMatch(e.Name, StringLookup.br(-409165817)));
        }

        /// <summary>
        /// Returns the 20x LWD objective.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton AcaSlideScanner.
        /// </param>
        /// <returns>
        ///     Returns the 20x LWD objective.
        /// </returns>
        public static Objective Get20xLWDObjective(
            this ISlideScanner scanner)
        {
            // Finds and returns the 20x LWD objective from the scanner
            return scanner.ScopeInfo.Objectives.First(e => NameHelpers.NamesMatch(e.Name, StringLookup.br(-409165327)));
        }

        /// <summary>
        /// Returns the Wide Field Of View objective.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton AcaSlideScanner.
        /// </param>
        /// <returns>
        ///     Returns the Wide Field of View objective.
        /// </returns>
        public static Objective GetWFOVObjective(
            this ISlideScanner scanner)
        {
            // Finds and returns the Wide Field Of View (WFOV) objective from the scanner
            return scanner.ScopeInfo.Objectives.First(e => IsWFOVObjective(e));
        }

        /// <summary>
        /// Predicate to determine if objective is Wide Field Of View.
        /// </summary>
        /// <param name="obj">
        ///     The singleton AcaSlideScanner objective.
        /// </param>
        /// <returns>
        ///     true if the objective is Wide Field Of View, false otherwise.
        /// </returns>
        public static bool IsWFOVObjective(this Objective obj)
        {
            // Returns true is the objective is Wide Field Of View and
            // false otherwise
            return NameHelpers.NamesMatch(obj.Name, StringLookup.br(-409165332));
        }

        /// <summary>
        ///     Returns list of the scanner objectives in order of increasing magnification.
        /// </summary>
        /// <param name="slideScanner">
        ///     The singleton AcaSlideScanner.
        /// </param>
        /// <returns>
        ///     Returns list of the scanner objectives in order of increasing magnification.
        /// </returns>
        public static IEnumerable<Objective> ObjectivesInMagOrder(
            this ISlideScanner slideScanner)
        {
            // Orders the scanner objectives by the actual magnification of the objective
            return slideScanner.ScopeInfo.Objectives.OrderBy(e => e.ActualMag);
        }

        /// <summary>
        ///     Returns an objective's nominal magnification.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton AcaSlideScanner.
        /// </param>
        /// <param name="objectiveName"> Name of the objective.</param>
        /// <returns>
        ///     The objective's nominal magnification
        /// </returns>
        public static int GetNominalMag(this ISlideScanner scanner, string objectiveName)
        {
            // Returns as an integer the nominal magnification of the objective with name objectiveName 
            return scanner.ScopeInfo.GetObjectiveByName(objectiveName).IntNominalMag();
        }

        #endregion

        #region Filters

        /// <summary>
        ///     Returns enumeration of scanner fluorescence imaging filters, that is,
        ///     all scanner filters excluding those
        ///     in scanner.FiltersExcludedFromEpiImaging.
        /// </summary>
        /// <param name="slideScanner">
        ///     The singleton VS120.
        /// </param>
        /// <returns>
        ///     Returns enumeration of scanner fluorescence imaging filters, that is,
        ///     all scanner filters excluding those
        ///     in scanner.FiltersExcludedFromEpiImaging.
        /// </returns>
        public static IEnumerable<FilterPair> GetFLImagingFilters(
            this IVectorizedSlideScanner slideScanner)
        {
            // Queries all filters from slideScanner that are not null and are not in the set of IDStrings 
            // defined in the slideScanner.FiltersExludedFromEpiImaging 
            return slideScanner.ScopeInfo.Filters.Where(e => e != null && !slideScanner.FiltersExcludedFromEpiImaging.Contains(e.IDString));
        }

        #endregion

        #region Brightfield

        /// <summary>
        ///     Returns BrightFieldFilter.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton VS120.
        /// </param>
        /// <returns>
        ///     The brightfield filter for the scanner.
        /// </returns>
        public static FilterPair GetBFFilter(
                this ISlideScanner scanner)
        {
            // Returns the brightField filter from the scanner
            return scanner.ScopeInfo.BrightfieldFilter;
        }

        /// <summary>
        ///     Predicate to determine if this filter is a brightfield filter.
        /// </summary>
        /// <param name="filter"> The filter instance.</param>
        /// <returns>
        ///     true if the filter is a brightfield filter, false otherwise.
        /// </returns>
        public static bool IsBFFilter(
            this FilterPair filter)
        {
            // Checks to see if this filter is a brightfield filter by comparing the name of the
            // filter to Scanner.Data.BrightfieldFilterInfo.BRIGHTFIELD_FILTER_ID
            return NameHelpers.NamesMatch(filter.IDString, Scanner.Data.BrightfieldFilterInfo.BRIGHTFIELD_FILTER_ID);
        }

        /// <summary>
        ///     Returns the rgb BF imaging band.
        ///     This is the "normal" rgb brightfield filter.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton VS120.
        /// </param>
        public static SpectralSegmentRules GetRgbBFBand(
            this ISlideScanner scanner)
        {
            // Returns a SpectralSegmentRules Rule for the rgb brightfield band from the scanner
            return GetBfSegmentRule(scanner, StringLookup.br(-409165350));
        }

        /// <summary>
        ///     Returns the "multispectral" imaging band.
        /// </summary>
        /// <param name="scanner">
        ///     The singleton VS120.
        /// </param>
        /// <returns>
        ///     Returns the "multispectral" imaging band.
        /// </returns>
        public static SpectralSegmentRules GetMultispectralBFBand(
            this ISlideScanner scanner)
        {
            // Returns a SpectralSegmentRules Rule for the multispectral brightfield band from the scanner
            return GetBfSegmentRule(scanner, StringLookup.br(-409165354));
        }

        /// <summary>
        ///     Helper to get a SpectralSegmentRule for the specified detector name.
        /// </summary>
        /// <param name="scanner"> The singleton VS120. </param>
        /// <param name="detectorName"> The name of the detector. </param>
        /// <returns> A SpectralSegmentRule for the detector. </returns>
        static private SpectralSegmentRules
        GetBfSegmentRule(
                ISlideScanner scanner,
                string detectorName)
        {
            // The band index is handed on unchecked; when no band name matches, FindIndex yields
            // -1 and that value reaches SpectralSegmentRules as is.
            int bandIndex;
            var filter = scanner.ScopeInfo.BrightfieldFilter;
            // Names are compared through NameHelpers.NamesMatch rather than plain equality, the
            // same rule the objective lookups use, and the first matching band wins when several
            // match.
            var index = filter.EmissionFilter.Bands.FindIndex(display => NameHelpers.NamesMatch(display.Name, detectorName));
            bandIndex = index;

            // Band index first, then a fixed 0 and true; both getters in this region build their
            // rule through this one call, so changing these arguments changes the rgb and
            // multispectral bands together.
            return new SpectralSegmentRules(filter, bandIndex, 0, true);
        }

        #endregion
    }
}
