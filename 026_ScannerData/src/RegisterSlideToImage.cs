/*
 * Estimates how a slide has rotated and shifted between its original scan overview and a rescanned
 * overview, and returns the result as a CoordinateTransform. The slide's left edge is first lined
 * up in two strips, cut near the top and bottom of each overview, which yields an angle and an X
 * shift. A test patch near the corner of the coverslip mask is then moved by that angle and shift,
 * and its horizontal edges are matched to get the Y shift. AlignEdges must therefore run before
 * TestRegistration.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using Acapella;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Mango.Tiff;

namespace Scanner.Data
{
    public class RegisterSlideToImage : InstrumentTaskWithProgress
    {
        private AcapellaEngine _engine;

        private readonly string _scanFolder;

        private RgbImageWithExtent _slideOverview;

        private MonoImageWithExtent<byte> _coverslipMask;

        private RgbImageWithExtent _rescanOverview;

        private MonoImageWithExtent<byte> _rescanCoverslip;

        private double _testOffset;

        public RegisterSlideToImage(WholeSlideScan scan, AcapellaEngine engine, RgbImageWithExtent rescanOverview)
            : base(InstrumentTaskType.Processing, "Register", "Registering slide with rescanned image")
        {
            _engine = engine;
            _slideOverview = scan.BFOverview;
            _coverslipMask = scan.CoverslipMask;
            _rescanOverview = rescanOverview;
            _scanFolder = scan.ScanFolder;
        }

        /// <summary>
        /// Holds a value only after ProcessImpl has run; when registration is disabled by
        /// configuration, it is a zero angle with a zero offset.
        /// </summary>
        public CoordinateTransform Transformation { get; private set; }

        public double DeltaTheta { get; private set; }

        public double DeltaX { get; private set; }

        private string GetLogFolder()
        {
            return Path.Combine(_scanFolder, "Log");
        }

        protected override void ProcessImpl()
        {
            Transformation = Register();
        }

        private CoordinateTransform Register()
        {
            // With this configuration switch set, no image is examined.
            if (ConfigHelperBase.DisableSlideRegistration)
            {
                Log.TraceInformation("Slide registration disabled by configuration.");
                return new CoordinateTransform(0, PointD.Empty);
            }
            if (Log.IsDebug)
            {
                DirectoryUtils.ValidateFolder(GetLogFolder());
            }
            try
            {
                #region Setup for registration

                MonoImageWithExtent<byte> markup = MarkupFinder.GetSharpieMarkup(_rescanOverview);
                _rescanCoverslip = SampleAndCoverslipFinder.FindCoverslip(_engine, _rescanOverview, markup);
                // In each array, index 0 is the strip near the top of the overview and index 1 is
                // the strip near the bottom; AlignEdges pairs the scan and rescan strips by index.
                MonoImageWithExtent<byte>[] samegWidthInPixels = GetSamegWidthLeftAndRightEdgeImagesFor(_slideOverview);
                MonoImageWithExtent<byte>[] samegWidthInPixelsOvr = GetSamegWidthLeftAndRightEdgeImagesFor(_rescanOverview);
                if (Log.IsDebug)
                {
                    PointD center = samegWidthInPixels[0].Extent.Center;
                    WriteDebugImage(samegWidthInPixels[0].Image, center, "SlideLeftForRegistration", true);
                    center = samegWidthInPixels[1].Extent.Center;
                    WriteDebugImage(samegWidthInPixels[1].Image, center, "SlideRightForRegistration", true);
                    center = samegWidthInPixelsOvr[0].Extent.Center;
                    WriteDebugImage(samegWidthInPixelsOvr[0].Image, center, "RescanLeftForRegistration", false);
                    center = samegWidthInPixelsOvr[1].Extent.Center;
                    WriteDebugImage(samegWidthInPixelsOvr[1].Image, center, "RescanRightForRegistration", false);
                }

                #endregion

                #region Run registration

                // TestRegistration places its rescan patch using the DeltaX and DeltaTheta set
                // here, so this call must come first.
                AlignEdges(samegWidthInPixels, samegWidthInPixelsOvr);
                _testOffset = TestRegistration();
                PointD deltaXY = new PointD(DeltaX, _testOffset);
                Log.TraceInformation("Slide registration delta theta {0}, delta xy {1}", DeltaTheta, deltaXY.ToPoint);
                return new CoordinateTransform(DeltaTheta, deltaXY);

                #endregion
            }
            catch (SlideRegistrationException ex)
            {
                // Registration errors pass through unchanged, while any other exception is logged
                // and replaced by a SlideRegistrationException, so callers catch a single
                // exception type.
                Log.TraceInformation("Slide registration failed: {0}", ex.Message);
                throw;
            }
            catch (Exception ex)
            {
                Log.TraceError("Slide registration failed with unknown reason", ex);
                throw new SlideRegistrationException("Unable to register slide to the rescanned image");
            }
        }

        /// <summary>
        /// left holds the scan strips and right the rescan strips, and each must have exactly two
        /// entries. For each pair, the edge coregistration offset is scaled by pixel width to
        /// microns and added to the difference of the strips' Left values. This gives the
        /// horizontal distance of the rescan edge from the scan edge at that strip's Top. A peak to
        /// peak below 0.5 counts as no edge found.
        /// </summary>
        internal void AlignEdges(MonoImageWithExtent<byte>[] left, MonoImageWithExtent<byte>[] right)
        {
            if (left.Length != 2 || right.Length != 2)
            {
                throw new ArgumentException();
            }
            // A 2500 by 300 micron search window, converted to pixels; at 10 microns per pixel
            // this is 250 by 30 pixels.
            int desiredWidth = (int)(2500.0 / left[0].PixelSizeMicrons.Width);
            int desiredHeight = (int)(300.0 / left[0].PixelSizeMicrons.Height);
            double[] edgeOffsets = left.Zip(right, (MonoImageWithExtent<byte> a, MonoImageWithExtent<byte> b) =>
            {
                double peakToPeak;
                int peakIndex;
                double offset = ImageRegistration.CoregisterVerticalEdges(a.Image, b.Image, desiredWidth, 0.5, false, desiredHeight, true, out peakToPeak, out peakIndex) * a.PixelSizeMicrons.Width;
                Log.TraceDebug("Slide edge offset {0} at {1}, peak to peak {2}", (int)offset, a.Extent.Location.ToPoint, peakToPeak);
                if (peakToPeak < 0.5)
                {
                    throw new SlideEdgeFinder.SlideEdgeNotFoundException();
                }
                return b.Extent.Left - a.Extent.Left + offset;
            }).ToArray();
            // The angle comes from how the edge offset changes over the vertical distance between
            // the strips. For offsets 100 and 110 at Tops 3000 and 27000, this is atan(10 /
            // 24000), about 0.000417 rad.
            DeltaTheta = Math.Atan((edgeOffsets[1] - edgeOffsets[0]) / (left[1].Extent.Top - left[0].Extent.Top));
            // Extends the edge line from the top strip back to Y = 0; in the example above this
            // gives 100 - 3000 × 0.000417 ≈ 98.75.
            DeltaX = edgeOffsets.First() - left[0].Extent.Top * Math.Tan(DeltaTheta);
        }

        /// <summary>
        /// Cuts two 8000 by 3000 micron strips at the overview's left edge, starting at 10% and 90%
        /// of its height. Each strip is reduced to a median plane, blurred and trimmed.
        /// </summary>
        internal MonoImageWithExtent<byte>[] GetSamegWidthLeftAndRightEdgeImagesFor(RgbImageWithExtent overview)
        {
            SizeD desiredSize = new SizeD(8000.0, 3000.0);

            PointD[] original = new []
            {
                overview.Extent.Location + overview.Extent.Size*new SizeD(0, 0.1),
                overview.Extent.Location + overview.Extent.Size*new SizeD(0, 0.9)
            };

            int blurRadius = 25;
            return original
                .Select(a => overview.Crop(new RectangleD(a, desiredSize)))
                .Select(a => a.MedianPlane())
                .Select(a => a.ApplyGaussianFilter(blurRadius, 11))
                .Select(TrimToSlideEdge)
                .ToArray();
        }

        /// <summary>
        /// Thresholds the plane at 128, inverts it and sums each column; the first column whose sum
        /// is zero becomes the new left side. The crop keeps row 0, so Extent.Top does not change,
        /// and AlignEdges depends on Top for its vertical distance.
        /// </summary>
        internal MonoImageWithExtent<byte> TrimToSlideEdge(MonoImageWithExtent<byte> edgePlane)
        {
            byte[,] image = null;
            Segmentation.Threshold(ref image, edgePlane.Image, 128);
            Transform.Invert(ref image, image, false);
            double[] data = null;
            Inspect.ColumnSum(ref data, image);
            int edgeColumn = ArrayUtil.FindIndex(data, a => a == 0.0);
            if (edgeColumn == 0)
            {
                return edgePlane;
            }

            PointD edgeCorner = edgePlane.MapToSample(new Point(edgeColumn, 0));
            return edgePlane.Crop(new RectangleD(edgeCorner, edgePlane.Extent.Corner - edgeCorner));
        }

        /// <summary>
        /// Narrows Inspect.BoundingRect of the mask in three passes: first the whole image, then at
        /// most 8000 microns of that rectangle's width, then a 4000 by 3000 micron box from its
        /// top-left. The last top-left point is mapped to sample coordinates.
        /// </summary>
        internal PointD FindSampleCorner(MonoImageWithExtent<byte> small)
        {
            Rectangle rectangle = Inspect.BoundingRect(small.Image);
            int width = Math.Min(rectangle.Width, (int)(8000.0 / small.PixelSizeMicrons.Width));
            Rectangle bounds = new Rectangle(rectangle.Location, new Size(width, rectangle.Height));
            rectangle = Inspect.BoundingRect(small.Image, bounds);
            Size mySize = (new SizeD(4000.0, 3000.0) / small.PixelSizeMicrons).ToSize;
            Rectangle cornerBounds = new Rectangle(rectangle.Location, mySize);
            return small.MapToSample(Inspect.BoundingRect(small.Image, cornerBounds).Location);
        }

        internal double TestRegistration()
        {
            SizeD testSize = new SizeD(2000.0, 4000.0);
            PointD corner = FindSampleCorner(_coverslipMask);
            // The 2000 by 4000 micron test patch starts at X = 5000 or further right, and 2000
            // microns above the mask corner but never above Y = 0.
            PointD location = new PointD(Math.Max(5000.0, corner.X), Math.Max(0.0, corner.Y - 2000.0));
            MonoImageWithExtent<byte> slideTest = _slideOverview.Crop(new RectangleD(location, testSize)).MedianPlane();
            // Applies the rotation in small-angle form, taking sin θ as θ and cos θ as 1. At
            // (6000, 1000), with DeltaX 98.75 and θ 0.000417, this gives about (6099.17, 997.50).
            PointD rescanLocation = location + new SizeD(DeltaX + DeltaTheta * location.Y, -DeltaTheta * location.X);
            MonoImageWithExtent<byte> rescanTest = _rescanOverview.Crop(new RectangleD(rescanLocation, testSize)).MedianPlane();
            if (Log.IsDebug)
            {
                WriteDebugImage(slideTest.Image, location, "SlideTestBeforeRegistration", true);
                WriteDebugImage(rescanTest.Image, rescanLocation, "RescanTestBeforeRegistration", false);
            }
            byte[,] slideRotated = null;
            byte[,] rescanRotated = null;
            // Rotating both patches 90° clockwise turns horizontal edges into vertical ones, so
            // the vertical-edge coregistration measures the Y shift. The result is scaled by pixel
            // height because the rows have become columns.
            Transform.Reorient(ref slideRotated, slideTest.Image, REORIENTATIONTYPES.ROTATE90CW);
            Transform.Reorient(ref rescanRotated, rescanTest.Image, REORIENTATIONTYPES.ROTATE90CW);
            int desiredWidth = (int)(1250.0 / slideTest.PixelSizeMicrons.Height);
            double peakToPeakR;
            int peakIndex;
            double offset = ImageRegistration.CoregisterVerticalEdges(slideRotated, rescanRotated, desiredWidth, 0.5, false, 20, true, out peakToPeakR, out peakIndex) * slideTest.PixelSizeMicrons.Height;
            Log.TraceInformation("Registration test location: {0}, peak to peak {1}, offset {2}", location.ToPoint, peakToPeakR, (int)offset);
            if (peakToPeakR < 0.5)
            {
                throw new SlideRegistrationException("Slide registration test failed, please re-validate gantry level");
            }
            return offset;
        }

        /// <summary>
        /// When skipIfExists is set, nothing is written if any TIFF whose name starts with name is
        /// already in the folder. As a result, scan images are saved once per folder, while rescan
        /// images are saved on every call.
        /// </summary>
        private void WriteDebugImage(byte[,] page, PointD corner, string name, bool skipIfExists)
        {
            if (skipIfExists && System.IO.Directory.GetFiles(GetLogFolder(), name + "*.tif").Any())
            {
                return;
            }
            // Colons are replaced with dots because Windows file names cannot contain colons.
            string timestamp = DateTime.Now.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz").Replace(':', '.');
            string path = Path.Combine(GetLogFolder(), string.Format("{0}(x{1}y{2}){3}.tif", name, corner.ToPoint.X, corner.ToPoint.Y, timestamp));
            Support.Write(page, path, null, null);
        }
    }
}
