/*
 * Renders the first plane of a scaled image as an indexed grayscale bitmap, with an optional
 * colour for palette index 255. DrawTo clears and rebuilds the palette from the first brightness,
 * contrast and gamma values. When IsSaturationEnabled is false, DrawTo marks saturated pixels in
 * the plane using a threshold mask built from the raw cube. The saturation colour then overrides
 * index 255 unless the colour is empty or IsBelowMaxSignal reports that the displayed range ends
 * below the maximum signal. Serialization writes a version tag before the base data.
 */
using Mango.Serialization;
using System;
using System.Collections.Generic;
using System.Drawing;
using Mango.Data;
using Mango.Views;
using Cyvirel.ImageMath;
using FenteRia;
using System.Windows.Forms;

[MangoSerializationAttribute(SerializeAs = "MonoRenderer")]
internal sealed class MonoRenderer : PictureRendererBase, IShowSaturationColor
{
    /// <summary>
    /// Palette cache, filled lazily by EnsurePalette and cleared both on each DrawTo and on
    /// brightness/contrast/gamma changes.
    /// </summary>
    private Dictionary<byte, Color> palette;
    private Color saturationColor;
    private bool saturationEnabled;

    internal MonoRenderer()
      : base(true, CacheType.cst_Scaled, 0.0f, 0.0f, 1f)
    {
        // Both constructors start with an empty saturation colour, so index 255 keeps its gray
        // value until a colour is assigned.
        this.SaturationColor = Color.Empty;
	}

    internal MonoRenderer(float brightness, float contrast, float gamma)
      : base(true, CacheType.cst_Scaled, brightness, contrast, gamma)
    {
        this.SaturationColor = Color.Empty;
	}

    /// <summary>
    /// The raw cube data is the only layer, and a null van yields null instead of an empty list.
    /// </summary>
    protected override List<Array> GetLayerArrays(FieldVan v)
    {
        if (v != null)
        {
            var list = new List<Array>();
            list.Add(v.GetCube().Data);
            return list;
        }
        return null;
    }

    public Color SaturationColor
    {
        get
        {
            return this.saturationColor;
        }
        set
        {
            this.saturationColor = value;
        }
    }

    public bool IsSaturationEnabled()
    {
        return this.saturationEnabled;
    }

    public void SetSaturationEnabled(bool enabled)
    {
        this.saturationEnabled = enabled;
    }

    public override SerializableRange<Decimal>[] DrawTo(Graphics g, Rectangle clipBounds, Rectangle imageBounds, FieldVan f)
    {
        if (!base.Visible)
            return (SerializableRange<Decimal>[])null;
        ImageScalingResult imageScalingResult = this.GetImageScalingResult(f);
        if (imageScalingResult == null)
            return (SerializableRange<Decimal>[])null;
        byte[,] p = (byte[,])null;
        General.ExtractPlane(ref p, imageScalingResult.ScaledImage, 0);
        // The palette is cleared here because EnsurePalette returns early when a palette already
        // exists, which would keep a stale hide decision from a previous draw.
        this.palette = (Dictionary<byte, Color>)null;
        this.EnsurePalette(this.IsBelowMaxSignal(f, imageScalingResult));
        if (!this.IsSaturationEnabled())
            this.MarkSaturatedPixels(f, p);
        RenderHelper.RenderIndexedBitmap(g, p, this.palette, clipBounds, imageBounds);
        MemUtil.ReleaseMemory();
        return imageScalingResult.ScaleRanges;
    }

    protected override void OnBcgChanged()
    {
        this.palette = (Dictionary<byte, Color>)null;
        this.NotifyChange(ViewChangeInfo.evci_ImageBcgChanged);
    }

    /// <summary>
    /// Returns true only when saturation is not enabled and the upper end of the first scale range,
    /// converted to raw units, is below the maximum signal. For example, a raw maximum of 3000
    /// against 4095 returns true, which hides the saturation colour.
    /// </summary>
    private bool IsBelowMaxSignal(FieldVan van, ImageScalingResult scaling)
    {
        bool result;
        if (this.IsSaturationEnabled())
        {
            result = false;
        }
        else
        {
            EPixelUnitType nativePixelUnits = van.GetCubeInfo().NativePixelUnits;
            ILinearScaleInfo<double> scaleInfo = van.GetCubeInfo().ScalingInfoTable.ConversionToUnits(EPixelUnitType.pu_Raw);
            if (nativePixelUnits == EPixelUnitType.pu_Raw || scaleInfo != null)
            {
                var cubeInfo = van.GetCubeInfo();
                var maxValue = GetMaxValue(cubeInfo);
                // Native raw values are truncated, and converted values are rounded. For example,
                // an offset of 10, a factor of 2 and a maximum of 100.4 give 210.8, which rounds
                // to 211.
                var value = nativePixelUnits == EPixelUnitType.pu_Raw ? (int)scaling.ScaleRanges[0].Max : (int)Math.Round(scaleInfo.Offset + scaleInfo.ScaleFactors[0] * (double)scaling.ScaleRanges[0].Max);
                result = value < maxValue;
            }
            else
                result = false;
        }
        return result;
    }

