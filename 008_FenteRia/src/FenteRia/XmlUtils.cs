using System.Text.RegularExpressions;

namespace FenteRia
{
    public static class XmlUtils
    {
        private static readonly Regex Declaration = new Regex(@"^\s*<\?xml[^>]*\?>\s*");

        /// <summary>
        /// Removes a leading XML declaration ("&lt;?xml ...?&gt;"), so the text can be nested in
        /// another element.
        /// </summary>
        public static string StripXmlDeclaration(string xml)
        {
            return Declaration.Replace(xml, string.Empty, 1);
        }
    }
}
