/*
 * Draws a snapshot's edit regions, tinting each one with its class color at the renderer's alpha,
 * and saves and restores visibility and alpha under a version number.
 */
using System;
using System.Text;
using System.Drawing;
using Mango.Data;
using Mango.Serialization;
using Mango.Views;

[MangoSerialization(SerializeAs = "EditRegionRenderer")]
sealed class EditRegionRenderer : RegionRenderer<EditRegion>, IOverlayRenderer<FieldVan>
{
	public void DrawTo(Graphics graphics, Rectangle destination, Rectangle source, FieldVan van, ImageViewTypeSettings settings)
	{
        // Vans that are not snapshots draw nothing.
        if (van is SnapshotVan)
			DrawTo(graphics, destination, source, ((SnapshotVan)van).EditRegions);
	}

	protected override Color GetRegionColor(EditRegion region)
	{
		byte alpha = Alpha;
		// The class color's RGB is kept and its alpha is replaced, so every region shares the
		// renderer's transparency.
		return Color.FromArgb(alpha, region.ClassInfo.Color);
	}

	public override void Serialize(Serializer serializer)
	{
		serializer.Serialize(1, StringResources.GetString(311636078));
        serializer.Serialize(Visible, StringResources.GetString(311638397));
		serializer.Serialize(Alpha, StringResources.GetString(311638379));
	}

	public override void Deserialize(Serializer serializer)
	{
        // Only version 1 is read, using the same keys that Serialize writes; any other version
        // throws.
        if (serializer.Deserialize<int>(StringResources.GetString(311636078)) == 1)
		{
            m_visible = serializer.Deserialize<bool>(StringResources.GetString(311638397));
			m_alpha = serializer.Deserialize<byte>(StringResources.GetString(311638379));
		}
		else
			throw new ArgumentOutOfRangeException(StringResources.GetString(311638359));
	}
}
