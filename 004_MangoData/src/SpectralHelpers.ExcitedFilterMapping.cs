using System;
using System.Collections.Generic;
using System.Linq;

namespace Mango.Data
{
    public static partial class SpectralHelpers
    {
        /// <summary>
        /// Re-keys a table by the excited-filter IDs of the given segments. A key may already be
        /// a segment's excited-filter ID, or the ID of its filter pair (as older files stored it),
        /// in which case the entry goes to every segment through that pair. Old Opal 520 keys are
        /// renamed first. A key that belongs to none of the segments throws
        /// InvalidOperationException.
        /// </summary>
        public static Dictionary<string, T> MapToExcitedFilterID<T, B>(this Dictionary<string, T> table, IEnumerable<B> segments)
            where B : SpectralSegmentRules
        {
            var source = table.ReplaceLegacyOpal520Keys();
            var withPairs = segments.Where(s => s.ExcitedFilterPair != null).ToList();
            var result = new Dictionary<string, T>();
            foreach (var entry in source)
            {
                var matches = withPairs.Where(s => s.ExcitedFilterPair.IDString == entry.Key || s.FilterPair.IDString == entry.Key).ToList();
                if (matches.Count == 0)
                    throw new InvalidOperationException(string.Format("No spectral segment uses filter '{0}'.", entry.Key));
                foreach (var segment in matches)
                    result[segment.ExcitedFilterPair.IDString] = entry.Value;
            }
            return result;
        }
    }
}
