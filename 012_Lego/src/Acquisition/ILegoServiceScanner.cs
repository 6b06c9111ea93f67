/*
 * Specifies a scanner service surface that extends ILegoSlideScanner. It adds separate X and Y
 * stage motion timeouts, single-axis absolute moves and turret positions made accessible. It also
 * adds moves to a region center by type and index, saving and replacing stage region origins, and
 * brightfield mono imaging through an epi filter.
 */
namespace Lego.Acquisition
{
    using FenteRia;
    using Scanner.Acquisition;
    using Lego.Data;
    using System.Collections.Generic;
    using System.Drawing;
    using Mango.Data;
    using Scanner.Data;
    using Dralaren.Acquisition;

    /// <summary>
    /// Defines the interface between the old legacy Lego LimeScanCmds and the new, CD code
    /// </summary>
    public interface ILegoServiceScanner : ILegoSlideScanner
    {
        int XStageMotionTimeoutMs { get; set; }
        int YStageMotionTimeoutMs { get; set; }

        void MoveToXAbsolute(double stagePositionMicrons);
        void MoveToYAbsolute(double stagePositionMicrons);
        void MakeEpiFilterAccessible(int turretPosition);
        void MakeObjectiveAccessible(int turretPosition);
        void MoveToRegionCenter(StageRegionType regionType, int index);
        void SaveStageConfiguration(string toFolder);
        /// <summary>
        /// Takes the same StageRegionWithOrigin pairing that
        /// StageRegionDefaults.StageRegionsWithOrigins builds.
        /// </summary>
        void SetRegionWithOrigins(List<StageRegionWithOrigin> origins);
        StageRegionWithOrigin GetStageRegionWithOrigin(StageRegionType regionType);
        /// <summary>
        /// The caller's projection turns each ImagePipelineInfo into the result type T.
        /// </summary>
        List<T> TakeBFMonoImagesWithEpiFilter<T>(List<PointD_3D> sites, string objectiveName,
            FilterPair filter, float wavelength, Rectangle imageRoi, byte binning,
                System.Func<ImagePipelineInfo, T> projection);
    }
}
