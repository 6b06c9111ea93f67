namespace Prinera.Fluidics
{
    /// <summary>
    /// A reservoir of WellType SLAS12, which is 3 rows by 4 columns.
    /// </summary>
    public class QuadReservoir : PlateBase
    {
        public static WellType WellType = WellType.SLAS12;
    }
}
