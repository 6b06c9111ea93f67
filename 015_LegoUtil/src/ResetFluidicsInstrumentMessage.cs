namespace Lego.Util
{
    /// <summary>
    /// Asks the application to drop its fluidics instrument and build it again from its
    /// configuration file (sent after the instrument layout was switched).
    /// </summary>
    public class ResetFluidicsInstrumentMessage
    {
    }
}
