namespace Lego.Hardware
{
    // The serialization keys of LegoScope; the version key differs from the "Version" the base
    // scope writes into the same element.
    public partial class LegoScope
    {
        private const string c_serVersion = "LegoScopeVersion";
        private const string c_olympusMechanisms = "OlympusMechanisms";
        private const string c_deser = "Lego.Hardware.LegoScope";
    }
}
