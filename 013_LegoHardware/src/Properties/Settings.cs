namespace BFOnLineEditor.Lego.SlideScanner.Properties
{
    /// <summary>
    /// The hardware file settings: the root element name of the LCTF filter truck file
    /// (LCTFFilterTruck.xml), as "Scope" and "Stage" are for the scope and stage files.
    /// </summary>
    internal sealed class Settings
    {
        public static Settings Default { get; } = new Settings();

        public string Hardware_LegoFilterTruckType => "LCTFFilterTruck";
    }
}
