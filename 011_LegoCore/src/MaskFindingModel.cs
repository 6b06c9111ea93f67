/*
 * Turns a flow-cell overview image into a mask of tissue to scan, and lets the user adjust that
 * mask by hand. Assigning the overview, the sensitivity, the TMA flag or the ROI rectangles reruns
 * UpdateSampleMask. That builds SampleMask, then calls UpdateBlobLabels, which labels possible and
 * trusted tissue blobs, resets every trusted blob to selected, and rebuilds the scan mask and the
 * scan extent. Manual edits (ToggleBlobSelection, AddTrustedTissueSpot) change only the selected
 * and deselected layers and rebuild the scan mask from SampleMask, so any recompute of SampleMask
 * discards them. Those edits and RoiCollection need an overview to have been processed first.
 */
using Acapella;
using Cyvirel.ImageMath;
using FenteRia;
using Lego.Acquisition;
using Lego.UnsafeUtil;
using Mango.Data;
using Mango.Tiff;
using Dralaren.Acquisition;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;

namespace Lego.Core
{
    public class MaskFindingModel
    {
        private ILegoSlideScanner m_scanner;
        private AcapellaEngine m_engine;
        protected readonly SizeD m_tileSizeMicrons;
        protected readonly int m_sampleMaskBorderPixels;
        private MonoImageWithExtent<ushort> m_flowCellOverview;
        /// <summary>
        /// Null when no ROI rectangles are set; otherwise 1 inside every ROI and 0 elsewhere, sized
        /// to the overview.
        /// </summary>
        private MonoImageWithExtent<byte> m_roiMask;
        
        /// <summary>
        /// Level map produced by UpdateSampleMask. The scan mask is rebuilt from a copy of it, so
        /// user edits never change this image.
        /// </summary>
        public MonoImageWithExtent<byte> SampleMask;
        
        /// <summary>
        /// Trusted-blob label numbers the user has deselected. The list is cleared in
        /// UpdateBlobLabels because relabelling can give blobs new numbers.
        /// </summary>
        private List<ushort> m_deselectedLabels = new List<ushort>();
        private List<Rectangle> m_roiCollection = new List<Rectangle>();
        /// <summary>
        /// Labels of connected regions of SampleMask that pass the level-2 threshold; 0 is
        /// background. The array is indexed [row, column].
        /// </summary>
        protected ushort[,] m_trustedTissueBlobLabelIm;
        /// <summary>
        /// Labels of connected regions that pass the level-0 threshold; each trusted blob falls
        /// inside one of these.
        /// </summary>
        protected ushort[,] m_possibleTissueBlobLabelIm;
        /// <summary>
        /// Non-zero where trusted blobs are selected or spots were added; merged into the scan mask
        /// with GreaterOf.
        /// </summary>
        protected byte[,] m_selectedBlobs;
        protected byte[,] m_deselectedBlobs;
        /// <summary>
        /// Final level map handed out through SampleMaskForScan, with values clipped to 0..3.
        /// </summary>
        protected byte[,] m_scanSampleMask;
        protected byte[,] m_actualScanExtent;
        private double m_sensitivity = 1D;
        private bool m_processAsTma;
        private RgbImageWithExtent m_labelImage;
        private RgbImageWithExtent m_bfOverview;

        public MaskFindingModel(ILegoSlideScanner scanner, AcapellaEngine engine)
        {
            m_scanner = scanner;
            m_engine = engine;
            m_sampleMaskBorderPixels = ConfigHelperBase.SampleMaskBorder;
            // The usable field size of the 20x objective is read once here and later passed to
            // ScanExtentProcessor as the tile size.
            m_tileSizeMicrons = m_scanner.GetUsableFieldSize(AppResources.Instance.Objective20xHalfNA);
        }

        internal ushort[,] BlobImageForTest
        {
            get { return m_trustedTissueBlobLabelIm; }
        }

        public MonoImageWithExtent<ushort> FlowCellOverview
        {
            get { return m_flowCellOverview; }
            internal set
            {
                // Compares references, so assigning a new wrapper object always reruns the whole
                // mask pipeline, and reassigning the same object does nothing.
                if (value != m_flowCellOverview)
                {
                    m_flowCellOverview = value;
                    UpdateSampleMask();
                }
            }
        }

        public byte[,] SelectedBlobs
        {
            get { return m_selectedBlobs; }
        }

