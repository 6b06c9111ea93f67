namespace Mango.Data.Synthetic
{
    public static partial class MotifResponse
    {
        /// <summary>
        /// Part number under which the Motif autofluorescence row is kept in the spectra tables.
        /// No row of SpectraC11440 or SpectraIMX421 carries this name, so the Motif
        /// autofluorescence stain is not available until the tables gain its row.
        /// </summary>
        public const string MotifPartNo = "MotifAF";
    }
}
