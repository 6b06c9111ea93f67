/*
 * Exposes the brightfield filter pair and its ID string, both read again on every access.
 */
using Mango.Data;

namespace Scanner.Data
{
    public static class BrightfieldFilterInfo
    {
        public static FilterPair BRIGHTFIELD_FILTER { get { return FilterFileMakerHelper.BrightfieldFilterPair; } }
        public static string BRIGHTFIELD_FILTER_ID { get { return BRIGHTFIELD_FILTER.IDString; } }
    }
}
