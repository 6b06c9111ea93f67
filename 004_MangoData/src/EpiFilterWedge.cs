using FenteRia;

using System;

namespace Mango.Data
{
    /// <summary>
    /// Stores and retrieves information about epi filter wedges for use with DynaMAG
    /// </summary>
    public static class EpiFilterWedge
    {
        #region Private Data

        /// <summary>
        /// All wedge settings share this prefix, which ReferenceFilter uses to find filter names
        /// among all configuration keys.
        /// </summary>
        private static String kEpiFilterWedgeBaseTag = "/epifilterwedges/";
        /// <summary>
        /// MaxValue on both axes marks "no setting", distinct from PointD.Empty, which marks the
        /// reference filter.
        /// </summary>
        private static PointD kEmptyPt = new PointD(double.MaxValue, double.MaxValue);

        #endregion

        #region Public Properties

        /// <summary>Separator between a filter's name and its X and Y wedge values when listed as text.</summary>
        public const String NAME_VALUE_DELIMITER = "\t";
        /// <summary>Number format of a listed wedge value (microns).</summary>
        public const String VALUE_FORMAT = "0.00";

        /// <summary>
        /// Only one filter may be the reference filter.  This is its name.
        /// </summary>
        public static String ReferenceFilter
        {
            get
            {
                foreach (String key in ConfigUtils.Keys)
                {
                    if (key.StartsWith(kEpiFilterWedgeBaseTag))
                    {
                        // The reference filter is the one stored with an empty wedge; if several
                        // match, the first key enumerated wins.
                        if (ConfigUtils.Get(key, kEmptyPt) == PointD.Empty)
                        {
                            return key.Substring(kEpiFilterWedgeBaseTag.Length);
                        }
                    }
                }
                return null;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the wedge for a particular filter.
        /// </summary>
        /// <param name="filterName">The name of the filter</param>
        /// <returns>The wedge, if an entry for this filter exists; otherwise, null.</returns>
        public static PointD? Get(String filterName)
        {
            // Checked first because TagForFilterOriginal would throw on a null name.
            if (String.IsNullOrWhiteSpace(filterName))
            {
                return null;
            }

            PointD wedge = ConfigUtils.Get(TagForFilter(filterName), kEmptyPt);

            // Falls back to the old lower-cased, underscored key, so settings saved under the old
            // scheme still load.
            if (wedge == kEmptyPt)
            {
                wedge = ConfigUtils.Get(TagForFilterOriginal(filterName), kEmptyPt);
            }

            if (wedge != kEmptyPt)
            {
                return wedge;
            }

            return null;
        }

        /// <summary>
        /// Registers the wedge value for the filter of interest.
        ///
        /// NOTE: incorrect epi filter wedge settings WILL cause erroneous measurements to be returned
        /// for ANY applications based on the EpiFilterWedge class.
        /// </summary>
        /// <param name="filterName">The name of the filter</param>
        /// <param name="wedge">The wedge value for the specified filter</param>
        public static void Set(String filterName, PointD wedge)
        {
            //Cleanup old naming scheme while we're here
            ConfigUtils.Clear(TagForFilterOriginal(filterName));

            // The old key is cleared first so Get never falls back to a stale value once a current
            // one exists.
            ConfigUtils.Set(TagForFilter(filterName), wedge);
        }

        #endregion

        #region Private Methods

        internal static String TagForFilter(String filterName)
        {
            return kEpiFilterWedgeBaseTag + filterName;
        }

        internal static String TagForFilterOriginal(String filterName)
        {
            // For example "DAPI Filter" becomes "/epifilterwedges/dapi_filter"; a null name throws
            // here.
            return kEpiFilterWedgeBaseTag + filterName.ToLowerInvariant().Trim().Replace(' ', '_');
        }

        #endregion
    }
}
