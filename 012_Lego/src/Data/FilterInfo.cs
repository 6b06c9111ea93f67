
/*
 * Names the scanner's fluorescence and brightfield filter pairs and derives their ID strings. Each
 * filter property reads a pair from FilterFileMakerHelper on every access. For multi-band pairs,
 * ExcitedFilterPair with index 0, 1 or 2 yields a separate ID for each excitation. DataUtilities
 * uses these excited IDs as keys for default display colours and, through NarrowMultiBand and
 * SAMPLE_AF_EX_FILTER_ID, to decide whether a band set supports multispectral imaging.
 */
using Mango.Data;

namespace Lego.Data
{
        /// <summary>
        /// Definition of filters
        /// </summary>
        public static class FilterInfo
        {

            #region Filters

            /// <summary>Channel names of the Codex filters, as experiments name them.</summary>
            public const string DAPI = "DAPI";
            public const string FITC = "FITC";
            public const string ATTO550 = "ATTO550";
            public const string CY5 = "CY5";
            public const string AF750 = "AF750";
            /// <summary>
            /// Filter-pair properties return whatever the helper currently supplies, and every
            /// matching _ID property reads IDString from that pair.
            /// </summary>
            public static FilterPair BRIGHTFIELD_FILTER { get { return FilterFileMakerHelper.BrightfieldFilterPair; } }
            public static string BRIGHTFIELD_FILTER_ID { get { return BRIGHTFIELD_FILTER.IDString; } }

            public static FilterPair OPAL520_FILTER { get { return FilterFileMakerHelper.SemrockCALI0363; } }
            public static string OPAL520_FILTER_ID { get { return OPAL520_FILTER.IDString; } }
            /// <summary>
            /// Single-band pairs expose only the excitation at index 0. SampleAF and the sample-AF
            /// check in DataUtilities rely on the sample-AF ID built this way.
            /// </summary>
            public static string OPAL520_EX_FILTER_ID { get { return new ExcitedFilterPair(OPAL520_FILTER, 0).IDString; } }

            public static FilterPair SAMPLE_AF_FILTER { get { return FilterFileMakerHelper.SemrockCALI0374; } }
            public static string SAMPLE_AF_FILTER_ID { get { return SAMPLE_AF_FILTER.IDString; } }
            public static string SAMPLE_AF_EX_FILTER_ID { get { return new ExcitedFilterPair(SAMPLE_AF_FILTER, 0).IDString; } }

            public static FilterPair HSO_FILTER { get { return FilterFileMakerHelper.PatternedHsoFilter; } }
            public static string HSO_FILTER_ID { get { return HSO_FILTER.IDString; } }

            public static FilterPair DAPI_OPAL780_MSI_FILTER { get { return FilterFileMakerHelper.SemrockCALI0359; } }
            public static string DAPI_OPAL780_MSI_FILTER_ID { get { return DAPI_OPAL780_MSI_FILTER.IDString; } }

            public static FilterPair OPAL480_CY5_MSI_FILTER { get { return FilterFileMakerHelper.SemrockCALI0360; } }
            public static string OPAL480_CY5_MSI_FILTER_ID { get { return OPAL480_CY5_MSI_FILTER.IDString; } }

            public static FilterPair DAPI_OPAL570_690_FILTER { get { return FilterFileMakerHelper.SemrockCALI0361; } }
            public static string DAPI_OPAL570_690_FILTER_ID { get { return DAPI_OPAL570_690_FILTER.IDString; } }
            /// <summary>
            /// Indices 0, 1 and 2 pick the DAPI, Opal570 and Opal690 excitations of one pair.
            /// DataUtilities.DefaultFilterColors gives each of them a different colour.
            /// </summary>
            public static string DAPI_OPAL570_690_AS_DAPI_EX_FILTER_ID { get { return new ExcitedFilterPair(DAPI_OPAL570_690_FILTER, 0).IDString; } }
            public static string DAPI_OPAL570_690_AS_OPAL570_EX_FILTER_ID { get { return new ExcitedFilterPair(DAPI_OPAL570_690_FILTER, 1).IDString; } }
            public static string DAPI_OPAL570_690_AS_OPAL690_EX_FILTER_ID { get { return new ExcitedFilterPair(DAPI_OPAL570_690_FILTER, 2).IDString; } }

            public static FilterPair OPAL480_620_780_FILTER { get { return FilterFileMakerHelper.SemrockCALI0362; } }
            public static string OPAL480_620_780_FILTER_ID { get { return OPAL480_620_780_FILTER.IDString; } }
            public static string OPAL480_620_780_AS_OPAL480_EX_FILTER_ID { get { return new ExcitedFilterPair(OPAL480_620_780_FILTER, 0).IDString; } }
            public static string OPAL480_620_780_AS_OPAL620_EX_FILTER_ID { get { return new ExcitedFilterPair(OPAL480_620_780_FILTER, 1).IDString; } }
            public static string OPAL480_620_780_AS_OPAL780_EX_FILTER_ID { get { return new ExcitedFilterPair(OPAL480_620_780_FILTER, 2).IDString; } }

            public static FilterPair DAPI_ATTO550_AF750_FILTER { get { return FilterFileMakerHelper.SemrockCALI0428; } }
            public static string DAPI_ATTO550_AF750_FILTER_ID { get { return DAPI_ATTO550_AF750_FILTER.IDString; } }
            public static string DAPI_ATTO550_AF750_AS_DAPI_EX_FILTER_ID { get { return new ExcitedFilterPair(DAPI_ATTO550_AF750_FILTER, 0).IDString; } }
            public static string DAPI_ATTO550_AF750_AS_ATTO550_EX_FILTER_ID { get { return new ExcitedFilterPair(DAPI_ATTO550_AF750_FILTER, 1).IDString; } }
            public static string DAPI_ATTO550_AF750_AS_AF750_EX_FILTER_ID { get { return new ExcitedFilterPair(DAPI_ATTO550_AF750_FILTER, 2).IDString; } }

            public static FilterPair FITC_CY5_FILTER { get { return FilterFileMakerHelper.SemrockCALI0423; } }
            public static string FITC_CY5_FILTER_ID { get { return FITC_CY5_FILTER.IDString; } }
            public static string FITC_CY5_AS_FITC_EX_FILTER_ID { get { return new ExcitedFilterPair(FITC_CY5_FILTER, 0).IDString; } }
            public static string FITC_CY5_AS_CY5_EX_FILTER_ID { get { return new ExcitedFilterPair(FITC_CY5_FILTER, 1).IDString; } }


            #endregion Filters

            #region Filter Collections

            /// <summary>
            /// SupportMultispectral expands each pair here through AllExcitedFilters, so every
            /// excitation of these three pairs counts as narrow. A new array is built on each read.
            /// </summary>
            public static FilterPair[] NarrowMultiBand { get { return 
                        new FilterPair[] {DAPI_OPAL570_690_FILTER, OPAL480_620_780_FILTER, OPAL520_FILTER}; } }
            public static FilterPair[] SampleAF { get { return new FilterPair[] { SAMPLE_AF_FILTER }; } }

            #endregion Filter Collections

        }
}
