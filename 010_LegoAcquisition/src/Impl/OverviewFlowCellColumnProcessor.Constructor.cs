using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using System.Drawing;

namespace Lego.Acquisition.Impl
{
    public partial class OverviewFlowCellColumnProcessor
    {
        /// <summary>
        /// Covers <paramref name="region"/> with 4x tiles, kept inside the motion extent of <paramref name="slideType"/>.
        /// The flow overview holds one tile binned by <paramref name="flowCellOverviewBinning"/> per grid cell, the RGB
        /// overview one rendered tile reduced by <paramref name="rgbBinning"/>; the darkfield cube is taken
        /// <paramref name="darkfieldOffsetMicrons"/> above the focus.
        /// </summary>
        public OverviewFlowCellColumnProcessor(ILegoSlideScanner scanner, RectangleD region, StageRegionType slideType, FocusInfo focusInfo,
            double darkfieldOffsetMicrons, string description, byte flowCellOverviewBinning, byte rgbBinning)
            : base(region, null, ComputeTileSize(scanner), StageRegionUtilities.StageMotionExtent(scanner, slideType), SizeD.Empty, 0,
                   "OverviewFlowCellColumnProcessor", description)
        {
            m_scanner = scanner;
            m_focusInfo = focusInfo;
            m_flowCellDarkfieldOffset = darkfieldOffsetMicrons;
            m_resolution = new AcqResolution(scanner.Get4xObjective(), flowCellOverviewBinning);
            m_flowResizeTarget = rgbBinning;
            m_bfSpectralModel = scanner.RgbBand();
            Size patch = scanner.VirtualSensorPatch.Size;
            m_ffWidth = patch.DivideBy(flowCellOverviewBinning);
            Size flowSize = MosaicGrid.MultiplyBy(m_ffWidth);
            m_flowOverview = new ushort[flowSize.Height, flowSize.Width];
            Size rgbSize = MosaicGrid.MultiplyBy(patch.DivideBy(rgbBinning));
            m_rgbOverview = new byte[rgbSize.Height, rgbSize.Width, 3];
        }
    }
}
