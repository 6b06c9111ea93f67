using Scanner.Data;

namespace Lego.Hardware
{
    // The objective names brightfield looks up in the scope's objective store.
    public static partial class LegoResolutionHelper
    {
        public const string Objective10XName = DataUtilitiesBase.ObjectiveName10x;
        public const string Objective20XName = DataUtilitiesBase.ObjectiveName20x;
    }
}
