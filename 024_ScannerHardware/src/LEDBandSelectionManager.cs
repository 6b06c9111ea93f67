using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;
using Scanner.Data;
using Scanner.Acquisition;

namespace Scanner.Hardware
{
    /// <summary>
    /// A light source manager that manages LEDs bands in an LED light source.
    /// </summary>
    public class LEDBandSelectionManager
    {
        #region Constructors
        /// <summary>
        /// Builds the preset table mapping an excitation filter ID to LED band names, in order.
        /// Index lookups assume each filter set yields at least as many IDs as the table uses, or
        /// an ArgumentOutOfRangeException is thrown here. Duplicate IDs across sets throw
        /// ArgumentException from the dictionary initializer.
        /// </summary>
        public LEDBandSelectionManager()
        {
            var cali0361FilterIDs = FilterPairUtils.ExcitedFilterIDs(FilterFileMakerHelper.SemrockCALI0361);
            var cali0362FilterIDs = FilterPairUtils.ExcitedFilterIDs(FilterFileMakerHelper.SemrockCALI0362);
            var cali0363FilterIDs = FilterPairUtils.ExcitedFilterIDs(FilterFileMakerHelper.SemrockCALI0363);
            var cali0374FilterIDs = FilterPairUtils.ExcitedFilterIDs(FilterFileMakerHelper.SemrockCALI0374);
            this.m_bandLEDTable = new Dictionary<string, string[]>()
            {
                { cali0361FilterIDs[0],new string[] { "V512/V520+" } },
                { cali0361FilterIDs[1],new string[] { "ORCA" } },
                { cali0361FilterIDs[2],new string[] { "ORCA" } },
                { cali0362FilterIDs[0],new string[] { "ORCA" } },
                { cali0362FilterIDs[1],new string[] { "ORCA" } },
                { cali0362FilterIDs[2],new string[] { "V520/560T+" } },
                { cali0363FilterIDs[0],new string[] { "V510+" } },
                { cali0374FilterIDs[0],new string[] { "ORCA" } }
            };
        }
        #endregion
        #region Methods

        /// <summary>
        /// Get led bands to use for an excitation channel.
        /// </summary>
        /// <remarks>
        /// If <see cref="ConfigHelperBase.ConfigureLEDsFromTable" /> is true
        /// and the excitation filter is in the preset table,
        /// then the bands corresponding to the mapped names (in order) are returned.
        /// Else, the bands whose wavelength range intersects the
        /// excitation wavelength range of the filter are returned.
        /// </remarks>
        /// <param name="excitedFilter">
        /// The excited filter pair containing the excitation filter (and other filters).
        /// </param>
        /// <param name="bands">
        /// LED bands from which to find those to use for the excitation filter.
        /// </param>
        /// <returns>
        /// Returns the lightsource(s) that can be used for the current excitation filter.
        /// </returns>
        public IEnumerable<LEDBand> GetLEDBands(ExcitedFilterPair excitedFilter, IEnumerable<LEDBand> bands, IVectorizedSlideScanner scanner)
        {
            // Filters excluded from epi imaging get no bands at all, ahead of both the table and
            // the overlap match.
            if (scanner.FiltersExcludedFromEpiImaging.Contains(excitedFilter.FilterPair.IDString))
            {
                // An empty sequence, not null, so callers can enumerate the result directly.
                return new LEDBand[] { };
            }
            // The table is keyed by the excited filter's ID string, whereas the exclusion check
            // above uses the inner filter pair's ID.
            var filterPairIdString = excitedFilter.IDString;
            if (ConfigHelperBase.ConfigureLEDsFromTable && this.m_bandLEDTable.ContainsKey(filterPairIdString))
            {
                // Lazy projection keeps the table's name order. Enumerating it throws
                // InvalidOperationException if a mapped name is not among the supplied bands.
                return this.m_bandLEDTable[filterPairIdString].Select(s => bands.First(b => b.Name == s));
            }
            // Fallback when the table is off or lacks the filter: every band whose range overlaps
            // the excitation range. The result may be empty.
            return bands.Where(b => excitedFilter.ExcitedWavelengthRange.IntersectsWith(b.WavelengthRange));
        }
        #endregion
        #region Private fields
        protected Dictionary<string, string[]> m_bandLEDTable;
        #endregion
    }
}
