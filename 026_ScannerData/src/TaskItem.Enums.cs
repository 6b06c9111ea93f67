using System.Xml.Serialization;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Dralaren.Acquisition;

namespace Scanner.Data
{
    public enum OpalKitType
    {
        Opal9,
        Opal7Polaris,
        Opal4,
        Opal7,
        /// <summary>
        /// None sits in the middle of the list, so code must not treat it as the first or last
        /// value.
        /// </summary>
        None,
        PhenoCyclerFF,
        PhenoCyclerFFPE,
        // Names other parts call these values by.
        NOT_SET = None,
        FF = PhenoCyclerFF,
        FFPE = PhenoCyclerFFPE,
        FourColor = Opal4,
        OPAL
    }

    public enum MoveToRegionAction
    {
        None,
        DisengageCondenser,
        DisengageCondenserAndZ,
        FullCycle,
        ResetMagnification
    }

    /// <summary>
    /// These values are names of cases only; none of them holds a thickness number.
    /// </summary>
    public enum CoverslipThickness
    {
        Normal,
        Thicker,
        Zero,
        Three,
        Four,
        FlowCell,
        // Names other parts call these values by (the 1.5 coverslip is the normal one).
        Normal_150 = Normal,
        Thin15 = Normal,
        Thick = Thicker
    }

    /// <summary>
    /// Named apart from the shading AcquisitionType (AcquisitionType.cs) that the reference takers use.
    /// </summary>
    public enum ScanAcquisitionType
    {
        WholeSlide,
        MSI,
        Unknown
    }

    public enum SaturationProtectionType
    {
        None,
        NuclearOnly,
        All,
        /// <summary>
        /// EnhancedDynamicRange is listed next to the saturation protection levels.
        /// </summary>
        EnhancedDynamicRange,
        ExposureTime,
        LiveReferenceScaling,
        LiveReferenceScalingFixedExposure,
        RelativeReferenceScaling,
        ProgressiveFullWell,
        Rapid,
        // Names other parts call None by.
        NONE = None,
        Off = None,
        Disabled = None,
        NoProtection = None
    }

    public enum FLCameraGain
    {
        Normal,
        Minimum,
        // Names the hardware layer calls these by: the camera-settings gain, or the lowest gain.
        Auto = Normal,
        FromCameraSettings = Normal,
        High = Normal,
        NearUnity = Minimum,
        Gain_1 = Minimum
    }
}
