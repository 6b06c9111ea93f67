namespace Lego.Hardware
{
    /// <summary>
    /// Nosepiece holders, counted from 0 like the objective store's positions: the low-power
    /// objective sits at 0, the 10x next to it.
    /// </summary>
    public enum ObjectivePosition
    {
        Holder10X = 1
    }
}
