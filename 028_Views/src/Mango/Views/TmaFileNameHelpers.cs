using System.Text.RegularExpressions;

namespace Mango.Views
{
    /// <summary>
    /// Reads tissue microarray and slide identifiers from image names. A core image name ends in
    /// a bracketed group "[sector,row,column,field]" (e.g. "Slide7_Core[1,3,B,2].im3"); a slide
    /// image name starts with "labID_slideID_" (e.g. "Lab12_S0034_Core[...]").
    /// </summary>
    internal static class TmaFileNameHelpers
    {
        private static readonly Regex s_tmaPattern =
            new Regex(@"\[\s*([^,\[\]]+)\s*,\s*([^,\[\]]+)\s*,\s*([^,\[\]]+)\s*,\s*([^,\[\]]+)\s*\]", RegexOptions.RightToLeft);

        private static readonly Regex s_slidePattern = new Regex(@"^([^_\[\]]+)_([^_\[\]]+)_");

        public static bool GetTMAInfoFromName(string name, out string sector, out string row, out string column, out string field)
        {
            sector = row = column = field = string.Empty;
            if (string.IsNullOrEmpty(name))
                return false;
            Match m = s_tmaPattern.Match(name);
            if (!m.Success)
                return false;
            sector = m.Groups[1].Value;
            row = m.Groups[2].Value;
            column = m.Groups[3].Value;
            field = m.Groups[4].Value;
            return true;
        }

        public static bool GetLabIDSlideIDFromName(string name, out string labID, out string slideID)
        {
            labID = slideID = string.Empty;
            if (string.IsNullOrEmpty(name))
                return false;
            Match m = s_slidePattern.Match(System.IO.Path.GetFileName(name));
            if (!m.Success)
                return false;
            labID = m.Groups[1].Value;
            slideID = m.Groups[2].Value;
            return true;
        }
    }
}
