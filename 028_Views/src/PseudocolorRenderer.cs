/*
 * Draws a field van's cube data through a 256-entry color lookup table, so each scaled 8-bit pixel
 * value picks one color. GetLayerArrays hands over the cube data as the only layer. DrawTo takes
 * plane 0 of the scaled image from GetImageScalingResult and renders it as an indexed bitmap with
 * the current table. Setting PseudocolorScheme builds a table through PaletteHelper and stores it
 * through PseudocolorLUT. The constructors set a scheme, so a table exists before the first draw.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Mango.Views;

/// Renders the image through a pseudocolor palette.
[MangoSerialization(SerializeAs = "PseudocolorRenderer")]
sealed class PseudocolorRenderer : PictureRendererBase, IDisplayPseudocolor
{
    /// <summary>
    /// Defaults to brightness 0, contrast 0 and gamma 1.
    /// </summary>
    internal PseudocolorRenderer() : this(0f, 0f, 1f) { }

    /// The current palette being used to pseudocolor the image.
    private Dictionary<byte, Color> lut;

    /// <summary>
    /// Passes cst_Scaled as the only cache flag.
    /// </summary>
    internal PseudocolorRenderer(float brightness, float contrast, float gamma)
        : base(true, CacheType.cst_Scaled, brightness, contrast, gamma)
    {
        // This is the pseudocolor renderer, we need to set to something.
        PseudocolorScheme = PseudocolorScheme.ps_GrayWithSaturation;
    }

    public Color[] PseudocolorLUT
    {
        set
        {
            // A table must have exactly one color per byte value; any other length throws before
            // the current table is touched.
            if (value.Length != 256)
                throw new ArgumentException(Texts.S.AttemptingToSetAPseudocolorPaletteWithoutA256Lu);

            // A new dictionary is built on each set rather than the current one being edited;
            // entry i holds the color for pixel value i.
            lut = new Dictionary<byte, Color>();
            for (int i = 0; i < 256; i++)
                lut[(byte)i] = value[i];
        }
    }

    public PseudocolorScheme PseudocolorScheme
    {
        // Write-only: the scheme itself is not kept, only the table made from it.
        set => PseudocolorLUT = PaletteHelper.MakeLut(value);
    }

    protected override List<Array> GetLayerArrays(FieldVan v)
    {
        if (v == null)
            return null;

        // The cube data is the single layer, which is why DrawTo reads only plane 0.
        return new List<Array> {v.GetCube().Data};
    }

    public override SerializableRange<decimal>[] DrawTo(Graphics g, Rectangle img, Rectangle canvas, FieldVan v)
    {
        if (!Visible)
            return null;

        var scaleResult = GetImageScalingResult(v);
        if (scaleResult == null)
            return null;
        byte[,] indexed = null;
        // indexed starts null and is filled by ExtractPlane through the ref parameter.
        General.ExtractPlane(ref indexed, scaleResult.ScaledImage, 0);

        // The canvas part of the indexed plane is drawn over the img rectangle.
        RenderHelper.RenderIndexedBitmap(g, indexed, lut, img, canvas);

        return scaleResult.ScaleRanges;
    }

    protected override void OnBcgChanged()
    {
        // The lookup table is not rebuilt here; listeners are only told that brightness, contrast
        // or gamma changed.
        NotifyChange(ViewChangeInfo.evci_ImageBcgChanged);
    }

    public override void Serialize(Serializer serializer)
    {
        serializer.Serialize(1, Texts.S.Serialization_SerializationVersion);
        base.Serialize(serializer);
    }

    public override void Deserialize(Serializer serializer)
    {
        // Only version 1 is known, and any other value throws. The lookup table is never written,
        // so a deserialized renderer keeps whatever table it already had.
        int serVersion = serializer.Deserialize<int>(Texts.S.Serialization_SerializationVersion);

        switch (serVersion)
        {
            case 1:
                base.Deserialize(serializer);
                break;

            default:
                throw new ArgumentOutOfRangeException(Texts.S.AttemptingToDeserializePseudocolorRendererWithAnU);
        }
    }
}
