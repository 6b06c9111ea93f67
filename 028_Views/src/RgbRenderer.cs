/*
 * Draws a three-channel field as an RGB bitmap. The base class scales the cube data, and each
 * output colour is then mapped through its own brightness, contrast and gamma lookup table, chosen
 * by the channel order. The three tables are built lazily in MakeRgb and cleared whenever the
 * channel order or the BCG settings change, so the next draw rebuilds them. The channel order is
 * serialized after the base settings, under version 1.
 */
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Mango.Views;
using System;
using System.Collections.Generic;
using System.Drawing;

/// <summary>
/// Renders a three channel image as an RGB composite.
/// </summary>
[MangoSerialization(SerializeAs = "RgbRenderer")]
internal class RgbRenderer : PictureRendererBase
{
    protected byte[] RedLut;
    protected byte[] GreenLut;
    protected byte[] BlueLut;
    /// <summary>
    /// Holds the source channel index used for red, green and blue; the default is the identity
    /// order.
    /// </summary>
    protected int[] channelOrder = new int[] { 0, 1, 2 };

    internal RgbRenderer() : base(false, CacheType.cst_Scaled, 0f, 0f, 1f)
    {
    }

    internal RgbRenderer(float brightness, float contrast, float gamma) : base(false, CacheType.cst_Scaled, brightness, contrast, gamma)
    {
    }

    protected override List<Array> GetLayerArrays(FieldVan van)
    {
        if (van == null)
        {
            return null;
        }
        var layers = new List<Array>();
        // The whole cube data forms a single layer.
        layers.Add(van.GetCube().Data);
        return layers;
    }

    public int[] GetChannelOrder()
    {
        return ArrayUtil.SafeClone(channelOrder);
    }

    public void SetChannelOrder(int[] order)
    {
        // An equal order returns before validation, so no tables are cleared and no change is
        // raised.
        if (ArrayUtil.ElementsEqual(GetChannelOrder(), order))
        {
            return;
        }
        // Exactly three entries are required, one per output colour.
        if (order == null || order.Length != 3)
        {
            throw new ArgumentException(StringResources.GetString(311631223));
        }
        channelOrder = ArrayUtil.SafeClone(order);
        RedLut = null;
        GreenLut = null;
        BlueLut = null;
        // The order changes which channel each colour reads from. Scaling listeners are notified,
        // and the lookup tables are cleared so the next draw rebuilds them.
        OnScalingChanged();
    }

    public override SerializableRange<decimal>[] DrawTo(Graphics g, Rectangle destRect, Rectangle srcRect, FieldVan van)
    {
        if (!Visible)
        {
            return null;
        }
        ImageScalingResult scaling = GetImageScalingResult(van);
        if (scaling == null)
        {
            return null;
        }
        byte[,,] rgb = MakeRgb(scaling);
        RenderHelper.RenderRgbBitmap(g, rgb, destRect, srcRect);
        // These are the base scaling's ranges. DrawTo returns null instead when the renderer is
        // hidden or no scaling is available.
        SerializableRange<decimal>[] ranges = scaling.ScaleRanges;
        MemUtil.ReleaseMemory();
        return ranges;
    }

    protected int GetMaxSignalLevel(ICubeInfo info)
    {
        IImageInfo imageInfo = info;
        switch (Type.GetTypeCode(imageInfo.ElementType))
        {
            case TypeCode.Byte:
                return 255;
            case TypeCode.Int16:
            case TypeCode.UInt16:
                // Byte data always tops out at 255. 16-bit data uses the camera's maximum, or 4095
                // when there are no camera settings, and any other element type throws.
                if (imageInfo.CameraSettings == null)
                {
                    return 4095;
                }
                return imageInfo.CameraSettings.MaxSignalLevel;
            default:
                throw new ArgumentException(StringResources.GetString(311631176));
        }
    }

    public byte[,,] GetRgbData(FieldVan van)
    {
        ImageScalingResult scaling = GetImageScalingResult(van);
        // Builds the same RGB array that DrawTo renders, whatever the value of Visible.
        byte[,,] rgb = MakeRgb(scaling);
        MemUtil.ReleaseMemory();
        return rgb;
    }

    protected override void OnBcgChanged()
    {
        RedLut = null;
        GreenLut = null;
        BlueLut = null;
        // Clearing the tables lets the new BCG values take effect on the next MakeRgb.
        NotifyChange(ViewChangeInfo.evci_ImageBcgChanged);
    }

    private byte[,,] MakeRgb(ImageScalingResult scaling)
    {
        UpdateLuts();
        return RenderHelper.atx(scaling.ScaledImage, RedLut, GreenLut, BlueLut);
    }

    private void UpdateLuts()
    {
        EnsureBcgLength(GetChannelOrder().Length);
        // Each colour's table uses the BCG settings of the source channel that feeds it. For
        // example, order {2, 1, 0} builds the red table from channel 2's settings.
        EnsureLut(ref RedLut, GetChannelOrder()[0]);
        EnsureLut(ref GreenLut, GetChannelOrder()[1]);
        EnsureLut(ref BlueLut, GetChannelOrder()[2]);
    }

    private void EnsureLut(ref byte[] lut, int channel)
    {
        // Only missing tables are built, so repeated draws reuse them until something clears them.
        if (lut == null)
        {
            lut = PaletteHelper.MakeBcgLut(Brightness[channel], Contrast[channel], Gamma[channel]);
        }
    }

    public override void Serialize(Serializer ser)
    {
        ser.Serialize(1, StringResources.GetString(311636078));
        base.Serialize(ser);
        ser.Serialize(GetChannelOrder(), StringResources.GetString(311631130));
    }

    public override void Deserialize(Serializer ser)
    {
        int version = ser.Deserialize<int>(StringResources.GetString(311636078));
        base.Deserialize(ser);
        // The version is checked after the base settings are read. A wrong version throws before
        // the channel order is read, which leaves the previous order in place.
        if (version != 1)
        {
            throw new ArgumentOutOfRangeException(StringResources.GetString(311631119));
        }
        channelOrder = ser.Deserialize<int[]>(StringResources.GetString(311631130));
    }
}
