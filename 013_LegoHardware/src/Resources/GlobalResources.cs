namespace FusionScanner.Resources
{
    /// <summary>
    /// The scanner hardware's display and serialization texts.
    /// </summary>
    internal static class GlobalResources
    {
        internal static string Stage_Hardware_LegoStage => "LegoStage";
        internal static string Mechanisms_Serialization => "Lego.Hardware.OlympusMechanisms";
    }
}
