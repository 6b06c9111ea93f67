using System.Drawing;
using System.Linq;
using Dralaren.Acquisition;
using Lego.Data;
using Xunit;

namespace Tests
{
    public class LegoTests
    {
        [Fact]
        public void StageRegionsWithOrigins_GiveEachCarrierRegionItsTypeLimitsAndOrigin()
        {
            var regions = StageRegionDefaults.StageRegionsWithOrigins;

            // 4 FL slides, 4 BF slides, 4 labels, load point, 2 plastic references, fiducial,
            // stage leveling, 2 flow-cell slides, 2 flow-cell labels: none dropped by the pairing.
            Assert.Equal(21, regions.Count);
            for (int slot = 0; slot < 4; slot++)
            {
                Assert.Equal(StageRegionType.UserSlideFL, regions[slot].StageRegion.Type);
                Assert.Equal(StageRegionType.UserSlideBF, regions[4 + slot].StageRegion.Type);
                Assert.Equal(StageRegionType.UserSlideLabel, regions[8 + slot].StageRegion.Type);
                Assert.Equal(new Point(27500 + 30000 * slot, 10700), regions[slot].RegionStageOrigin);
                Assert.Equal(regions[slot].RegionStageOrigin, regions[4 + slot].RegionStageOrigin);
                Assert.Equal(new Rectangle(-1500, 17250, 28000, 54000), regions[slot].StageRegion.UserLimits);
            }

            var fiducial = regions.Single(r => r.StageRegion.Type == StageRegionType.AlignmentFiducialReflectiveRegion);
            Assert.Equal(StageRegionDefaults.AlignmentFiducialNominalOrigin, fiducial.RegionStageOrigin);
            Assert.Equal(new Rectangle(-1815, -1815, 3630, 3630), fiducial.StageRegion.UserLimits);

            var flowCellLabels = regions.Where(r => r.StageRegion.Type == StageRegionType.FlowCellLabel).ToList();
            Assert.Equal(new[] { new Point(55000, 10700), new Point(115000, 10700) }, flowCellLabels.Select(r => r.RegionStageOrigin));
            Assert.All(flowCellLabels, r => Assert.Equal(new Rectangle(5500, 10500, 18000, 3000), r.StageRegion.UserLimits));
        }
    }
}
