using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Scanner.Data;

namespace Scanner.Acquisition
{
    /// <summary>
    /// Class that processes an overview row to determine scan bounds.
    /// </summary>
    /// <typeparam name="ScannerType">The type of VSIL class we are using.</typeparam>
    public class OverviewRowProcessorFL<ScannerType> : RowProcessor where ScannerType : IVectorizedSlideScanner
    {
        #region Members

        /// <summary>
        /// Information from the previous focusing pass, which defines the focus map that
        /// will be used in the extent sweep.
        /// </summary>
        private readonly FocusInfo m_focusInfo;

        /// <summary>
        /// The scanner that we are using for acquisition.
        /// </summary>
        private readonly ScannerType m_scanner;

        /// <summary>
        /// The segment to use for the overview image.
        /// </summary>
        private readonly ExcitedFilterPair m_segment;

        /// <summary>
        /// The requested exposure time.
        /// </summary>
        private readonly float m_exposureTime;

        /// <summary>
        /// Helper class that can produce averages of the images that come from the FL scanner.
        /// </summary>
        private readonly FlyingStripAverager m_averager;

        /// <summary>
        /// Acquisition basis information.
        /// </summary>
        private readonly AcqResolution m_acqRes;

        /// <summary>
        /// The style of binning to use for the acquisition.
        /// </summary>
        private readonly FLOverviewBinningStyle m_binningStyle;

        /// <summary>
        /// The summarizing mosaic of all of the images that were collected.
        /// </summary>
        private ushort[,] m_summarizingMosaic;

        /// <summary>
        /// Holds the direction in which the scan path should go.
        /// </summary>
        private bool m_over;

        #endregion

        private static string GetOverviewObjectiveName()
        {
            return DataUtilitiesBase.FLOverviewObjectiveName;
        }

        /// <summary>
        /// Sets up the row grid over the coverslip mask with the overview objective's field as tile,
        /// and a mosaic of ten-times binned rows, one row of pixels band per grid row.
        /// </summary>
        public OverviewRowProcessorFL(ScannerType scanner, MonoImageWithExtent<byte> coverslipMask, SpectralSegmentBasis segment,
            FocusInfo focusInfo, FLOverviewBinningStyle binningStyle)
            : base(coverslipMask.Extent, coverslipMask.Image, scanner.GetUsableFieldSize(GetOverviewObjectiveName()),
                  new RectangleD(scanner.StageInfo.RegionMotionLimits),
                  DataUtilitiesBase.ObjectiveOffsetFromNominal(GetOverviewObjectiveName()).SizeD, 0,
                  "Overview Row Processor", "Acquires the FL overview rows")
        {
            m_scanner = scanner;
            m_focusInfo = focusInfo;
            m_segment = segment.ExcitedFilterPair;
            m_exposureTime = segment.Exposure[0];
            m_binningStyle = binningStyle;
            string objectiveName = GetOverviewObjectiveName();
            m_acqRes = new AcqResolution(objectiveName, scanner.ScopeInfo.GetObjectiveByName(objectiveName).NominalMag, 1);
            m_over = true;
            // Each grid row gives one band of the mosaic, as high as a binned image and as wide
            // as the mosaic extent in binned pixels.
            SummarySize = new Size((int)(MosaicExtent.Width / MicronSize.Width), scanner.VirtualSensorPatch.Height / 10);
            m_summarizingMosaic = new ushort[MosaicGrid.Height * SummarySize.Height, SummarySize.Width];
            m_averager = new FlyingStripAverager(new Size(SummarySize.Width, SummarySize.Height), MosaicExtent.Left, MicronSize.Width, byte.MaxValue);
        }

        #region Properties

        /// <summary>
        /// Get the vertical size of the footprint of an individual image.
        /// </summary>
        private Size SummarySize { get; set; }

        /// <summary>
        /// Get the size of a ten-times binned pixel in microns.
        /// </summary>
        private SizeD MicronSize
        {
            get
            {
                ScannerType scanner = m_scanner;
                // Overview pixels are binned ten to one in each axis, so a 0.5 µm sensor pixel
                // becomes a 5 µm overview pixel.
                return scanner.Get_MPP(m_acqRes.ObjectiveName) * 10d;
            }
        }

