namespace Scanner.Hardware
{
    /// <summary>
    /// Resolution (binning) index of an objective turret position.
    /// </summary>
    public enum TurretResolutionIndex : byte
    {
        One = 1
    }
}
