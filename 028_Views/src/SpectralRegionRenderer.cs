/*
 * Draws spectral regions as an overlay in opaque DodgerBlue, but only when the field van is a
 * snapshot van; any other van draws nothing.
 */
using System;

using System.Drawing;

using Mango.Data;

using Mango.Serialization;

using Mango.Views;

[MangoSerialization(SerializeAs = "SpectralRegionRenderer")]
internal sealed partial class SpectralRegionRenderer : RegionRenderer<SpectralRegion>, IOverlayRenderer<FieldVan>, IAlphaVisible, IMangoSerializable, IRenderer, IDisposable, IShowIdNumbers, IHaveCache
{
	/// <summary>
	/// Chains to the parameterless constructor first, so its setup runs before visibility is set.
	/// </summary>
	public SpectralRegionRenderer(bool visible)
		: this()
	{
		base.Visible = visible;
	}

	public void DrawTo(Graphics graphics, Rectangle targetRect, Rectangle sourceRect, FieldVan van, ImageViewTypeSettings settings)
	{
		if (van is SnapshotVan)
		{
			SnapshotVan snapshotVan = (SnapshotVan)van;
			DrawTo(graphics, targetRect, sourceRect, snapshotVan.SpectralRegions);
		}
	}

	protected override Color GetRegionColor(SpectralRegion region)
	{
		// Alpha 255 forces full opacity whatever alpha the base color has.
		return Color.FromArgb(255, Color.DodgerBlue);
	}
}
