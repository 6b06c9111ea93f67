/*
 * Classifies a FilterPair by its IDString, either by membership in one of two fixed ID lists or by
 * equality with the sample AF filter ID.
 */
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Data
{
    public static class ProtocolKitUtilities
    {
        /// <summary>
        /// These lists are public and mutable, so adding or removing IDs changes what
        /// IsCommonWideFilter and IsCommonNarrowFilter return for every caller.
        /// </summary>
        public static List<string> COMMON_WIDE_FILTER_IDS = new List<string>
        {
            FilterInfo.DAPI_OPAL780_MSI_FILTER_ID,
            FilterInfo.OPAL480_CY5_MSI_FILTER_ID,
        };

        public static List<string> COMMON_NARROW_FILTER_IDS = new List<string>
        {
            FilterInfo.OPAL520_FILTER_ID,
            FilterInfo.DAPI_OPAL570_690_FILTER_ID,
            FilterInfo.OPAL480_620_780_FILTER_ID
        };

        public static bool IsCommonNarrowFilter(this FilterPair filter) => COMMON_NARROW_FILTER_IDS.Contains(filter.IDString);

        public static bool IsCommonWideFilter(this FilterPair filter) => COMMON_WIDE_FILTER_IDS.Contains(filter.IDString);

        public static bool IsSampleAFFilter(this FilterPair filter) => filter.IDString == FilterInfo.SAMPLE_AF_FILTER_ID;
    }
}
