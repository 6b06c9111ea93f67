/*
 * Extension helpers that turn fluorescence channel names into a fixed acquisition order and into
 * the emission filter plus the channel's index on that filter.
 */
using Lego.Acquisition;
using Lego.Data;
using Mango.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lego.Core
{
    public static class ChannelNameUtilities
    {
        /// <summary>
        /// The result follows the fixed order below, not the input order: the three channels on
        /// DAPI_ATTO550_AF750_FILTER come first, then the two on FITC_CY5_FILTER. Unknown names are
        /// dropped and repeated names appear once. Example: {CY5, DAPI, FITC} gives [DAPI, FITC,
        /// CY5].
        /// </summary>
        public static List<string> ChannelsInAcquisitionOrder( this ILegoSlideScanner scanner, IEnumerable<string> channels)
        {
            var names = new List<string>();
            foreach (var name in new[] { FilterInfo.DAPI, FilterInfo.ATTO550, FilterInfo.AF750, FilterInfo.FITC, FilterInfo.CY5})
            {
               if(channels.Contains(name))
                {
                    names.Add(name);
                }
            }

            return names;
        }

        /// <summary>
        /// The second constructor argument is the channel's position on its filter (0–2). Matching
        /// is exact and case-sensitive, and null or any other name reaches the throw.
        /// </summary>
        public static ExcitedFilterPair GetExcitedFilterPair(this ILegoSlideScanner scanner, string channelName)
        {
            switch (channelName)
            {
                case FilterInfo.DAPI:
                    return new ExcitedFilterPair(FilterInfo.DAPI_ATTO550_AF750_FILTER, 0);
                case FilterInfo.FITC:
                    return new ExcitedFilterPair(FilterInfo.FITC_CY5_FILTER, 0);
                case FilterInfo.ATTO550:
                    return new ExcitedFilterPair(FilterInfo.DAPI_ATTO550_AF750_FILTER, 1);
                case FilterInfo.CY5:
                    return new ExcitedFilterPair(FilterInfo.FITC_CY5_FILTER, 1);
                case FilterInfo.AF750:
                    return new ExcitedFilterPair(FilterInfo.DAPI_ATTO550_AF750_FILTER, 2);
            }

            throw new ArgumentException("Filter not supported: " + channelName);
        }
    }
}
