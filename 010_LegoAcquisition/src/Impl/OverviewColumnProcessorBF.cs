/*
 * Builds a brightfield overview mosaic one column group at a time. For each column in the group it
 * applies focus estimates and the objective offset to the sites and captures rendered brightfield
 * images. Columns are captured in alternating directions. Each image is then pasted into the
 * overview array that Image exposes, at a pixel position derived from the site's tile index.
 */
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using Lego.Acquisition;
using Lego.Data;

namespace Lego.Acquisition.Impl
{
    public partial class OverviewColumnProcessorBF : ColumnProcessor
    {
        public byte[,,] Image => m_overview;

        protected override void ProcessColumnGroup(List<ImageSite[]> colSiteList)
        {
            m_scanner.SetupForImagingMode(EImagingMode.im_Brightfield);
            SizeD surfaceOffset = SizeD.Empty;
            var nominalOffset = DataUtilitiesBase.ObjectiveOffsetFromNominal(m_resolution.ObjectiveName);

            byte[,,] overview = m_overview;
            // This is the absolute column index of the group's first column, and its parity sets
            // each column's scan direction.
            int rowStart = GroupSize * CurrentGroupIndex;

            foreach (var colSites in colSiteList)
            {
                CancelIfRequested();
                var results = colSites
                    .Select(site => site.ApplyFocusAndOffsets(m_focusInfo.GetFocusEstimate(site.Location).Z, nominalOffset, surfaceOffset))
                    .Select(site => site.Location)
                    .ToList();
                // Odd columns are captured in reverse to give serpentine stage travel. The images
                // are reversed back so that images[ii] matches colSites[ii].
                bool backwards = rowStart % 2 != 0;
                if (backwards)
                    results.Reverse();
                var images = m_scanner.TakeRenderedBFImages(results, m_resolution.ObjectiveName,
                    Lego.Data.BFCompensation.OVERVIEW_FILTER_SET, Rectangle.Empty, m_resolution.Binning);
                if (backwards)
                    images.Reverse();

                for (int ii = 0; ii < colSites.Length; ii++)
                {
                    // Subtracting half a tile gives the tile corner, and dividing its offset from
                    // the mosaic origin by TileSize gives the tile index, which is then scaled by
                    // m_bfWidth. For example, a site at 1.5 tiles past the origin lands at index
                    // 1, which is pixel offset m_bfWidth.
                    Size position = DrawingUtil.MultiplyBy((((colSites[ii].Location - TileSize / 2).XY - MosaicExtent.Location) / TileSize).ToSize, m_bfWidth);
                    Insert.Region(ref overview, images[ii], new Point(position));
                }
                rowStart++;
            }
        }

        private static AcqResolution MakeResolution(ILegoSlideScanner scanner)
        {
            // Uses the scanner's 4x objective, with 10 passed as the second AcqResolution
            // argument.
            return new AcqResolution(scanner.Get4xObjective(), 10);
        }

        private static SizeD ComputeTileSize(ILegoSlideScanner scanner)
        {
            // Tile size in stage units is the Get_MPP scale multiplied by the virtual sensor patch
            // size.
            var mpp = scanner.Get_MPP(StringTable.aw(-24843822));
            Rectangle sensor = scanner.VirtualSensorPatch;
            return mpp * sensor.Size;
        }

        private Point m_origin;
        private readonly AcqResolution m_resolution;
        private readonly ILegoSlideScanner m_scanner;
        private readonly Size m_bfWidth;
        private readonly byte[,,] m_overview;
        private readonly FocusInfo m_focusInfo;
    }
}