    private void MarkSaturatedPixels(FieldVan van, byte[,] plane)
    {
        var cubeInfo = van.GetCubeInfo();
        var maxValue = GetMaxValue(cubeInfo);
        TypeCode typeCode = Type.GetTypeCode(cubeInfo.ElementType);
        byte[,] imask = (byte[,])null;
        // Only byte, short and ushort cubes are handled, and the cast of the cube data must match
        // the element type code. Any other type throws.
        switch (typeCode)
        {
            case TypeCode.Byte:
                // The threshold is maxValue - 1, so a byte cube without camera settings thresholds
                // at 254.
                Cyvirel.ImageMath.Segmentation.Threshold<byte>(ref imask, (byte[,,])van.GetCube().Data, new byte[1]
                {
          (byte) (maxValue - 1)
                });
                Combine.GreaterOf(ref plane, imask, plane);
                break;
            case TypeCode.Int16:
                Cyvirel.ImageMath.Segmentation.Threshold<short>(ref imask, (short[,,])van.GetCube().Data, new short[1]
                {
          (short)(maxValue - 1)
                });
                Combine.GreaterOf(ref plane, imask, plane);
                break;
            case TypeCode.UInt16:
                Cyvirel.ImageMath.Segmentation.Threshold<ushort>(ref imask, (ushort[,,])van.GetCube().Data, new ushort[1]
                {
          (ushort)(maxValue - 1)
                });
                Combine.GreaterOf(ref plane, imask, plane);
                break;
            default:
                throw EnumUtils.UnrecognizedException(typeCode, "Unrecognized element type");
        }
        // The mask is first used with GreaterOf to raise the plane, then offset by 254 and used
        // with LesserOf to cap the plane. Both passes depend on this order.
        Cyvirel.ImageMath.Transform.Add(ref imask, imask, (byte)254, (byte)0, byte.MaxValue);
        Combine.LesserOf(ref plane, imask, plane);
    }

    private void EnsurePalette(bool hideSaturationColor)
    {
        // Ensures that at least one brightness/contrast/gamma entry exists before index 0 is read
        // below.
        this.EnsureBcgLength(1);
        if (this.palette != null)
            return;
        byte[] buf = PaletteHelper.MakeBcgLut(this.Brightness[0], this.Contrast[0], this.Gamma[0]);
        this.palette = new Dictionary<byte, Color>();
        for (int index = 0; index < buf.Length; ++index)
        {
            // Each lookup-table value becomes an equal-channel gray, so index i is drawn as
            // (buf[i], buf[i], buf[i]).
            this.palette[(byte)index] = Color.FromArgb(buf[index], buf[index], buf[index]);
        }
        if (!(this.SaturationColor != Color.Empty) || hideSaturationColor)
            return;
        this.palette[byte.MaxValue] = this.SaturationColor;
    }

    private int GetMaxValue(ICubeInfo info)
    {
        // Camera settings take precedence; otherwise the maximum is 255 for 1-byte elements and
        // 4095 for larger ones.
        if (info.CameraSettings == null)
            return info.SizeOfElement == 1 ? byte.MaxValue : 4095;
        return info.CameraSettings.MaxSignalLevel;
    }

    public override void Serialize(Serializer s)
    {
        int nSerialVersion = 1;
        s.Serialize(nSerialVersion, "SerialVersion");
        base.Serialize(s);
    }

    public override void Deserialize(Serializer s)
    {
        // Reads the tag written by Serialize before the base data, and rejects any version other
        // than 1.
        int version = s.Deserialize<int>("SerialVersion");
        if (version != 1)
            throw new ArgumentOutOfRangeException("SerialVersion");
        base.Deserialize(s);
    }
}
