/*
 * Builds two overviews per column group: a single-plane ushort flow-cell map and an RGB mosaic.
 * Each site is captured as a brightfield cube and captured again after a Z shift. The binned
 * absolute difference between the two cubes, summed across planes, gives the flow tile. The first
 * cube, rendered to colour and resampled, gives the RGB tile. Columns are captured in alternating
 * directions. Flow tiles are placed by tile index scaled by m_ffWidth, while RGB tiles are packed
 * into a grid by column and position within the column.
 */
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Lego.Acquisition;

namespace Lego.Acquisition.Impl
{
    public partial class OverviewFlowCellColumnProcessor : ColumnProcessor
    {
        public ushort[,] FlowCellOverview => m_flowOverview;
        public byte[,,] RgbOverview => m_rgbOverview;

        protected override void ProcessColumnGroup(List<ImageSite[]> colSiteList)
        {
            m_scanner.SetupForImagingMode(EImagingMode.im_Brightfield);
            SizeD surfaceOffset = SizeD.Empty;
            var nominalOffset = DataUtilitiesBase.ObjectiveOffsetFromNominal(m_resolution.ObjectiveName);
            ushort[,,] crop = null;
            ushort[,,] correction = null;
            byte[,,] correctedCrop = null;

            ushort[,] flowOverview = m_flowOverview;
            byte[,,] rgbOverview = m_rgbOverview;
            int rowStart = GroupSize * CurrentGroupIndex;

            foreach (var colSites in colSiteList)
            {
                CancelIfRequested();
                var results = colSites
                    .Select(site => site.ApplyFocusAndOffsets(m_focusInfo.GetFocusEstimate(site.Location).Z, nominalOffset, surfaceOffset))
                    .Select(site => site.Location)
                    .ToList();
                // Odd columns are captured in reverse for serpentine travel.
                bool backwards = rowStart % 2 != 0;
                if (backwards)
                    results.Reverse();
                // ProcessTile moves the stage and captures for each site in acquisition order. The
                // results are reversed back afterwards so that combined[ii] matches colSites[ii].
                var combined = results.Select(o => ProcessTile(o, crop, correction, correctedCrop)).ToList();
                if (backwards)
                    combined.Reverse();

                for (int ii = 0; ii < colSites.Length; ii++)
                {
                    // Flow tiles are placed the same way as the BF overview: tile corner offset
                    // from the mosaic origin divided by TileSize, times m_ffWidth.
                    Size position = DrawingUtil.MultiplyBy((((colSites[ii].Location - TileSize / 2).XY - MosaicExtent.Location) / TileSize).ToSize, m_ffWidth);
                    Insert.Region(ref flowOverview, combined[ii].Item1, new Point(position));
                }
                // All RGB tiles are treated as having the size of the first one in the column.
                Size size = ArrayUtil.Size(combined[0].Item2);
                for (int ii = 0; ii < colSites.Length; ii++)
                {
                    // The column index sets x and the site index within the column sets y. For
                    // example, with 60x40 tiles, rowStart 2 and ii 3, the tile goes at (120, 120).
                    Size position = DrawingUtil.MultiplyBy(size, new Size(rowStart, ii));
                    Insert.Region(ref rgbOverview, combined[ii].Item2, new Point(position));
                }
                rowStart++;
            }
        }

        private (ushort[,], byte[,,]) ProcessTile(PointD_3D site, ushort[,,] crop, ushort[,,] corrcorr, byte[,,] correctedCrop)
        {
            var cubes = m_scanner.TakeBFCubes(new List<PointD_3D> { site }, m_resolution.ObjectiveName,
                        m_bfSpectralModel, Rectangle.Empty, 1, false).First();
            // Same XY as the site, with Z shifted by m_flowCellDarkfieldOffset.
            PointD_3D darkfieldSite = site + new SizeD_3D(0, 0, m_flowCellDarkfieldOffset);
            m_scanner.MoveToXYZ(darkfieldSite);
            // The first cube is binned by m_resolution.Binning with MEAN8 averaging, so it matches
            // the second cube's binning before subtraction.
            Extent.ReSample(ref crop, cubes.Data as ushort[,,], m_resolution.Binning, RESAMPLETYPES.MEAN8);

            byte[,,] image = null;
            // The unbinned first cube is rendered to colour, with 240 passed to RenderColorImage,
            // then resampled to m_flowResizeTarget for the RGB tile.
            m_scanner.BrightfieldReferenceStore.RenderColorImage(cubes, ref correctedCrop, 240);
            Extent.ReSample(ref image, correctedCrop, m_flowResizeTarget, RESAMPLETYPES.BicubicSharp);

            var corrCube = m_scanner.TakeBFCubes(new List<PointD_3D> { darkfieldSite }, m_resolution.ObjectiveName,
                m_bfSpectralModel, Rectangle.Empty, 1, false).First();
            Extent.ReSample(ref corrcorr, corrCube.Data as ushort[,,], m_resolution.Binning, RESAMPLETYPES.MEAN8);
            // Writes the per-pixel absolute difference between the shifted and original binned
            // cubes into corrcorr, clamped to the full ushort range.
            Combine.AbsDifference(ref corrcorr, corrcorr, crop, 0, 65535);
            ushort[,] flow = null;
            // Collapses the difference cube's planes into one 2D flow tile by summing them.
            PixelMath.SummedPlanes(ref flow, corrcorr);
            return (flow, image);
        }

        private static SizeD ComputeTileSize(ILegoSlideScanner scanner)
        {
            // The tile size is the Get_MPP scale multiplied by the virtual sensor patch size.
            var mpp = scanner.Get_MPP(StringTable.aw(-24843822));
            Rectangle sensor = scanner.VirtualSensorPatch;
            return mpp * sensor.Size;
        }

        private readonly AcqResolution m_resolution;
        private readonly ILegoSlideScanner m_scanner;
        private readonly Size m_ffWidth;
        private readonly ushort[,] m_flowOverview;
        private readonly byte[,,] m_rgbOverview;
        private readonly FocusInfo m_focusInfo;
        private readonly byte m_flowResizeTarget;
        private readonly double m_flowCellDarkfieldOffset;
        private readonly SpectralSegmentBasis m_bfSpectralModel;
    }
}
