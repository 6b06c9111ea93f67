namespace Prinera.Fluidics
{
    /// <summary>
    /// WellType is never assigned here, so it holds the enum default, SLAS6 (0).
    /// </summary>
    public class DualReservoir : PlateBase
    {
        public static WellType WellType;

        /// <param name="siteA1Name">deck key of the reservoir's first site, e.g. "ReservoirR_Site_A0".</param>
        public DualReservoir(string siteA1Name) : base(siteA1Name.Substring(0, siteA1Name.LastIndexOf('_')), string.Empty, WellType.RowCount(), WellType.ColCount(), WellType) { }
    }
}
