namespace CodexOperations
{
    /// <summary>
    /// Parts of the deck well names (Prinera.Fluidics.Well.MakeName) that the steps check before using a well:
    /// reservoir sites are "Reservoir_Site_B0" (layout 1) or "ReservoirL_Site_B0"/"ReservoirR_Site_A0" (layout 2),
    /// and 96-well plate wells are "Plate_Well_A0" .. "Plate_Well_H11".
    /// </summary>
    public static class Codex
    {
        public const string RESERVOIR_WELL_NAME = "Reservoir";
        public const string PLATE_WELL_1_NAME = "Plate_Well";
    }
}
