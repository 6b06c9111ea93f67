using System.Linq;
using Dralaren.Acquisition;

namespace Lego.Hardware {
    // Stage's DoMakeCurrentPositionHome, which XYZStage leaves to the concrete stage, and the
    // block of user slide regions (FL, BF and label regions of the slides) InUserSlideRegion checks.
    public partial class LegoStage {
        private static readonly StageRegionType[] s_userSlideRegionTypes =
            { StageRegionType.UserSlideFL, StageRegionType.UserSlideBF, StageRegionType.UserSlideLabel };

        private int FirstUserSlideRegionIndex => Regions.ToList().FindIndex(r => s_userSlideRegionTypes.Contains(r.Type));

        private int LastUserSlideRegionIndex => Regions.ToList().FindLastIndex(r => s_userSlideRegionTypes.Contains(r.Type));

        /// <summary>
        /// The current X and Y encoder positions become the stage origin (0, 0). Z keeps its own
        /// reference, set by MakeCurrentZPositionNominal.
        /// </summary>
        protected override void DoMakeCurrentPositionHome() {
            m_xStage.AxisController.ActualPosition = 0;
            m_yStage.AxisController.ActualPosition = 0;
        }
    }
}
