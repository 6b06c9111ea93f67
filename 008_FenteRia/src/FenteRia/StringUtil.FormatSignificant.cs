using System;
using System.Globalization;

namespace FenteRia
{
    public static partial class StringUtil
    {
        /// <summary>
        /// The value rounded to the given number of significant figures and written without an
        /// exponent, e.g. 1234.5 with 3 figures gives "1230" and 0.012345 gives "0.0123". Zero,
        /// NaN and infinities are written as they are.
        /// </summary>
        public static string FormatSignificant(this double value, int significantFigures)
        {
            if (value == 0 || double.IsNaN(value) || double.IsInfinity(value) || significantFigures < 1)
                return value.ToString(CultureInfo.CurrentCulture);
            int magnitude = (int)Math.Floor(Math.Log10(Math.Abs(value)));
            int decimals = significantFigures - 1 - magnitude;
            double rounded;
            if (decimals >= 0)
            {
                rounded = Math.Round(value, Math.Min(decimals, 15));
            }
            else
            {
                double scale = Math.Pow(10, -decimals);
                rounded = Math.Round(value / scale) * scale;
            }
            return rounded.ToString("F" + Math.Max(0, Math.Min(decimals, 15)), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Text no longer than maxLength: longer text keeps its start and its last
        /// trailingCharacters characters with "..." between them, e.g. ("Component 12", 8, 1)
        /// gives "Comp...2".
        /// </summary>
        public static string TruncateWithEllipses(string text, int maxLength, int trailingCharacters)
        {
            const string ellipses = "...";
            if (text == null || text.Length <= maxLength)
                return text;
            trailingCharacters = Math.Max(0, trailingCharacters);
            int leading = maxLength - ellipses.Length - trailingCharacters;
            if (leading < 0)
                return text.Substring(0, Math.Max(0, maxLength));
            return text.Substring(0, leading) + ellipses + text.Substring(text.Length - trailingCharacters);
        }
    }
}
