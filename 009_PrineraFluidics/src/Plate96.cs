namespace Prinera.Fluidics
{
    /// <summary>
    /// A 96-well plate of WellType SLAS96, which is 8 rows by 12 columns.
    /// </summary>
    public class Plate96 : PlateBase
    {
        public static WellType WellType = WellType.SLAS96;
    }
}