        /// <summary>
        ///  Get the mosaic.
        /// </summary>
        public ushort[,] Mosaic
        {
            get { return m_summarizingMosaic; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Process a row group.
        /// </summary>
        /// <param name="group">The row group to process.</param>
        protected override void ProcessRowGroup(List<ImageSite[]> group)
        {

            // Cancel if requested
            CancelIfRequested();

            // Send out a progress event.
            FireProgressEvent(this, GetScaledProgressEventArgs(CurrentGroupIndex + 1, NumberOfGroups));

            // Figure out where we'll start our summary index at.
            int summaryRow = GroupSize * CurrentGroupIndex;

            // Figure out the segment ID to use.
            string segmentID = m_segment.FilterPair.IDString;

            // Take a small serpentine tour over the group positions.
            SizeD wedgeShift = DataUtilitiesBase.WedgeOffsetMicrons(m_scanner, segmentID, m_acqRes.ObjectiveName) ?? SizeD.Empty;
            // Rows go one after another, and the averager is cleared before each strip so frames
            // from one row never mix into the next.
            foreach (ImageSite[] row in group)
            {
                // Cancel if requested
                CancelIfRequested();

                // Skim off the first position to display.
                Log.TraceInformation("Taking images for overview row; y={0}", row.First().Location.Y);

                // Make sure we are ready to accumulate.
                m_averager.Clear();

                // Apply corrections.
                ImageSite[] sites = DataUtilitiesBase.ApplyFocusAndOffsetCorrections(m_scanner, row, m_focusInfo, 
                                                                        m_acqRes.ObjectiveName,
                                                                        EImagingMode.im_Fluorescence,
                                                                        m_segment.IDString, wedgeShift);

                // Get the end-points.
                IEnumerable<Pair<double, double>> positionIterator = sites.Select(s => new Pair<double, double>(s.Location.X, s.Location.Z));
                // Assumes every row has at least one site; an empty row would throw here.
                PointD_3D firstImageSite = sites[0].Location;
                PointD_3D stopAtImageSite = sites.Last().Location;

                // Choose a direction
                PointD_3D initialSite = m_over ? firstImageSite : stopAtImageSite;
                // The strip runs from initialSite towards initialX. The two swap on alternate
                // rows, giving a serpentine path without a return move.
                double initialX = m_over ? stopAtImageSite.X : firstImageSite.X;

                // Take a small strip.
                m_scanner.TakeFLStrip<StripImagePipelineInfo>(initialSite, initialX, m_segment, 0.9, m_exposureTime, m_acqRes,
                                        positionIterator.ToList(), FilterImage, TheTrashCan);

                // Insert the average into the mosaic.
                Insert.Region(ref m_summarizingMosaic, m_averager.TakeAverage(), new Point(0, summaryRow * SummarySize.Height));
                // The Y offset in the mosaic is the row index times the binned image height.
                ++summaryRow;
                // Direction flips after every row and carries over between groups, because m_over
                // is a field.
                m_over = !m_over;
            }
        }

        private StripImagePipelineInfo FilterImage(StripImagePipelineInfo info)
        {
            // Bin into ten micron pixels via either the hard LL method or the flying strip method; I don't expect
            // there to be a huge difference, but it is possible that the subsampling speckle introduced
            // by the flying strip method may not be optimal.
            if (m_binningStyle == FLOverviewBinningStyle.SubsampleBinning)
            {
                // Subsample binning keeps unnormalized sums, while the other branch normalizes.
                // Pixel scales differ between the two styles.
                Cyvirel.ImageMath.Extent.BinWordInPlaceUnnormalized(info.Image, info.ImageSize,
                                                        new Rectangle(Point.Empty, info.ImageSize), 10);
            }
            else
            {
                Cyvirel.ImageMath.Extent.BinWordInPlace(info.Image, info.ImageSize,
                                                        new Rectangle(Point.Empty, info.ImageSize), 10);
            }
            // The size is divided by ten to match the binning above. Leftover pixels beyond a
            // multiple of ten are dropped by integer division.
            info.ImageSize = info.ImageSize.DivideBy(10);
            // Frames are placed by their sample-extent left edge, so overlapping frames average
            // into the same columns.
            m_averager.AddFrame(info.Image, info.ImageSize, info.SampleExtent.Left);
            return info;
        }

        /// <summary>
        /// Passed as the discard callback: a dropped strip clears everything gathered so far for
        /// the current row.
        /// </summary>
        private void TheTrashCan()
        {
            m_averager.Clear();
        }

        #endregion
    }
}
