/*
 * Turns a cube field into one float RGB layer for RgbRenderer: GetLayerArrays calls render. render
 * first takes its weight matrix from the weighting rules for that cube, unless weights were set
 * through RawColorWeights. It then composites multi-band or interferogram cubes band by band with
 * each band's color. Other cubes get a spectral dot product with weights scaled by the unit
 * calibration, after optical density data is converted to byte signal. Changing the weights, unit
 * space or rules clears scale limits and the float cache, and reports an image color change.
 * Serialization writes version 3, and reading accepts versions 1 to 3.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mango.Data;
using Mango.Serialization;
using Mango.Views;

using PelbeTor;

using Range = FenteRia.Range<double>;

/// <summary>
/// Renders a Radiant, Photon or Spectral cube through a pseudo color transform.
/// </summary>
[MangoSerialization(SerializeAs = "CubeRenderer")]
sealed partial class CubeRenderer : RgbRenderer, ICubeMappingSelectable
{
    /// <summary>
    /// Weights for the spectral dot product. The second index selects the scale factor that
    /// ScaleColorWeights applies, so its length must not exceed the calibration's scale factors.
    /// </summary>
    protected double[,] WeightMatrix;
    /// <summary>
    /// True while WeightMatrix holds weights set through RawColorWeights, which then replace the
    /// rules' weights.
    /// </summary>
    private bool WeightsSet;
    /// <summary>
    /// Per-field caches. ClearScaled empties both, while InvalidateRendering empties only
    /// FloatCubeCache.
    /// </summary>
    protected Dictionary<FieldVan, byte[,,]> ByteCubeCache = new Dictionary<FieldVan, byte[,,]>();
    protected Dictionary<FieldVan, float[,,]> FloatCubeCache = new Dictionary<FieldVan, float[,,]>();
    /// <summary>
    /// Read through RenderingUnitSpace by GetCalibration to choose the unit conversion.
    /// </summary>
    protected EPixelUnitType PixelUnits = EPixelUnitType.pu_Raw;
    protected ICubeWeightingRules WeightingRules = new EqualRgbRules();

    public CubeRenderer()
    {
        this.CacheType = Mango.Views.CacheType.cst_Scaled;
    }
    /// <summary>
    /// Returns a single layer: the float image built by render.
    /// </summary>
    protected override List<System.Array> GetLayerArrays(FieldVan data)
    {
        var arrays = new List<System.Array>();
        arrays.Add(render(data));
        return arrays;
    }

    /// <summary>
    /// Get or set the RawColorWeight (Nx3) for RGB Color rendering
    /// </summary>
    public double[,] RawColorWeights
    {
        get
        {
            return FenteRia.ArrayUtil.SafeClone(WeightMatrix);
        }
        set
        {
            // Set before the equality check, so assigning the current weights again still marks
            // them as user-set. Null hands weight selection back to the rules.
            WeightsSet = value != null;
            // When ElementsEqual reports no change, the stored matrix and rendering stay as they
            // are.
            if (ElementsEqual(RawColorWeights, value) == false)
            {
                WeightMatrix = FenteRia.ArrayUtil.SafeClone(value);
                InvalidateRendering();
            }
        }
    }

    public EPixelUnitType RenderingUnitSpace
    {
        get
        {
            return PixelUnits;
        }

        set
        {
            // Only a different unit space triggers re-rendering.
            if (value != RenderingUnitSpace)
            {
                PixelUnits = value;
                InvalidateRendering();
            }
        }
    }

    public ICubeWeightingRules CubeWeightingRules
    {
        get { return WeightingRules; }
        set
        {
            // Runtime types are compared, not instances, so a new rules object of the same type is
            // ignored and the old one stays. A null value throws at GetType.
            if (value.GetType() != WeightingRules.GetType())
            {
                WeightingRules = value;
                // Dropping the matrix and clearing WeightsSet makes the next render fetch weights
                // from the new rules, discarding any raw weights.
                WeightMatrix = null;
                WeightsSet = false;
                InvalidateRendering();
            }
        }
    }

    protected override void ClearScaled(bool just_tile)
    {
        // When either cache had entries, just_tile is forced to true. A caller asking for a full
        // clear then gets only a tile clear from the base class.
        if (FloatCubeCache.Count > 0)
        {
            FloatCubeCache.Clear();
            just_tile = true;
        }
        if (ByteCubeCache.Count > 0)
        {
            ByteCubeCache.Clear();
            just_tile = true;
        }
        base.ClearScaled(just_tile);
    }
    protected override void PurgeEntry(FieldVan file)
    {
        FenteRia.MemUtil.ReleaseMemory();
        base.PurgeEntry(file);
    }
    #region Cube Rendering

    protected ICubeInfo FindCubeInfo(FieldVan data)
    {
        return data?.GetCubeInfo();
    }

    protected ICube FindCube(FieldVan data)
    {
        return data?.GetCube();
    }

    protected System.Array ExtractRawData(FieldVan data)
    {
        if (FindCube(data) != null)
        {
            return FindCube(data).Data;
        }
        return null;
    }

    protected bool HasOpticalDensity(FieldVan data)
    {
        if (FindCubeInfo(data) != null)
        {
            return FindCubeInfo(data).OD;
        }
        return false;
    }

    /// <summary>
    /// Unlike ClearScaled, this calls base.ClearScaled directly, so ByteCubeCache is kept.
    /// just_tile is true only if float entries were dropped.
    /// </summary>
    protected void InvalidateRendering()
    {
        ClearScaleLimits();
        var just_tile = false;
        if (FloatCubeCache.Count > 0)
        {
            FloatCubeCache.Clear();
            just_tile = true;
        }
        base.ClearScaled(just_tile);
        NotifyChange(ViewChangeInfo.evci_ImageColorChanged);
    }

    private bool GetCubeIsOvenMultiBand(FieldVan data)
    {
        var info = data.GetCubeInfo();
        // Both the multi-band format and oven-open imaging mode are required. Either alone takes
        // the weighted path.
        return info.ImageFormat == EImageFormat.cft_MultiBand && info.ImagingMode == EImagingMode.im_OvenOpen;
    }
    private bool GetCubeIsInterferogram(FieldVan data)
    {
        // Interferograms also go through the composite path in render.
        return data.GetCubeInfo().ImageFormat == EImageFormat.cft_Interferogram;
    }


    /// <summary>
    /// If this radiant was captured from an Oven Open multi-band sensor,
    /// to render it with full fidelity, we need to do composite rendering.
    /// </summary>
    private float[,,] RenderMultiBandCube(FieldVan cubeData)
    {
        var bandRenderInfo = new List<BandRenderInfo>();
        var info = cubeData.GetCubeInfo();
        // One BandRenderInfo per spectral segment. Band i gets the color keyed by BandColorKeys[i]
        // and a signal range from 0 to the maximum signal level.
        int numChannels = info.SpectralSegments.Count();
        var signalMaximum = GetMaxSignalLevel(info);
        // The cast requires the info of every cube reaching here, interferograms included, to be a
        // MultiBandCubeInfo; otherwise InvalidCastException is thrown.
        var colorTable = ((Mango.Data.MultiBandCubeInfo)info).ColorTable;
        var bandColorKeys = ((Mango.Data.MultiBandCubeInfo)info).BandInfo.BandColorKeys;
        for (int i = 0; i < numChannels; i++) 
        {
            var channelKey = bandColorKeys[i];
            var channelColor = colorTable[channelKey];
            bandRenderInfo.Add(new BandRenderInfo(i, channelColor, new Range(0.0, signalMaximum)));
        }

        var compositor = new CompositorRadiant(bandRenderInfo.Select(bri => bri.Color),
            bandRenderInfo.Select(bri => new double[] { bri.SignalRange.Min }),
            bandRenderInfo.Select(bri => new double[] { bri.SignalRange.Max }),
            info.ElementType);
        byte[] compositeImage;
        int elementsPerUnsignedByte = 1;
        if (info.ElementType == typeof(ushort))
        {
            var planes = GetPlanarShortByteData(cubeData, info.Width, info.Height, numChannels);
            // The second argument is the pixel count. A 640×480 ushort plane holds 614400 bytes,
            // and 614400 / 2 gives 307200 pixels.
            compositeImage = compositor.Compose(planes, planes[0].Length / 2);
            // 2 bytes per pixel, using uint16
            elementsPerUnsignedByte = 2;
        }
        else if (info.ElementType == typeof(short))
        {
            var planes = GetPlanarShortSignedData(cubeData, info.Width, info.Height, numChannels);
            compositeImage = compositor.Compose(planes, planes[0].Length / 2);
            // 2 bytes per pixel, using uint16
            elementsPerUnsignedByte = 2;
        }
        else
        {
            var planes = GetPlanarByteData(cubeData, info.Width, info.Height, numChannels);
            // 1 byte per pixel, using uint8
            compositeImage = compositor.Compose(planes, planes[0].Length / elementsPerUnsignedByte);
        }
        

        Cyvirel.ImageMath.General.SwapRedAndBlue(ref compositeImage);
        byte[,,] compositeImage3D = new byte[info.Height, info.Width, 3];
        // BlockCopy copies compositeImage.Length bytes. The composite must therefore fit
        // Height×Width×3 bytes, or BlockCopy throws ArgumentException.
        Buffer.BlockCopy(compositeImage, 0, compositeImage3D, 0, compositeImage.Length);

        float[,,] compositeImageAsFloat = null;
        Cyvirel.ImageMath.General.ToFloat(ref compositeImageAsFloat, compositeImage3D);

        return compositeImageAsFloat;
    }

    private List<byte[]> GetPlanarByteData(FieldVan data, uint width, uint height, int numChannels)
    {
        var planes = new List<byte[]>();
        // The cube data must be byte[,,]. For any other element type the as cast yields null.
        var imageCube = data.GetCube().Data as byte[,,];
        for (int p = 0; p < numChannels; p++)
        {
            byte[,] plane = null;
            Cyvirel.ImageMath.General.ExtractPlane(ref plane, imageCube, p);
            var planeBytes = new byte[width * height];
            // Each byte plane contributes exactly width×height bytes, one per pixel.
            Buffer.BlockCopy(plane, 0, planeBytes, 0, (int)(width * height ));
            planes.Add(planeBytes);
        }
        return planes;
    }
    private List<byte[]> GetPlanarShortByteData(FieldVan data, uint width, uint height, int numChannels)
    {
        var planes = new List<byte[]>();
        var imageCube = data.GetCube().Data as ushort[,,];
        for (int p = 0; p < numChannels; p++)
        {
            ushort[,] plane = null;
            Cyvirel.ImageMath.General.ExtractPlane(ref plane, imageCube, p);
            // Each ushort element takes 2 bytes, so a 4×3 plane becomes 24 bytes.
            var planeBytes = new byte[width * height * 2];
            Buffer.BlockCopy(plane, 0, planeBytes, 0, planeBytes.Length);
            planes.Add(planeBytes);
        }
        return planes;
    }
    private List<byte[]> GetPlanarShortSignedData(FieldVan data, uint width, uint height, int numChannels)
    {
        var planes = new List<byte[]>();
        var imageCube = data.GetCube().Data as short[,,];
        for (int p = 0; p < numChannels; p++)
        {
            short[,] plane = null;
            Cyvirel.ImageMath.General.ExtractPlane(ref plane, imageCube, p);
            // Same layout as the ushort case: 2 bytes per element, copied raw, sign bits included.
            var planeBytes = new byte[width * height * 2];
            Buffer.BlockCopy(plane, 0, planeBytes, 0, planeBytes.Length);
            planes.Add(planeBytes);
        }
        return planes;
    }

    private float[,,] render(FieldVan data)
    {
        // Weights come from the rules for each cube unless they were set through RawColorWeights.
        if (!WeightsSet)
            WeightMatrix = WeightingRules.GetWeights(data);
        // This path never calls ApplyColorWeights. The weights fetched above are refreshed but not
        // applied to these cubes.
        if (GetCubeIsOvenMultiBand(data) || GetCubeIsInterferogram(data))
        {
            return RenderMultiBandCube(data);
        }
        System.Array cd = null;
        // Optical density cubes are turned into byte signal first, so they reach ApplyColorWeights
        // on its Byte path.
        if (HasOpticalDensity(data))
        {
            cd = GetCleanSnapData(data);
        }
        else
        {
            cd = ExtractRawData(data);
        }
        return ApplyColorWeights(cd, data);
    }
    private byte[,,] GetCleanSnapData(FieldVan data)
    {
        float[,,] arr = null;
        var cubeData = ExtractRawData(data);
        // Only float OD data is handled; any other element type throws NotImplementedException.
        if (cubeData.GetType().GetElementType() != typeof(float))
            throw new NotImplementedException("OD Image Data must be convertible to float");

        arr = cubeData as float[,,];
        byte[,,] output = null;
        Cyvirel.ImageMath.PixelMath.SignalFromOd(ref output, arr, 255, 1f);
        return output;
    }
    /// <summary>
    /// Dispatch to the correct type of array-rendering operation.
    /// </summary>
    protected float[,,] ApplyColorWeights(System.Array data, FieldVan file)
    {

        float[,,] output = null;
        var sc = GetCalibration(file);
        // Weights are read through RawColorWeights and scaled per column by the calibration
        // factors. The offset is negated before being passed to the dot product.
        var weights = ScaleColorWeights(RawColorWeights, sc.ScaleFactors);
        var dataType = data.GetType().GetElementType();

        // Only ushort, float and byte cubes are supported here. Others, such as short cubes
        // outside the multi-band path, throw.
        switch (Type.GetTypeCode(dataType))
        {
            case TypeCode.UInt16:
                Cyvirel.ImageMath.PixelMath.SpectralDotProduct(ref output, data as ushort[,,], -sc.Offset, weights);
                break;
            case TypeCode.Single:
                Cyvirel.ImageMath.PixelMath.SpectralDotProduct(ref output, data as float[,,], -sc.Offset, weights);
                break;
            case TypeCode.Byte:
                Cyvirel.ImageMath.PixelMath.SpectralDotProduct(ref output, data as byte[,,], -sc.Offset, weights);
                break;
            default:
                throw new NotImplementedException("Cube Path not implmented for ");
        }
        
        return output;
    }

    /// <summary>
    /// Given a file, find the current scale between cube data
    /// and the desired rendering units.
    /// </summary>
    private Cyvirel.ImageMath.LinearScaleInfo<double> GetCalibration(FieldVan file)
    {
        ICubeInfo info = file.GetCubeInfo();
        var maybe_scaling_info = info.ConversionToUnits(RenderingUnitSpace);
        // Optical density cubes, and cubes with no conversion to the chosen units, fall back to
        // NullScalerFor, sized with one entry per channel.
        if (info.OD || maybe_scaling_info is null)
        {
            return Mango.Data.LinearScaleInfoExtensions.NullScalerFor<double>(new double[(int)info.NumChannels]);
        }
        return new Cyvirel.ImageMath.LinearScaleInfo<double>(maybe_scaling_info);
    }

    /// <summary>
    /// Scale each column of the color weights by the matching spectral scale factor.
    /// </summary>
    /// <param name="weights">color weights to scale</param>
    /// <param name="scale">one scale factor per column of the weights</param>
    private double[,] ScaleColorWeights(double[,] weights, double[] scale)
    {
        // Despite the loop names, columns walks dimension 0 and rows walks dimension 1. Element
        // [i,j] becomes weights[i,j]×scale[j], so [[1,2],[3,4]] with scale [10,0.5] gives
        // [[10,1],[30,2]]. scale must hold at least as many entries as dimension 1, or indexing
        // throws.
        int rows, columns;
        var gl = weights.GetLength(0);
        var gl1 = weights.GetLength(1);
        var ll = new double[gl, gl1];
        for(columns = 0; columns < gl; columns++)
        {
            for(rows = 0; rows < gl1; rows++)
            {
                ll[columns, rows] = weights[columns, rows] * scale[rows];
            }
        }
        return ll;
    }
    #endregion

    #region Serialization

    public override void Serialize(Serializer s)
    {
        // Version comes first, then the base data, then the fields in this order. Deserialize
        // reads them in the same order.
        s.Serialize(3, nameof(Version));
        base.Serialize(s);
        s.Serialize(PixelUnits, nameof(PixelUnits));
        s.Serialize(WeightMatrix, nameof(WeightMatrix));
        s.Serialize(WeightingRules, nameof(WeightingRules));
    }
    public override void Deserialize(Serializer s)
    {
        int version = s.Deserialize<int>(nameof(Version));
        base.Deserialize(s);
        // Versions 1 to 3 are accepted; any other value throws.
        switch (version)
        {
            case 1:
                break;
            case 2:
                break;
            case 3:
                break;
            default:
                throw new ArgumentOutOfRangeException("Couldn't retrieve version information during CubeRenderer serialization.");

        }
        // PixelUnits is stored only from version 3 on. Older data leaves the current value, raw by
        // default.
        if(version > 2)
            PixelUnits = s.Deserialize<EPixelUnitType>(nameof(PixelUnits));
        if (version > 1)
            WeightMatrix = s.Deserialize<double[,]>(nameof(WeightMatrix));
        // Version 1 stored float weights, which are widened to double here.
        if (version == 1)
        {
            var rcwF = s.Deserialize<float[,]>(nameof(WeightMatrix));
            WeightMatrix = AsDoubleArray(rcwF);
        }
        // The weighting rules are read for every accepted version.
        WeightingRules = s.Deserialize<CubeWeightingBase>(nameof(WeightingRules));
    }

    /// <summary>
    /// A null input yields a null matrix; otherwise each float is converted to double.
    /// </summary>
    private double[,] AsDoubleArray(float[,] arr)
    {
        double[,] d_arr = null;
        if (arr != null)
        {
            Cyvirel.ImageMath.General.ToDouble(ref d_arr, arr);
        }
            return d_arr;
    }
    #endregion
}
