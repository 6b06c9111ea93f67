using System.Collections.Generic;
using System.Linq;

namespace FenteRia
{
    public static partial class StringUtil
    {
        /// <summary>
        /// Joins the items as an English list: "a, b and c" with andSeparator, else "a, b, c".
        /// </summary>
        public static string ConcatenateEnglish(IEnumerable<string> items, bool andSeparator = true)
        {
            var list = items.ToList();
            if (!andSeparator || list.Count < 2)
            {
                return string.Join(", ", list);
            }
            return string.Join(", ", list.Take(list.Count - 1)) + " and " + list[list.Count - 1];
        }
    }
}
