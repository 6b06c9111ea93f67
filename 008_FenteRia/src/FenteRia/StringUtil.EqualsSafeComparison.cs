using System;

namespace FenteRia
{
    public static partial class StringUtil
    {
        /// <summary>Equality under the given comparison that allows either side to be null.</summary>
        public static bool EqualsSafe(string a, string b, StringComparison comparison)
        {
            return string.Equals(a, b, comparison);
        }
    }
}
