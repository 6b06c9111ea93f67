using System.Globalization;

namespace Fluidics.Alignment
{
    /// <summary>
    /// The instrument and calibration files are written with the current culture's numbers, and read
    /// back as invariant numbers: a culture whose decimal separator is not "." (or whose group
    /// separator is ".") would write values that cannot be read back.
    /// </summary>
    public static class AppGlobalizationUtil
    {
        public const string WRONG_NUMBER_FORMAT_TITLE = "Wrong number format";
        public const string WRONG_NUMBER_FORMAT_MSG = "The computer's number format uses a decimal separator other than \".\". Files saved in this format cannot be read back.\n\nSet the decimal symbol to \".\" in the Windows region settings and start the application again.";

        public static bool VerifyNumberFormat()
        {
            return VerifyNumberFormat(CultureInfo.CurrentCulture);
        }

        public static bool VerifyNumberFormat(CultureInfo culture)
        {
            NumberFormatInfo format = culture.NumberFormat;
            return format.NumberDecimalSeparator == "." && format.NumberGroupSeparator != ".";
        }
    }
}
