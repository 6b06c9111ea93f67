using Acapella;
using Dralaren.Acquisition;
using Mango.Data;
using Scanner.Data;

namespace Lego.Acquisition
{
    /// <summary>
    /// Brightfield focus map made by the Acapella focus script, with the same grid, error, curvature,
    /// reading-count and outlier settings as the brightfield focus maker.
    /// </summary>
    public class AcapellaFocusInfoMakerBF : AcapellaFocusInfoMaker
    {
        public AcapellaFocusInfoMakerBF(ISlideScanner scanner, AcapellaEngine engine, MonoImageWithExtent<byte> sampleMask,
            Protocol proto, AutoFocusBase.ITabulateSharpnesses sharpnessTabulator, FocusInfo focusInfo, string toFolder,
            bool promoteIslands)
            : base(sampleMask, GridSpacingMicrons(scanner, proto), MaxErrorMicrons(scanner, proto),
                   HeightMapUsesCurvature(proto), MaxReadingCount(proto), sharpnessTabulator, focusInfo,
                   EImagingMode.im_Brightfield, ConfigHelperBase.FocusOutlierCheckIndexBF,
                   ConfigHelperBase.FocusOutlierThresholdMicrons, promoteIslands)
        {
            SetupForProcessing(engine, toFolder);
        }
    }

    /// <summary>
    /// Fluorescence focus map made by the Acapella focus script, with the fluorescence outlier check
    /// index and otherwise the same settings as the fluorescence focus maker.
    /// </summary>
    public class AcapellaFocusInfoMakerFL : AcapellaFocusInfoMaker
    {
        public AcapellaFocusInfoMakerFL(ISlideScanner scanner, AcapellaEngine engine, MonoImageWithExtent<byte> sampleMask,
            Protocol proto, AutoFocusBase.ITabulateSharpnesses sharpnessTaker, FocusInfo focusInfo, string toFolder,
            bool promoteIslands)
            : base(sampleMask, GridSpacingMicrons(scanner, proto), MaxErrorMicrons(scanner, proto),
                   HeightMapUsesCurvature(proto), MaxReadingCount(proto), sharpnessTaker, focusInfo,
                   EImagingMode.im_Fluorescence, ConfigHelperBase.FocusOutlierCheckIndexFL,
                   ConfigHelperBase.FocusOutlierThresholdMicrons, promoteIslands)
        {
            SetupForProcessing(engine, toFolder);
        }
    }
}
