using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Cyvirel.ClassifierData;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>An image cube: Data is laid out [x, y, layer].</summary>
    public interface ICube : IMangoSerializable
    {
        Array Data { get; }
        ICubeInfo Info { get; }
        float[] GetSignalsAt(Point xy);
    }

    /// <summary>Metadata of a single image.</summary>
    public interface IImageInfo
    {
        Size ImageSize { get; }
        uint Width { get; }
        uint Height { get; }
        uint NumChannels { get; }
        ResampleSettings PostSampling { get; }
        string Path { get; }
        string Filename { get; }
        string Name { get; }
        bool OD { get; }
        EImagingMode ImagingMode { get; }
        Type ElementType { get; }
        int SizeOfElement { get; }
        CameraSettings CameraSettings { get; }
        EPixelUnitType NativePixelUnits { get; }
        UnitConversionTable ScalingInfoTable { get; }
        InstrumentConfiguration InstrumentConfiguration { get; }
        DateTime AcquiredTime { get; }
        Guid ImageID { get; }
        PointD_3D? SampleLocation { get; }
        long PixelCount { get; }
        long PixelCountWithPostSampling(ResampleSettings resampling);
        ILinearScaleInfo<double> ConversionToUnits(EPixelUnitType toType);
    }

    /// <summary>Metadata of an image cube.</summary>
    public interface ICubeInfo : IImageInfo, IMangoSerializable
    {
        IEnumerable<SpectralSegmentBasis> SpectralSegments { get; }
        EImageFormat ImageFormat { get; }
        Dictionary<string, SizeD> WedgeCorrection { get; set; }
        string ParentSlideBarCodeText { get; }
        bool MissingMetaData { get; }
    }

    /// <summary>Metadata of a multi-band (e.g. slide scan) cube.</summary>
    public interface IMultiBandCubeInfo : ICubeInfo
    {
        BandProperties BandInfo { get; }
        Dictionary<string, Color> ColorTable { get; }
        UnmixedScanProperties UnmixedScanProperties { get; }
    }

    /// <summary>Metadata of an image taken through one filter.</summary>
    public interface IFilteredImageInfo<T> : IImageInfo where T : IMangoSerializable
    {
        T ImagingFilter { get; }
        float ExposureMs { get; }
    }

    /// <summary>A source that loads a cube (lazily) under given load settings.</summary>
    public interface ICubeSource : IMangoSerializable
    {
        ICube Cube { get; }
        ICube RawCube { get; }
        ICubeInfo CubeInfo { get; }
        ImageLoadSettings Settings { get; set; }
        bool SerializeSourceOnly { set; }
        ICubeSource CloneWithNewFilename(string fileName, ICubeSource cubeSource);
    }

    /// <summary>One unmixed component plane.</summary>
    public interface IComponentImage
    {
        string Name { get; }
        float[,] Image { get; }
        SpectralLibraryElement SpectralLibraryElement { get; }
        EPixelUnitType NativePixelUnits { get; }
        float GetValueAt(Point p);
    }

    /// <summary>Something whose pixel values can be converted to other units.</summary>
    public interface IConvertiblePixelUnits
    {
        EPixelUnitType NativePixelUnits { get; }
        ILinearScaleInfo<double> ConversionToUnits(EPixelUnitType toUnits);
    }

    /// <summary>Rules that turn cube layers into RGB weights.</summary>
    public interface ICubeWeightingRules
    {
        double[,] GetWeights<T>(IEnumerable<T> segments, EImagingMode mode, EImageFormat format, bool isOD) where T : SpectralSegmentBasis;
        double[,] GetWeights(FieldVan van);
    }

    /// <summary>Rules that decide how a cube is unmixed and into which units.</summary>
    public interface IUnmixBehaviorRules
    {
        bool AllowNegativeComponents { get; }
        UnitConversionTable GetUnitConversionTable(SpectralLibraryElement libraryElement, ICubeInfo cubeInfo, EPixelUnitType unmixUnits, EPixelUnitType resultUnits, IEnumerable<EPixelUnitType> toUnits);
        void GetUnmixScalingInfo(AbstractSpectralLibrary library, ICubeInfo cubeInfo, EPixelUnitType resultUnit, out EPixelUnitType unmixUnit, out LinearScaleInfo<double>[] spectrumToUnmixScaling, out LinearScaleInfo<double> cubeToUnmixScaling);
        double[] GetErrorWeighting(ICubeInfo info);
        bool CanUnmixToUnits(AbstractSpectralLibrary library, ICubeInfo cubeInfo, EPixelUnitType targetUnit, out string whyNot);
    }

    public interface IHaveNewsAndDetails
    {
        event Action<string> NewsEvent;
        event Action<string> StatusDetailsEvent;
    }

    public interface IHaveTaskDescription
    {
        string TaskName { get; }
        string TaskDescription { get; }
    }

    public interface IHaveProgressEvents
    {
        event Action<object, ProgressEventArgs> ProgressEvent;
    }

    /// <summary>A runnable instrument task.</summary>
    public interface IInstrumentTask : IHaveNewsAndDetails
    {
        InstrumentTaskType TaskType { get; }
        double EstimatedRunTimeSec { get; }
        void Process(CancellationToken token);
    }

    public interface IInstrumentTaskWithProgress : IInstrumentTask, IHaveProgressEvents
    {
        void Process(CancellationToken cancelToken, int allottedProgress = 0);
    }

    /// <summary>Classifies a whole slide with an external analysis algorithm.</summary>
    public interface IInformSlideClassifier : IHaveNewsAndDetails, IHaveProgressEvents, IDisposable
    {
        ClassInfoList ClassInfo { get; }
        bool HasData { get; }
        byte[,] Classmap { get; }
        MonoImageWithExtent<byte> ClassmapWithExtent { get; }
        bool PreflightAlgorithm(string algorithmFileName, string slideFileName);
        bool Classify(string algorithmFileName, string slideFileName);
        void Reset();
    }

    public interface INamedRegionType
    {
        string TypeName { get; }
    }

    public interface IAnnotationCollection
    {
        IEnumerable<AnnotationBase> Visit();
    }

    public interface ITurretObject
    {
        string IDString { get; }
    }

    public interface IInstrumentResponsivity
    {
    }

    public interface IFieldReviewInfoTable
    {
        IEnumerable<Field> Fields { get; }
        void SetSelection(Field field, bool selected);
    }

    public interface IHasFields
    {
        IEnumerable<Field> Fields { get; }
    }

    public interface IHasHighlighted
    {
        Field Highlighted { get; }
        void SetHighlighted(Field field);
        event Action<object, Field> HighlightChangedEvent;
    }
}
