/*
 * Renders a label image by passing the raw three-LED capture at a site to the brightfield
 * reference store.
 */
using FenteRia;
using Mango.Data;
using Scanner.Data;

namespace Lego.Hardware.Impl
{
	internal partial class TakeRenderedLabelImage : TakeRawLabelImage
	{
		public RgbImageWithExtent AcquireRenderedImage(PointD site)
		{
			var rawImage = AcquireRawImage(site);
			return m_scanner.BrightfieldReferenceStore.RenderLabelImage(rawImage);
		}
	}
}
