namespace LibTIFF
{
    /// <summary>
    /// NONE is 1, not 0, so a default-initialised field holds no named member.
    /// </summary>
    public enum ResultUnitType:uint
    {
        NONE=1,
        Inch,
        CENTIMETER,
    }
}
