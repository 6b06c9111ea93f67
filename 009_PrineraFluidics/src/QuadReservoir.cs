namespace Prinera.Fluidics
{
    /// <summary>
    /// A reservoir of WellType SLAS12, which is 3 rows by 4 columns.
    /// </summary>
    public class QuadReservoir : PlateBase
    {
        public static WellType WellType = WellType.SLAS12;

        /// <param name="siteA1Name">deck key of the reservoir's first site, e.g. "Reservoir_Site_A0"; its wells are named
        /// from the part before the last '_', so they match the layout's site keys.</param>
        public QuadReservoir(string siteA1Name) : base(siteA1Name.Substring(0, siteA1Name.LastIndexOf('_')), string.Empty, WellType.RowCount(), WellType.ColCount(), WellType) { }
    }
}
