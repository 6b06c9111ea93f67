using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using System.Drawing;

namespace Lego.Acquisition.Impl
{
    public partial class OverviewColumnProcessorBF
    {
        /// <summary>
        /// Covers <paramref name="region"/> with 4x tiles (binning 10), kept inside the motion extent of
        /// <paramref name="slideType"/>; the overview holds one binned tile per grid cell.
        /// </summary>
        public OverviewColumnProcessorBF(ILegoSlideScanner scanner, RectangleD region, StageRegionType slideType, FocusInfo focusInfo)
            : base(region, null, ComputeTileSize(scanner), StageRegionUtilities.StageMotionExtent(scanner, slideType), SizeD.Empty, 0,
                   "OverviewColumnProcessorBF", "Brightfield overview")
        {
            m_scanner = scanner;
            m_focusInfo = focusInfo;
            m_resolution = MakeResolution(scanner);
            m_bfWidth = scanner.VirtualSensorPatch.Size.DivideBy(m_resolution.Binning);
            Size mosaicSize = MosaicGrid.MultiplyBy(m_bfWidth);
            m_overview = new byte[mosaicSize.Height, mosaicSize.Width, 3];
        }
    }
}
