using System;

namespace Mango.Data
{
    // Numeric values: .im3 archives store several of these enums as ints (ArchiveReadCube casts
    // them back), and the serializer writes them by name. A missing archive entry reads as -1
    // (0 for SensorType), which is Unknown here.

    /// <summary>Units of pixel values. The low five bits are the base unit; pu_Peak and pu_Total
    /// are weight bits above them (see PixelUnitHelpers).</summary>
    public enum EPixelUnitType
    {
        pu_Raw = 0,
        pu_DarkMeanSubtract = 1,
        pu_OpticalDensity = 2,
        pu_NormalizedCounts = 3,
        pu_Photons = 4,
        pu_ScaledPhotons = 5,
        pu_Radiance = 6,
        pu_MultiBandCounts = 7,

        pu_Peak = 0x20,
        pu_Total = 0x40,

        pu_DarkMeanSubtractPeak = pu_DarkMeanSubtract | pu_Peak,
        pu_DarkMeanSubtractTotal = pu_DarkMeanSubtract | pu_Total,
        pu_OpticalDensityPeak = pu_OpticalDensity | pu_Peak,
        pu_NormalizedCountsPeak = pu_NormalizedCounts | pu_Peak,
        pu_NormalizedCountsTotal = pu_NormalizedCounts | pu_Total,
    }

    /// <summary>How the sample was lit. im_Unknown must stay the default value.</summary>
    public enum EImagingMode
    {
        im_Unknown = 0,
        im_Brightfield = 1,
        im_Fluorescence = 2,
        im_OvenOpen = 3,
        FL_AND_BRIGHTFIELD = 4,
        SinglePlane = 5,
        CytAssist,
        Laser,
        Free,
        BrightFieldSingleObjective,
        MotifSpectraSingleObjective,
        White,
        Epifluorescence,
    }

    /// <summary>Kind of image data held by a cube.</summary>
    public enum EImageFormat
    {
        cft_Cube = 0,
        cft_MultiBand = 1,
        cft_RGB = 2,
        cft_Monochrome = 3,
        cft_UnmixedData = 4,
        cft_Interferogram = 5,
    }

    /// <summary>Where a cube source gets its data.</summary>
    public enum ECubeSourceType
    {
        cs_Unknown = 0,
        cs_IM3 = 1,
        cs_QPExport = 2,
        cs_QPSlideAnnotation = 3,
    }

    public enum SensorType
    {
        Unknown = 0,
        SonyICX285AL = 1,
        HamamatsuC11440 = 2,
        IMX265 = 3,
        IMX421 = 4,
        NotPresent = 5,
        MultiCAMS6100 = 6,
        MultiCAMS9000S = 7,
        BRIGHTFIELD_TRIGGERED = 8,
    }

    public enum InstrumentType
    {
        Unknown = -1,
        Unconfigured = 0,
        Nuance = 1,
        MaestroEx = 2,
        Maestro1 = 3,
        Maestro2 = 4,
        Oosight = 5,
        VariSpec = 6,
        UnconfiguredAlt = 7,
        Mantra = 8,
        Vectra = 9,
        Jenga = 10,
        Abrio = 11,
        Lego = 12,
        CodexKeyence700 = 13,
        CodexKeyence800 = 14,
        CodexLeicaDmi = 15,
        CodexZeissAxioObserver = 16,
    }

    public enum FluorescenceLampType
    {
        Unknown = -1,
        PriorLumen200 = 0,
        PriorLumen220 = 1,
        MultiBandLed = 2,
        PriorMimicLed = 3,
        SolaLed = 4,
        ColibriLed = 5,
        LedsIntensityControlled = 6,
    }

    public enum TunableFilterType
    {
        Unknown = -1,
        NotPresent = 0,
        MsiVis40FlexNoHotMirror = 1,
        MsiVis40Flex = 2,
        HyperspectralOnly = 3,
        HyperspectralAndNb = 4,
        Vectorized = 5,
    }

    public enum TunableFilterBandwidth
    {
        Unknown = -1,
        Narrow = 0,
        Wide = 1,
        Interference = 2,
        Brightfield = 3,
        Fluorescence = 4,
    }

    [Flags]
    public enum RegionChangeType
    {
        rct_RegionAdded = 1,
        rct_RegionRemoved = 2,
        rct_RegionModified = 4,
        rct_RegionFinished = 8,
    }

    public enum ReadoutSpeed
    {
        Unknown = -1,
        Normal = 0,
        High = 1,
        QualityOfService = 2,
    }

    public enum AutoExposeType
    {
        Disabled = 0,
        Enabled = 1,
        Manual = 2,
    }

    public enum StainType
    {
        Unknown = 0,
        Synthetic = 1,
    }

    public enum EndianType
    {
        little = 0,
        big = 1,
    }

    /// <summary>Kind of work an instrument task does.</summary>
    public enum InstrumentTaskType
    {
        InstrumentController,
        Processing,
        PostProcessing,
        Acquisition,
        Scan,
        Protocol,
        HardwareCommand,
        NoHardware,
        Stain,
        Immediate,
        CheckLLAutofocusPosition,
        Custom,
        Internal,
        SlideContext,
        UserDefined,
        Robotic,
        DEFAULT_INSTRUMENTTASK,
        Onetime,
        Diagnostic,
        PRIMARY,
        MAINTENANCE,
    }
}
