using Mango.Data;
using Scanner.Data;
using FenteRia;

namespace Lego.Acquisition
{
	public partial class RasterColAcquirerBF
	{
		public RasterColAcquirerBF(ILegoSlideScanner scanner, FocusInfo focusInfo, Protocol protocol, MonoImageWithExtent<byte> sampleMask,
			RgbImageWithExtent overview, RgbImageWithExtent label, ArrayPool<byte> arrayPool)
			: base(scanner, focusInfo, protocol, sampleMask, overview, label, arrayPool, "Brightfield scan", "BF scan")
		{
		}
	}
}