        public byte[,] DeselectedBlobs
        {
            get { return m_deselectedBlobs; }
        }

        public byte[,] ActualScanExtent
        {
            get { return m_actualScanExtent; }
        }

        public double Sensitivity
        {
            get { return m_sensitivity; }
            set
            {
                if (value != m_sensitivity)
                {
                    // Values outside 0.2 to 1 throw before the field changes, so a rejected value
                    // leaves the previous mask in place.
                    Range<double> sensitivityRange = new Range<double>(0.2, 1);
                    if (!sensitivityRange.Contains(value))
                    {
                        throw new ArgumentOutOfRangeException("value",
                            String.Format(Resources.MaskFindingModelSensitivityRange, value));
                    }

                    m_sensitivity = value;
                    UpdateSampleMask();
                }
            }
        }

        public bool ProcessAsTMA
        {
            get { return m_processAsTma; }
            set
            {
                if (value != m_processAsTma)
                {
                    m_processAsTma = value;
                    UpdateSampleMask();
                }
            }
        }

        public IEnumerable<Rectangle> RoiCollection
        {
            get { return m_roiCollection; }
            set
            {
                // The ROI mask takes its pixel size and extent from the overview, so ROIs cannot
                // be set before one exists.
                if (FlowCellOverview == null)
                {
                    throw new InvalidOperationException(Resources.MaskFindingModelNoOverview);
                }

                if (!value.SequenceEqualSafe(m_roiCollection))
                {
                    m_roiCollection.Clear();
                    // A null value just clears all ROIs, which removes the ROI mask.
                    if (value != null)
                    {
                        m_roiCollection.AddRange(value);
                    }
                    UpdateRoiMask();
                }
            }
        }

        public MonoImageWithExtent<byte> SampleMaskForScan
        {
            get
            {
                // Builds a new wrapper on each call around the live m_scanSampleMask array, with
                // the overview's extent; returns null before any overview exists.
                return m_flowCellOverview == null ? null : new MonoImageWithExtent<byte>
                {
                    Image = m_scanSampleMask,
                    Extent = m_flowCellOverview.Extent
                };
            }
        }

        public RgbImageWithExtent LabelImage
        {
            get { return m_labelImage; }
            internal set { m_labelImage = value; }
        }

        public RgbImageWithExtent BfOverview
        {
            get { return m_bfOverview; }
        }

        private void SetBfOverview(RgbImageWithExtent value)
        {
            m_bfOverview = value;
        }

