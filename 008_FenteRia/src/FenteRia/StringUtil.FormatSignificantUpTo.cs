using System;
using System.Globalization;

namespace FenteRia
{
    public static partial class StringUtil
    {
        /// <summary>
        /// The value rounded to the given number of significant figures but to no more than
        /// maxDecimals decimal places, e.g. 0.012345 with (2, 2) gives "0.01", 1.2345 gives "1.2"
        /// and 123.45 gives "123". Zero, NaN and infinities are written as they are.
        /// </summary>
        public static string FormatSignificantUpTo(this double value, int significantFigures, int maxDecimals)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value) || significantFigures < 1)
                return value.ToString(CultureInfo.CurrentCulture);
            int magnitude = (int)Math.Floor(Math.Log10(Math.Abs(value)));
            int decimals = Math.Max(0, Math.Min(Math.Min(significantFigures - 1 - magnitude, maxDecimals), 15));
            return Math.Round(value, decimals).ToString("F" + decimals, CultureInfo.CurrentCulture);
        }
    }
}
