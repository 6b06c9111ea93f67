using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System;
using FenteRia;

namespace Mango.Views
{
    /// <summary>
    /// Maps each statistic key to a list whose item 0 is the display heading and item 1 is the
    /// serialized tag; every list needs at least two items or the getters throw.
    /// </summary>
    public class StatisticsColumnInfoBase<T>
    {
        /// containing a string name and the name of the serialized tag for a given stats dictionary key
        protected Dictionary<T, List<string>> m_statsColumnStrings;

        public StatisticsColumnInfoBase(Dictionary<T, List<string>> statsDictionary)
        {
            // The dictionary is kept by reference, so edits made by ReplaceSpaceTokens are visible
            // to whoever supplied it.
            m_statsColumnStrings = statsDictionary;
        }

        /// <summary><see cref="StatisticsColumnInfo.HeadingName(QuantStatsType, CoordinateSpace)"/></summary>
        internal string GetTitle(T stat)
        {
            // Throws KeyNotFoundException for a key absent from the dictionary.
            return m_statsColumnStrings[stat][0];
        }

        /// <summary><see cref="StatisticsColumnInfo.TagName(QuantStatsType)"/></summary>
        internal string GetSubtitle(T stat)
        {
            return m_statsColumnStrings[stat][1];
        }

        /// <summary>
        /// Change the coordinate space value by swapping out words
        /// </summary> 
        internal void ReplaceSpaceTokens(CoordinateSpace space, bool abbreviated)
        {
            T key = default(T);
            Pair<string, string> newSpace;
            if (abbreviated)
                newSpace = CoordinateSpaceHelpers.GetAltUnitLabels(space);
            else
                newSpace = CoordinateSpaceHelpers.GetUnitLabels(space);

            // Only entries are changed, not keys, so writing into each list while walking Keys
            // does not break the enumeration.
            foreach (T col in m_statsColumnStrings.Keys)
            {
                key = col;
                // Only headings are rewritten; tags stay fixed so serialized data still matches
                // after a unit change.
                m_statsColumnStrings[key][0] = m_statsColumnStrings[key][0].Replace(newSpace.First, newSpace.Second);
            }
        }

        #region Find Methods
        /// <summary>
        /// Given a tag name, find the statistics enum type that owns it
        /// </summary>
        private T FindTagName(string tagName)
        {
            // First throws InvalidOperationException when no tag matches; with duplicate tags the
            // first entry in enumeration order wins.
            return m_statsColumnStrings.Where(pair => pair.Value[1] == tagName).First().Key;
        }

        /// <summary>
        /// Given a column label, find the enum type that owns it
        /// </summary>
        private T FindColumnName(string ColumnName)
        {
            // Throws when no heading matches; headings change after ReplaceSpaceTokens, so lookups
            // must use the current wording.
            return m_statsColumnStrings.Where(pair => pair.Value[0] == ColumnName).First().Key;
        }

        #endregion
    }
}
