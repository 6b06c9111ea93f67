/*
 * PlateBase of SLAS96 wells, 8 rows by 12 columns, named from the deck layout's plate key.
 */
namespace Prinera.Fluidics
{
    public class Plate96 : PlateBase
    {
        public static WellType WellType = WellType.SLAS96;

        public Plate96() : base(Layout.DeckLayout.PLATE_WELL_STR, string.Empty, WellType.RowCount(), WellType.ColCount(), WellType) { }
    }
}
