namespace Lego.Data
{
    using System.Collections.Generic;
    using Dralaren.Acquisition;

    public static partial class StageRegionDefaults
    {
        /// <summary>
        /// The region type of each entry of StageRegionLimits and StageUserOrigin, index for index:
        /// four FL slides, four BF slides, four labels, load point, two plastic references,
        /// alignment fiducial, stage leveling, two flow-cell slides and two flow-cell labels.
        /// The plastic references, fiducial and leveling regions carry the types their users look
        /// them up by (the fluorescence reference's artifact regions, the stage alignment steps).
        /// </summary>
        private static IEnumerable<StageRegionType> StageRegionTypes
        {
            get
            {
                return new StageRegionType[]
                {
                    StageRegionType.UserSlideFL,
                    StageRegionType.UserSlideFL,
                    StageRegionType.UserSlideFL,
                    StageRegionType.UserSlideFL,

                    StageRegionType.UserSlideBF,
                    StageRegionType.UserSlideBF,
                    StageRegionType.UserSlideBF,
                    StageRegionType.UserSlideBF,

                    StageRegionType.UserSlideLabel,
                    StageRegionType.UserSlideLabel,
                    StageRegionType.UserSlideLabel,
                    StageRegionType.UserSlideLabel,

                    StageRegionType.LoadPoint,

                    StageRegionType.OOBBottom,
                    StageRegionType.OOBTop,

                    StageRegionType.AlignmentFiducialReflectiveRegion,
                    StageRegionType.StageLevelingFiducialRegion,

                    StageRegionType.FlowCellSlide,
                    StageRegionType.FlowCellSlide,
                    StageRegionType.FlowCellLabel,
                    StageRegionType.FlowCellLabel
                };
            }
        }
    }
}
