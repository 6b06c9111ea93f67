/*
 * Finds candidate sites in a mosaic image where a spot-sized window lies almost entirely on
 * sample, and picks one of them at random. FindAllSites optionally masks a border, then thresholds
 * the image and cleans blobs by closing and opening. It keeps only large blobs, crops to their
 * bounding box and scans it in half-window steps, returning window centres in sample coordinates.
 * Each stage writes a diagnostic TIFF when a folder is set.
 */
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Tiff;
using Scanner.Acquisition;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

namespace Lego.Data
{
    public class ShadingSiteFinder
    {
        private int? m_randomSeedForTest;
        /// <summary>
        /// The spot window size is in microns; dividing by the mosaic pixel size turns 1250 × 1000
        /// at 4 µm per pixel into 312.5 × 250 pixels before conversion to a Size.
        /// </summary>
        private readonly SizeD MAXIMUM_SPOT_SIZE = new SizeD(1250, 1000);
        private string m_diagnosticImageFolder;

        public ShadingSiteFinder()
        {
            var shadingImageFolder = ReferenceUtils.ShadingImageFolder;
            // Each finder gets a time-stamped subfolder by default; setting DiagnosticImageFolder
            // to null or empty stops all diagnostic writes.
            DiagnosticImageFolder = Path.Combine(shadingImageFolder, "diagnosticImages", DataUtilitiesBase.DateTimeStampNoSeconds);
        }

        public string DiagnosticImageFolder { private get => m_diagnosticImageFolder; set => m_diagnosticImageFolder = value; }

        public int RandomSeedForTest { set => m_randomSeedForTest = value; }

