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
        PhenoCyclerFFPE
    }

    public enum MoveToRegionAction
    {
        None,
        DisengageCondenser,
        DisengageCondenserAndZ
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
        FlowCell
    }

    public enum AcquisitionType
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
        EnhancedDynamicRange
    }

    public enum FLCameraGain
    {
        Normal,
        Minimum
    }
}