        public void AcquireFlowCellOverview(int sampleIndex, CancellationToken token)
        {
            // With fake hardware, sample images are loaded from disk instead of driving the
            // scanner.
            if (ConfigHelperBase.UseFakeHardware)
            {
                LoadFakeOverview();
                return;
            }

            try
            {
                OverviewFlowCellAcquirer overviewFlowCellAcquirer =
                    new OverviewFlowCellAcquirer(m_scanner,
                        CoverslipThicknessHelper.NominalMicrons(CoverslipThickness.Normal_150),
                        StageRegionType.CoverslipWithSample,
                        StageRegionType.CoverslipWithMarks, sampleIndex, 2, 10, Lego.Data.ConfigHelper.OverviewFlowCellStepMicrons);
                overviewFlowCellAcquirer.Process(token);
                // Checked after Process, so a cancel during acquisition throws before any image is
                // stored and before the mask pipeline starts.
                ThrowIfCancelled(token);
                LabelImage = overviewFlowCellAcquirer.Label;
                SetBfOverview(overviewFlowCellAcquirer.RgbOverview);
                // Assigned last, because its setter starts the full mask pipeline.
                FlowCellOverview = new MonoImageWithExtent<ushort>()
                {
                    Image = overviewFlowCellAcquirer.FlowCellOverview.Image,
                    Extent = overviewFlowCellAcquirer.FlowCellOverview.Extent
                };
            }
            finally
            {
                // Runs on success, cancellation and failure alike, so the transmitted lamp is
                // switched off whichever way acquisition ends.
                m_scanner.SetTransLampState(LampState.Off);
            }
        }
        public void AddTrustedTissueSpot(Point site, int dotSizePixels=29)
        {
            // Only ROIs that contain the site and are at least the dot size in both dimensions
            // qualify; with none, the call does nothing.
            IEnumerable<Rectangle> containingRois = from r in m_roiCollection
                where r.Contains(site) && r.Width >= dotSizePixels && r.Height >= dotSizePixels
                select r;

            if (containingRois.Any())
            {
                // For the default of 29 the radius is 14: the single centre pixel at (14,14) is
                // inflated by 14 to grow a spot within the 29x29 square.
                byte[,] spot = new byte[dotSizePixels, dotSizePixels];
                int radius = dotSizePixels / 2;
                spot[radius, radius] = 255;

                Morphology.MaskInflate(ref spot, spot, radius);

                // Offsets by the radius so the spot's centre lands on the site. For example, site
                // (100,50) gives a location of (86,36) and a size of 29x29.
                Rectangle maskRect = new Rectangle(site - new Size(radius, radius), spot.Size());
                // Prefers an ROI that holds the whole spot; otherwise it uses the first qualifying
                // ROI and fits the rectangle to it.
                Rectangle wholeSpotRoi = (from r in containingRois
                    where r.Contains(maskRect)
                    select r).FirstOrDefault();
                Rectangle spotRoi = ((wholeSpotRoi == Rectangle.Empty) ? containingRois.First() : wholeSpotRoi);
                maskRect = maskRect.FitWithin(spotRoi);

                // The spot goes into the selected layer, so it survives the GreaterOf merge in
                // UpdateScanSampleMask but is wiped by the next UpdateBlobLabels.
                Insert.RegionToBackground(ref m_selectedBlobs, spot, maskRect.Location, 0);
                UpdateScanSampleMask();
            }
        }
        public void ToggleBlobSelection(Point site)
        {
            // Arrays are indexed [Y, X], and the site must lie inside the overview. Label 0 is
            // background and is ignored.
            ushort label = m_trustedTissueBlobLabelIm[site.Y, site.X];
            if (label != 0)
            {
                bool wasSelected = m_selectedBlobs[site.Y, site.X] > 0;
                Rectangle rectangle = Inspect.LabelBoundingRect(m_trustedTissueBlobLabelIm, label);
                ushort[,] image = null;
                // Cutting out the bounding box and keeping only pixels equal to this label leaves
                // out neighbouring blobs that reach into the box.
                Extent.ExtractRegion(ref image, m_trustedTissueBlobLabelIm, rectangle);
                byte[,] blobMask = null;
                Select.PixelValue(ref blobMask, image, label);
                // A selected blob moves to the deselected layer and its label is recorded; a
                // deselected blob moves back and its label is dropped.
                if (wasSelected)
                {
                    MoveMaskRegion(m_selectedBlobs, m_deselectedBlobs, blobMask, rectangle);
                    m_deselectedLabels.Add(label);
                }
                else
                {
                    MoveMaskRegion(m_deselectedBlobs, m_selectedBlobs, blobMask, rectangle);
                    m_deselectedLabels.Remove(label);
                }

                UpdateScanSampleMask();
                UpdateActualScanExtent();
            }
        }

        /// <summary>
        /// Clears maskImage's pixels from image inside maskRect, then writes the mask into
        /// insertSrc at the same place, so the blob ends up in only one layer.
        /// </summary>
        private static void MoveMaskRegion(byte[,] image, byte[,] insertSrc, byte[,] maskImage, Rectangle maskRect)
        {
            Combine.MaskComplementImageRegion(ref image, image, maskImage, maskRect);
            Insert.RegionToBackground(ref insertSrc, maskImage, maskRect.Location, 0);
        }

        private void UpdateSampleMask()
        {
            if (FlowCellOverview != null)
            {
                byte[,] flowcellSampleMask =
                    SampleAndCoverslipFinder.FindSampleFromFlowCellOverview(m_engine, FlowCellOverview, ProcessAsTMA, m_roiMask,
                        Sensitivity);
                // The ROI mask is passed to the finder and also merged with GreaterOf, so every
                // ROI pixel is at least 1 in SampleMask.
                if (m_roiMask != null && m_roiMask.Image != null)
                {
                    Combine.GreaterOf(ref flowcellSampleMask, flowcellSampleMask, m_roiMask.Image);
                }

                // TMA processing skips the working-map step and keeps the finder's mask as it is.
                if (!ProcessAsTMA)
                {
                    flowcellSampleMask = CreateWorkingMap(flowcellSampleMask);
                }

                SampleMask = new MonoImageWithExtent<byte>()
                {
                    Image = flowcellSampleMask,
                    Extent = FlowCellOverview.Extent
                };
                UpdateBlobLabels();
            }
        }