        public List<PointD> FindAllSites(MonoImageWithExtent<ushort> mosaic)
        {
            DiagnosticImage(mosaic.Image, "originalNarrowLinear.tif");

            byte[,] mask = null;

            // Erode the expected sample rectangle by the border amount
            if (ConfigHelper.ShadingReferenceBorderInsetMm > 0)
            {
                double borderMicrons = 1000f * ConfigHelper.ShadingReferenceBorderInsetMm; // millimeters to microns
                var pixSize = mosaic.PixelSizeMicrons;
                // The width pixel size is used for both axes; a 0.5 mm inset at 4 µm per pixel
                // removes 125 pixels from each side.
                int borderPixels = (int)(borderMicrons / pixSize.Width);

                var inset = new Rectangle(Point.Empty, mosaic.ImageSizePixels);
                inset.Inflate(-borderPixels, -borderPixels);
                var keepMask = new byte[inset.Height, inset.Width];
                General.SetAll(ref keepMask, byte.MaxValue);

                var imageSize = mosaic.ImageSizePixels;
                // The mask is 255 inside the inset and 0 in the border, and it is kept so the
                // threshold below is computed only over the inset region.
                mask = new byte[imageSize.Height, imageSize.Width];
                Insert.Region(ref mask, keepMask, inset.Location);
                ushort[,] image = mosaic.Image;
                Combine.MaskImage(ref image, image, mask);
            }

            // Find an threshold that will separate backgound from acutal sample in this image
            ushort splitLevel = mask != null ? Inspect.OptimumThresholdMask(mosaic.Image, mask, THRESHOLDTYPE.Optimal)
                : Inspect.OptimumThreshold(mosaic.Image, THRESHOLDTYPE.Optimal);
            byte[,] splitMask = null;
            Segmentation.Threshold(ref splitMask, mosaic.Image, splitLevel);
            DiagnosticImage(splitMask, "original.tif");

            var maxSizePix = MAXIMUM_SPOT_SIZE / mosaic.PixelSizeMicrons;
            var maximumSpotSizePixels = maxSizePix.ToSize;

            // Find blobs in the image, in effect finding all candidate spot locations
            byte[,] blobMask = null;
            Morphology.Close(ref blobMask, splitMask, 15); // Weld closely spaced blobs into one blob
            DiagnosticImage(blobMask, "close.tif");

            // Remove isolated pixels to prevent spots becoming very large as a result of bridging.
            var openRadiusMicrons = ConfigHelper.ShadingReferenceOpenMm; // millimeters to microns
            // ShadingReferenceOpenMm times 1000 divided by the pixel width gives the radius in
            // pixels; 0.1 at 4 µm per pixel gives 25.
            var structRadiusPixels = (int)(1000 * openRadiusMicrons / mosaic.PixelSizeMicrons.Width);
            Morphology.Open(ref blobMask, blobMask, structRadiusPixels);
            DiagnosticImage(blobMask, "open.tif");

            // Label blobs. labelImage is set to 1 where selected==1, 2 where selected==2, etc
            ushort[,] labelImage = null;
            Segmentation.LabelImageWithBackground(ref labelImage, blobMask, 0, true);

            // extract sizes of distinct regions in labelImage
            Dictionary<ushort, int> sizes = null;
            // Blobs must cover at least four spot windows; a 312 × 250 window of 78,000 pixels
            // gives a minimum of 312,000 pixels.
            var minimumAreaPixels = FenteRia.DrawingUtil.Area(maximumSpotSizePixels) * 4;
            Inspect.RegionSizes(ref sizes, labelImage, true);
            // changes blobMask to only blobs with an area of at least minimumAreaPixels pixels
            Select.PixelIndexRange(ref blobMask, labelImage, sizes, minimumAreaPixels, int.MaxValue);
            DiagnosticImage(blobMask, "trimmedCandidates.tif");

            // Keeps thresholded pixels only inside surviving blobs, so gaps filled by the closing
            // step do not count as sample in the window test.
            Combine.MaskImage(ref splitMask, splitMask, blobMask);
            DiagnosticImage(splitMask, "final.tif");

            // Extract the actual sample region of interest
            var roi = Inspect.BoundingRect(blobMask);
            Extent.ExtractRegion(ref splitMask, splitMask, roi);

            // Get the physical extent of the roi
            PointD sampleMapping = mosaic.MapToSample(roi.Location);
            SizeD sizeInSampleCoordinates = mosaic.PixelSizeMicrons * roi.Size;

            MonoImageWithExtent<byte> regionOfInterest = new MonoImageWithExtent<byte>
            {
                Image = splitMask,
                Extent = new RectangleD(sampleMapping, sizeInSampleCoordinates)
            };

            Log.TraceDebug("Candidate spot field ({0} pixels) at {1}",
                regionOfInterest.ImageSizePixels,
                regionOfInterest.Extent.ToRectangle);

            // search for sites starting with an assumption they are only MAXIMUM_SPOT_SIZE wide.
            var roiSizePixels = regionOfInterest.ImageSizePixels;
            // Only windows whose origin is below this range are tested; if the crop is smaller
            // than a spot window in either axis, the range is negative and no sites are found.
            var searchRange = roiSizePixels - maximumSpotSizePixels;
            // Steps are half a window in both axes, so neighbouring accepted windows overlap and
            // returned sites can be closer than one window apart.
            var initialIncrement = maximumSpotSizePixels.Width / 2;
            var yIncrement = maximumSpotSizePixels.Height / 2;

            Log.TraceDebug("Finding all sites in ROI");

            byte[,] spotTestRegion = null;
            var candidateLocations = new List<PointD>();
            var testRectangle = new Rectangle(Point.Empty, maximumSpotSizePixels);
            // A window qualifies only when more than 99% of its pixels are nonzero; for 78,000
            // pixels that means more than 77,220.
            var minimumRequiredPixels = (int)(FenteRia.DrawingUtil.Area(maximumSpotSizePixels) * 0.99);
            for (int y = 0; y < searchRange.Height; y += yIncrement)
            {
                testRectangle.Y = y;
                for (int x = 0; x < searchRange.Width; x += initialIncrement)
                {
                    testRectangle.X = x;
                    try
                    {
                        Extent.ExtractRegion(ref spotTestRegion, splitMask, testRectangle);
                        if (Inspect.PixelsAboveThresh(spotTestRegion, 0) > minimumRequiredPixels)
                        {
                            // The window centre is mapped through the crop's extent, so results
                            // are in sample coordinates rather than pixels.
                            candidateLocations.Add(regionOfInterest.MapToSample(DrawingUtil.Center(testRectangle)));
                        }
                    }
                    catch (Exception e)
                    {
                        Log.TraceDebug("Failed to extract testRegion.{0}. spotTestRegion.{1}. errMsg: {2}", e, testRectangle, spotTestRegion.Size(), e.Message);
                        // Logs the failing rectangle and rethrows, so one failed extraction aborts
                        // the whole search.
                        throw;
                    }
                }
            }
            Log.TraceDebug("\tFound {0} blobs", candidateLocations.Count);

            return candidateLocations;
        }

        public PointD SelectRandomSite(List<PointD> allSites)
        {
            // With a seed set, the same list always yields the same site; an empty list makes Next
            // return 0 and the indexer throw.
            var random = (m_randomSeedForTest != null) ? new Random(m_randomSeedForTest.Value) : new Random();
            var siteIndex = random.Next(allSites.Count);
            return allSites[siteIndex];
        }

        private void DiagnosticImage(ushort[,] image, string tiffFileName)
        {
            // Both overloads write nothing when the folder is null or empty.
            if (!string.IsNullOrEmpty(DiagnosticImageFolder))
            {
                DirectoryUtils.ValidateFolder(DiagnosticImageFolder);
                Support.Write(image, Path.Combine(DiagnosticImageFolder, tiffFileName));
            }
        }

        private void DiagnosticImage(byte[,] image, string tiffFileName)
        {
            if (!string.IsNullOrEmpty(DiagnosticImageFolder))
            {
                DirectoryUtils.ValidateFolder(DiagnosticImageFolder);
                Support.Write(image, Path.Combine(DiagnosticImageFolder, tiffFileName));
            }
        }
    }
}
