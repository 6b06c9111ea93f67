// Message texts the snapshot task shows. They live in this assembly and are internal: a public
// FenteRia.Label would make 'Label' ambiguous with the WinForms Label in every file of other
// parts that uses both FenteRia and System.Windows.Forms.
namespace Scanner.Acquisition
{
    internal static class Label
    {
        internal const string ACQUISITION_CANCELED = "The acquisition was canceled.";
    }
}

namespace FenteRia
{
    internal static class Label
    {
        internal const string WARNING = "Warning";
        /// <summary>{0}: the bands whose exposure was reduced, as an English list.</summary>
        internal const string WARNING_SATURATION_MSG = "Saturation protection reduced the exposure of {0}.";
    }
}
