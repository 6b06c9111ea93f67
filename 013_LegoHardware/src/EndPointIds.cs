namespace Lego.Hardware
{
    /// <summary>
    /// The motion chips on the DSP board: chip 0 carries the brightfield shutter, chip 1 the stage
    /// axes and the filter truck.
    /// </summary>
    public enum ChipID
    {
        Chip0 = 0,
        Chip1 = 1,
    }

    /// <summary>
    /// The axes of a motion chip, numbered as the chip numbers them (axis 1 to 4 = 0 to 3).
    /// </summary>
    public enum AxisID
    {
        X = 0,
        Y = 1,
        Z = 2,
        Aux = 3,
    }
}
