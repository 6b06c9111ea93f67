using System.Drawing;
using System;

using Mango.Serialization;
using Mango.Data;
using Mango.Views;

[MangoSerializationAttribute(SerializeAs="TrainingRegionRenderer")]
sealed partial class TrainingRegionRenderer : RegionRenderer<TrainingRegion>, IOverlayRenderer<FieldVan>
{
    #region Constructors
    /// <summary>
    /// Simple representative constructor which sets the visibility on start.
    /// </summary>
    /// <param name="visible">Is this renderer shown from the start.</param>
    public TrainingRegionRenderer(bool visible) : this()
    {
        Visible = visible;
    }
    #endregion

    #region IOverlayRenderer members
    /// <summary>
    /// Perform render of this overlay onto the backing graphics.
    /// Ignores any non-dataregion calls.
    /// </summary>
    /// <param name="surface">Graphics target.</param>
    /// <param name="target">Bounds within the graphics object.</param>
    /// <param name="source">The source rectangle within the drawn image that is drawn to target.</param>
    /// <param name="subject">Ignored, any SnapshotVan with TrainingRegions handled.</param>
    /// <param name="settings">This overlays settings.</param>
    public void DrawTo(Graphics surface, Rectangle target, Rectangle source,
        FieldVan subject, ImageViewTypeSettings settings)
    {
        // Any other FieldVan subject draws nothing.
        if (subject is SnapshotVan)
        {
            DrawTo(surface, target, source, ((SnapshotVan)subject).TrainingRegions);
        }
    }
    #endregion

    #region RegionRenderer members

    /// <summary>
    /// Determine the color for a region to draw as.
    /// </summary>
    /// <param name="wrapper">The wrapped region.</param>
    /// <returns>Color to draw the region with.</returns>
    protected override Color GetRegionColor(TrainingRegion wrapper)
    {
        int alpha;
        if (wrapper.Region.Selected)
        {
            // Selected regions are 1.5 times more opaque, capped at 255. For example, alpha 200
            // gives 300, which is clamped to 255; alpha 100 gives 150.
            alpha = Math.Min(byte.MaxValue, 3 * this.m_alpha / 2); //Must clamp at 255
        }
        else
        {
            alpha = this.m_alpha;
        }
        // The hue comes from the region's class colour, and only its alpha is replaced.
        return Color.FromArgb((byte)alpha, wrapper.ClassInfo.Color);
    }

    /// <summary>
    /// Returns true if the region is too small to use.
    /// </summary>
    /// <param name="wrapper"></param>
    /// <returns>True if the region is too small to draw the image.</returns>
    protected override bool UseAlternateColor(TrainingRegion wrapper)
    {
        return wrapper.TooSmallToUse;
    }

    /// <summary>
    /// Return a color to use when the region is too small to use.
    /// </summary>
    /// <param name="wrapper"></param>
    /// <returns>A fixed color to show faint images.</returns>
    protected override Color GetAlternateColor(TrainingRegion wrapper)
    {
        return Color.Gray;
    }


    /// <summary>
    /// Picks a color for border of an overlay.
    /// </summary>
    /// <param name="color">Main color.</param>
    /// <returns>Border color. Default makes it semitransparent.</returns>
    protected override Color GetInnerBorderColor(Color color)
    {
        // The border uses a fixed alpha of 192 whatever the fill alpha is.
        return Color.FromArgb(192, color);
    }
    #endregion


    #region Serialization API
    public override void Serialize(Serializer serializer)
    {
        // Version 1 is the only layout Deserialize accepts. Changing the written fields needs a
        // new version number and a matching branch.
        serializer.Serialize(1, kSerializationVersionKey);

        serializer.Serialize(Visible, "Visible");
        serializer.Serialize(Alpha, "Alpha");
    }
    public override void Deserialize(Serializer serializer)
    {
        // Any other version throws instead of leaving defaults in place.
        if (serializer.Deserialize<int>(kSerializationVersionKey) == 1)
        {
            this.m_visible = serializer.Deserialize<bool>("Visible");
            this.m_alpha = serializer.Deserialize<byte>("Alpha");
        }
        else
        {
            throw new ArgumentOutOfRangeException("Unknown serialization format for TrainingRegionRenderer");
        }
    }
    #endregion
}