        private byte[,] CreateWorkingMap(byte[,] flowcellSampleMask)
        {
            return FocusMakerRegionHelper.CreateWorkingMap(flowcellSampleMask);
        }

        private void UpdateRoiMask()
        {
            // An empty collection removes the ROI mask entirely instead of producing an all-zero
            // mask.
            if (!RoiCollection.Any())
            {
                m_roiMask = null;
            }
            else
            {
                Size imageSizePixels = FlowCellOverview.ImageSizePixels;
                byte[,] roiMask = new byte[imageSizePixels.Height, imageSizePixels.Width];
                foreach (Rectangle item in RoiCollection)
                {
                    General.SetAllRegion(ref roiMask, item, (byte)1);
                }

                m_roiMask = new MonoImageWithExtent<byte>()
                {
                    Image = roiMask,
                    Extent = FlowCellOverview.Extent
                };
            }

            UpdateSampleMask();
        }

        private void UpdateBlobLabels()
        {
            byte[,] possibleTissue = null;
            Segmentation.Threshold(ref possibleTissue, SampleMask.Image, (byte)0);
            Segmentation.LabelImageWithBackground(ref m_possibleTissueBlobLabelIm, possibleTissue, (byte)0, true);
            byte[,] trustedTissue = null;
            Segmentation.Threshold(ref trustedTissue, SampleMask.Image, (byte)2);
            Segmentation.LabelImageWithBackground(ref m_trustedTissueBlobLabelIm, trustedTissue, (byte)0, true);
            // Every trusted blob starts selected, and earlier toggles and added spots are
            // discarded.
            Segmentation.Threshold(ref m_selectedBlobs, m_trustedTissueBlobLabelIm, (ushort)0);
            if (m_deselectedBlobs == null)
            {
                // Allocated on first use at the trusted label image's size, and only cleared on
                // later runs.
                m_deselectedBlobs = new byte[m_trustedTissueBlobLabelIm.Height(), m_trustedTissueBlobLabelIm.Width()];
            }
            else
            {
                General.Clear(ref m_deselectedBlobs);
            }

            m_deselectedLabels.Clear();
            UpdateScanSampleMask();
            UpdateActualScanExtent();
        }

        private void UpdateScanSampleMask()
        {
            // Starts from a fresh copy of SampleMask each time, so earlier removals are not
            // compounded.
            General.Copy(ref m_scanSampleMask, SampleMask.Image);
            Combine.GreaterOf(ref m_scanSampleMask, m_scanSampleMask, m_selectedBlobs);
            // Clipping keeps levels within 0..3; for example, a 255 spot pixel from the selected
            // layer becomes 3.
            Transform.Clip(ref m_scanSampleMask, m_scanSampleMask, (byte)0, (byte)3);
            // The blob mapping only runs when something is actually deselected.
            if (Inspect.AnyPixelsAboveThresh(m_deselectedBlobs, (byte)0))
            {
                Dictionary<ushort, List<ushort>> trustedByPossible = MapTrustedToPossibleBlobs();
                foreach (ushort key in trustedByPossible.Keys)
                {
                    List<ushort> trustedLabels = trustedByPossible[key];
                    List<ushort> deselectedTrustedLabels = (from v in trustedLabels
                        where IsDeselected(v)
                        select v).ToList();
                    // When every trusted blob inside a possible blob is deselected, the whole
                    // possible blob is removed, including its lower-level fringe. Otherwise only
                    // the deselected trusted blobs are cut out, each with a 5-pixel margin.
                    if (trustedLabels.Count == deselectedTrustedLabels.Count)
                    {
                        RemoveBlobFromScanMask(m_possibleTissueBlobLabelIm, key, false);
                        continue;
                    }

                    foreach (ushort item in deselectedTrustedLabels)
                    {
                        RemoveBlobFromScanMask(m_trustedTissueBlobLabelIm, item, true);
                    }
                }
            }

            RemoveSmallObjects();
        }

        private void RemoveSmallObjects()
        {
            byte[,] image = null;
            // Saves the pixels that pass threshold 2, keeping their levels. It then labels every
            // non-zero region, keeps only objects larger than 100, and restores the saved pixels
            // with GreaterOf, so high-level regions survive even when they are small.
            Segmentation.Threshold(ref image, m_scanSampleMask, (byte)2);
            Combine.MaskImage(ref image, m_scanSampleMask, image);
            
            uint[,] labelImage = null;
            Segmentation.LabelImageWithBackground(ref labelImage, m_scanSampleMask, (byte)0, true);
            byte[,] largeBinaryObjects = null;
            SelectObject.LargerThan(ref largeBinaryObjects, labelImage, 100);
            
            Combine.MaskImage(ref m_scanSampleMask, m_scanSampleMask, largeBinaryObjects);
            Combine.GreaterOf(ref m_scanSampleMask, m_scanSampleMask, image);
        }

