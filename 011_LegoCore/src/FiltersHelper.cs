using System.Linq;
using Lego.Data;
using Mango.Data;
using Scanner.Data;

namespace Lego.Core
{
    /// <summary>
    /// Helper for caching slide format filters
    /// </summary>
    public static class FiltersHelper
    {
        /// <summary>
        ///  The DAPI filter should always be the first channel scanned in a CODEX experiment.
        /// </summary>
        public static string CODEX_DAPI_FILTER_ID = FilterInfo.DAPI_ATTO550_AF750_FILTER_ID;

        /// <summary>
        /// Gets the filters to scan a Codex slide
        /// </summary>
        public static ExcitedFilterPair[] CodexFilters => 
            FilterInfo.DAPI_ATTO550_AF750_FILTER.AllExcitedFilters().
                Concat(FilterInfo.FITC_CY5_FILTER.AllExcitedFilters()).ToArray();

        /// <summary>
        /// Gets the filters to scan a motifs slide
        /// </summary>
        public static ExcitedFilterPair[] MotifFilters => 
            FilterFileMakerHelper.SemrockCALI0361.AllExcitedFilters().
                Concat(FilterFileMakerHelper.SemrockCALI0362.AllExcitedFilters()).
                Concat(FilterFileMakerHelper.SemrockCALI0363.AllExcitedFilters()).
                Concat(FilterFileMakerHelper.SemrockCALI0374.AllExcitedFilters()).ToArray();

        /// <summary>
        /// Gets all filters that can be used to scan a slide of any type
        /// (Ultivue, Codex, Motifs)
        /// </summary>
        public static ExcitedFilterPair[] AllSlideFormatFilters => 
            MotifFilters.Union(CodexFilters).ToArray();

        /// <summary>
        /// Gets all filters for MSIs (not currently used by Scantrex)
        /// </summary>
        public static ExcitedFilterPair[] MsiFilters =>
            FilterFileMakerHelper.SemrockCALI0359.AllExcitedFilters().
                Concat(FilterFileMakerHelper.SemrockCALI0360.AllExcitedFilters()).
                Concat(FilterFileMakerHelper.Chroma49012ETFITCEGFP.AllExcitedFilters()).
                Concat(FilterFileMakerHelper.Chroma48032SPRPlus91018.AllExcitedFilters()).
                Concat(FilterFileMakerHelper.SemrockmCherry22BPAOMFZero.AllExcitedFilters()).
                ToArray();

        /// <summary>
        /// The Codex filters required for PhenoCycler FF slides (everything except tissue autofluorescence)
        /// </summary>
        public static ExcitedFilterPair[] PhenoCyclerFFFiltersInAcquisitionOrder =>
            CodexFilters.Where(e => e.ExcitedBand != FilterFileMakerHelper.TrnAutofluorescenceFluorophoreBandString).ToArray();

        /// <summary>
        /// The Codex filters required for PhenoCycler FFPE slides (every filter used for PhenoCycler)
        /// </summary>
        public static ExcitedFilterPair[] PhenoCyclerFFPEFiltersInAcquisitionOrder =>
            CodexFilters.Where(e => e.ExcitedBand != FilterFileMakerHelper.TrnBackgroundFluorophoreBandString).ToArray();

        /// <summary>
        /// The filters needed to image the slide.
        /// This will change its meaning to either <see cref="MotifFilters"/> or if Scantrex
        /// <see cref="AllSlideFormatFilters"/>
        /// </summary>
        public static ExcitedFilterPair[] GetSlideFiltersBasedOnIsScantrex =>
            ConfigHelper.IsScantrex ? AllSlideFormatFilters : MotifFilters;
    }
}
