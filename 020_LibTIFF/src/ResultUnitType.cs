namespace LibTIFF
{
    /// <summary>
    /// None is 1, not 0, so a default-initialised field holds no named member.
    /// </summary>
    public enum ResultUnitType:uint
    {
        None=1,
        Inch,
        Centimeter,
    }
}
