using Scanner.Data;

namespace Lego.Acquisition
{
	internal partial class SharpnessTabulatorBF
	{
		/// <summary>Focuses with the protocol's scan resolution through the colour named by its focus band.</summary>
		public SharpnessTabulatorBF(ILegoSlideScanner scanner, Protocol protocol)
			: this(scanner, protocol.ScanResolution, protocol.ScanFocusBand)
		{
		}
	}
}
