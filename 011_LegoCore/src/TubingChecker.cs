using Lego.Acquisition;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Core
{
    public class TubingChecker : ITubingChecker
    {
        private ILegoSlideScanner legoScanner;

        public TubingChecker(ILegoSlideScanner scanner)
        {
            legoScanner = scanner;
        }

        public void MoveToCheckLocation()
        {
            this.legoScanner.SetObjectiveFilterAndLctfTruck("Brightfield", this.legoScanner.ScopeInfo.BrightfieldFilter, TunableFilterPosition.BF1);

            int reg = StageRegionUtilities.IndexOfFirstRegion(legoScanner, StageRegionType.TubingFreeCheckLimit);
            var region = legoScanner.StageInfo.Regions[reg];
            // Left edge is the travel position; Y is the region's vertical center.
            int x = region.UserLimits.Left; // Using left as travel position for determining if points are free.
            int y = FenteRia.DrawingUtil.Center(region.UserLimits).Y;

            // First move the scanner to the center of the region.
            // Once the scanner is in the known region, the move to the check point should be safe.
            legoScanner.MoveToRegionCenter(reg);
            legoScanner.MoveToXYZ(new FenteRia.PointD_3D(x, y, 0));
        }
    }
}
