namespace Prinera.Fluidics
{
    /// <summary>
    /// WellType is never assigned here, so it holds the enum default, SLAS6 (0).
    /// </summary>
    public class DualReservoir : PlateBase
    {
        public static WellType WellType;
    }
}
