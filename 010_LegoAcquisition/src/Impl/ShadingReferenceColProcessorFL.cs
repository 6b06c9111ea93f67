/*
 * Collects flat fluorescence tiles for one spectral channel into a single preallocated ushort
 * mosaic. ProcessColumnGroup receives columns of sites, images each column at a fixed focus
 * estimate and pastes every returned tile into that mosaic. Tile size is kept twice: in stage
 * units for the base class, and in binned pixels for the mosaic. The grid index computed from the
 * first is scaled by the second. Image stays null until Finish wraps the mosaic with its extent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Tiff;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Acquisition.Impl
{
    public class ShadingReferenceColProcessorFL : ColumnProcessor
    {
        private readonly AcqResolution m_fluorResolution;
        private readonly ILegoSlideScanner ss;

        private readonly System.Drawing.Size tileSize;
        private readonly ushort[,] mosaic;
        private readonly double coverslipFocus;
        private readonly SpectralSegmentBasis m_channel;
        private MonoImageWithExtent<ushort> image;

        public ShadingReferenceColProcessorFL(ILegoSlideScanner scanner, RectangleD overviewRegion, Objective obj, SpectralSegmentBasis basis, double focusEstimate)
            : base(overviewRegion, null, ComputeTileSize(scanner, obj), StageRegionUtilities.StageMotionExtent(scanner, StageRegionType.FLUOR_SAMPLE), SizeD.Empty, 0, "ShadingReferenceColProcessor", "Collect flat fluorescence tiles.")
        {
            m_fluorResolution = new AcqResolution(obj, 10);
            ss = scanner;

            var sensor = scanner.VirtualSensorPatch;
            tileSize = sensor.Size.DivideBy(m_fluorResolution.Binning);
            coverslipFocus = focusEstimate;
            m_channel = basis;

            var mosaicSize = MosaicGrid.MultiplyBy(tileSize);
            // The mosaic is sized once for the whole grid, and every group writes into it. For
            // example, a grid 5 wide and 3 high with 512 by 512 tiles gives an array of 1536 rows
            // by 2560 columns.
            mosaic = new ushort[mosaicSize.Height, mosaicSize.Width];

            Log.TraceDebug("ShadingReferenceColProcessor memory cleaning");
            // CompactOnce makes the next blocking full collection also compact the large object
            // heap, and then the setting reverts. It is set just before the release call so that a
            // full collection made there can compact it.
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            MemUtil.ReleaseMemory();
            Log.TraceDebug("ShadingReferenceColProcessor memory cleaning done");
        }

        public MonoImageWithExtent<ushort> Image
        {
            get { return image; }
            private set { image = value; }
        }

        protected override void ProcessColumnGroup(List<ImageSite[]> columnSiteList)
        {
            ss.SetupForImagingMode(EImagingMode.im_Fluorescence);

            var emptyFrameOffset = SizeD.Empty;
            var objectiveOffset = DataUtilitiesBase.ObjectiveOffsetFromNominal(m_fluorResolution.ObjectiveName);

            var groupOffset = GroupSize * CurrentGroupIndex;
            // A readonly field cannot be passed by ref outside the constructor, so the mosaic
            // reaches Insert.Region through this local.
            var groupMosaic = mosaic;
            foreach (var golfBall in columnSiteList)
            {
                var siteList = golfBall.Select(o => o.ApplyFocusAndOffsets(coverslipFocus, objectiveOffset, emptyFrameOffset)).Select(o => o.Location);
                var xLocation = siteList.First().X;

                var stageList = siteList.Select(o => new Pair<double, double>(o.Y, o.Z)).ToList();
                // groupOffset is the overall column index, so odd columns are scanned last site
                // first, giving a back-and-forth path. Their tiles are reversed back afterwards so
                // that data[d] pairs with golfBall[d] again.
                var shouldReverse = (groupOffset % 2) != 0;
                if (shouldReverse)
                    stageList.Reverse();

                var data = ss.TakeFluorescentScanColHdr<ushort[,]>(xLocation, stageList, m_fluorResolution,
                                                        new[] { m_channel }, Rectangle.Empty,
                                                        o =>
                                                        {
                                                            ushort[,] tile = null;
                                                            General.FromNative(ref tile, o.Image, o.ImageSize);
                                                            return tile;
                                                        });
                if (shouldReverse)
                    data.Reverse();

                for (int d = 0; d < golfBall.Length; d++)
                {
                    // Site center to pixel offset: subtract half the stage tile to get the corner,
                    // subtract the mosaic origin, divide by the stage tile size to get the grid
                    // index, then scale by the pixel tile size. Example: stage tiles 400 wide,
                    // 512-pixel tiles and origin 0. A center at X 1000 gives corner 800, index 2
                    // and pixel column 1024.
                    var offset = ((((golfBall[d].Location - (TileSize / 2)).XY - MosaicExtent.Location) / TileSize).ToSize).MultiplyBy(tileSize);
                    Insert.Region(ref groupMosaic, data[d], new System.Drawing.Point(offset));
                }
                groupOffset++;
            }
        }

        protected override void Finish()
        {
            var m = new MonoImageWithExtent<ushort> { Image = mosaic, Extent = MosaicExtent };
            Image = m;
            base.Finish();
        }

        /// <summary>
        /// This is static because it is evaluated inside the base constructor call, before the
        /// instance exists. The result is Get_MPP for the objective times the unbinned sensor size.
        /// </summary>
        private static SizeD ComputeTileSize(ILegoSlideScanner scanner, Objective obj)
        {
            var sensor = scanner.VirtualSensorPatch;
            return scanner.Get_MPP(obj.Name) * sensor.Size;
        }
    }
}