        private void RemoveBlobFromScanMask(ushort[,] label, ushort labelNum, bool isTrustedTissue)
        {
            Rectangle rectangle = Inspect.LabelBoundingRect(label, labelNum);
            if (isTrustedTissue)
            {
                // The 5-pixel inflation is clipped to the image so ExtractRegion stays in bounds;
                // the blob mask is then grown by 5 to fill that margin.
                rectangle.Inflate(5, 5);
                rectangle.Intersect(label.Rectangle());
            }
            ushort[,] image = null;
            Extent.ExtractRegion(ref image, label, rectangle);
            byte[,] blobMask = null;
            Select.PixelValue(ref blobMask, image, labelNum);
            if (isTrustedTissue)
            {
                Morphology.MaskInflate(ref blobMask, blobMask, 5);
            }
            Combine.MaskComplementImageRegion(ref m_scanSampleMask, m_scanSampleMask, blobMask, rectangle);
        }

        private Dictionary<ushort, List<ushort>> MapTrustedToPossibleBlobs()
        {
            Dictionary<ushort, Rectangle> trustedBlobRects = null;
            Inspect.RegionBoundingRects(ref trustedBlobRects, m_trustedTissueBlobLabelIm);
            Dictionary<ushort, List<ushort>> trustedByPossible = new Dictionary<ushort, List<ushort>>();
            foreach (KeyValuePair<ushort, Rectangle> item in trustedBlobRects)
            {
                ushort[,] image = null;
                Extent.ExtractRegion(ref image, m_trustedTissueBlobLabelIm, item.Value);
                byte[,] blobPixels = null;
                Select.PixelValue(ref blobPixels, image, item.Key);
                // One pixel is enough because trusted pixels also pass the lower threshold, so
                // each trusted blob lies inside a single possible blob. FirstPoint is local to the
                // cut-out, hence the offset to image coordinates.
                Point point = ShapeInfo.FirstPoint(blobPixels);
                point.Offset(item.Value.Location);
                ushort possibleLabel = m_possibleTissueBlobLabelIm[point.Y, point.X];
                if (!trustedByPossible.ContainsKey(possibleLabel))
                {
                    trustedByPossible[possibleLabel] = new List<ushort>();
                }

                trustedByPossible[possibleLabel].Add(item.Key);
            }

            return trustedByPossible;
        }
        
        private bool IsDeselected(ushort label)
        {
            return m_deselectedLabels.Contains(label);
        }

        private void UpdateActualScanExtent()
        {
            // Converts the scan mask into the area that will actually be scanned, using the
            // overview extent, the tile size and the configured border.
            ScanExtentProcessor scanExtentProcessor = new ScanExtentProcessor(SampleMask.Extent, m_scanSampleMask,
                m_tileSizeMicrons, m_sampleMaskBorderPixels);
            
            m_actualScanExtent = scanExtentProcessor.ScanMask;
        }

        private void ThrowIfCancelled(CancellationToken token)
        {
            if (token.IsCancellationRequested)
            {
                throw new OperationCanceledException();
            }
        }

        private void LoadFakeOverview()
        {
            // Reads the bundled images from the application's Sample folder. The label image gets
            // an extent in pixel units starting at the origin, and assigning FlowCellOverview last
            // runs the mask pipeline.
            string text = Path.GetFullPath(Path.Combine(Path.Combine(AssemblyUtil.ApplicationLocation(), "Sample")));
            string file = Path.GetFullPath(Path.Combine(text, "CombinedTrayLabelImage.tif"));
            Support.ReadRgb<byte>(Path.GetFullPath(Path.Combine(text, "TrayNumber.tif")), out var image);
            RectangleD extent = new RectangleD(0.0, 0.0, image.Width(), image.Height());
            LabelImage = new RgbImageWithExtent
            {
                Image = image,
                Extent = extent
            };
            FlowCellOverview = SampleValidationUtils.LoadWordImageWithExtent(file);
        }
    }
}
