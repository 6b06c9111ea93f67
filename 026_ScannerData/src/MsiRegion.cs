/*
 * Turns an annotation on a slide into a scan plan: a grid of camera fields covering the
 * annotation's bounds, the pixel ROI cropped from each field, the physical centre of each field,
 * an optional mask for rectangular TMA cores, and an output file name. The constructor runs these
 * steps in a fixed order, because the grid and ROI set the region size, extent and sub-field size
 * that the sample locations and the mask then read. All results are kept in private fields and
 * exposed through read-only properties.
 */
namespace Scanner.Data
{
    using System;
    using FenteRia;
    using Cyvirel.ImageMath;
    using Mango.Data;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;

    public class MsiRegion
    {
        /// <summary>
        /// Physical size of one pixel; multiplying a pixel count by it gives the units of
        /// Annotation.Bounds.
        /// </summary>
        SizeD imagePixelSize;
        /// <summary>
        /// Pixel size of one full field image; the ROI is centred inside it.
        /// </summary>
        Size maxFieldImageSize;
        readonly int regionGranularity;

        #region General Properties

        Size regionSizePixels;
        public Size RegionSizePixels { get { return regionSizePixels; } }
        void SetRegionSizePixels(Size pixelSize)
        {
            regionSizePixels = pixelSize;
        }

        AnnotationBase _Annotation;
        public AnnotationBase Annotation { get { return _Annotation; } }
        void SetAnnotation(AnnotationBase annotation)
        {
            _Annotation = annotation;
        }

        Rectangle fieldROI;
        public Rectangle FieldROI { get { return fieldROI; } }
        void SetFieldROI(Rectangle roi)
        {
            fieldROI = roi;
        }

        Size fieldGrid;
        public Size FieldGrid { get { return fieldGrid; } }
        void SetFieldSize(Size size)
        {
            fieldGrid = size;
        }

        IEnumerable<PointD> sampleLocations;
        public IEnumerable<PointD> SampleLocations { get { return sampleLocations; } }
        void SetSampleLocations(IEnumerable<PointD> locations)
        {
            sampleLocations = locations;
        }

        RectangleD extent;
        public RectangleD Extent { get { return extent; } }
        void SetExtent(RectangleD extent_)
        {
            extent = extent_;
        }

        string filename;
        public string Filename { get { return filename; } }
        void SetFilename(string filename_)
        {
            filename = filename_;
        }

        string relativePath;
        public string RelativePath { get { return relativePath; } }
        void SetRelativePath(string path)
        {
            relativePath = path;
        }

        string fullPath;
        public string FullPath { get { return fullPath; } }
        void SetFullPath(string path)
        {
            fullPath = path;
        }

        byte[,] regionMask;
        public byte[,] RegionMask { get { return regionMask; } }
        void SetRegionMask(byte[,] mask)
        {
            regionMask = mask;
        }

        public Guid TrackingID { get { return Annotation.ID; } }

        #endregion

        #region Annotation-Dependent Properties

        bool IsTmaCore() { return Annotation is TMACoreAnnotation; }
        TMACoreAnnotation GetTMACoreAnnotation() { return (TMACoreAnnotation)Annotation; }

        #endregion

        #region Constructor

        public MsiRegion(AnnotationBase anno, SizeD imagePixelSize, Size maxFieldImageSize, string slideID, int regionGranularity = 4, string scanFolder = null)
        {
            this.imagePixelSize = imagePixelSize;
            this.maxFieldImageSize = maxFieldImageSize;
            this.regionGranularity = regionGranularity;

            SetAnnotation(anno);
            CalculateImageGridAndRoi();
            CalculateSampleLocations();
            CalculateRegionMask();
            SetFilename(scanFolder, slideID);
        }

        /// <summary>
        /// Physical size of one full field image, while SubFieldSize is the physical size of the
        /// cropped ROI and serves as the step between sample locations.
        /// </summary>
        SizeD CombinedFieldSize { get { return imagePixelSize * maxFieldImageSize; } }
        SizeD SubFieldSize { get { return imagePixelSize * FieldROI.Size; } }

        #endregion

        #region Post-Constructor

        /// <summary>
        /// Example with 1-unit pixels, 1024x1024 fields and 3000x2000 bounds: ceilings give a 3x2
        /// grid, and 3000x2000 pixels split per field give 1000x1000. If snapping leaves that size
        /// unchanged, it stays under the 1024 cap, so RegionSizePixels becomes 3000x2000 and the
        /// ROI sits at (12,12).
        /// </summary>
        protected void CalculateImageGridAndRoi()
        {
            var fieldsToScan = (Annotation.Bounds.Size / CombinedFieldSize).Ceiling;
            Size imgGridSize = fieldsToScan.ToSize;

            SetFieldSize(imgGridSize);

            var imageRegionDim = Annotation.Bounds.Size / imagePixelSize;

            imageRegionDim = imageRegionDim.Ceiling;

            // Snapping and the cap can make the region larger or smaller than the bounds, so
            // Extent is rebuilt from the final pixel size rather than taken from the bounds.
            var regionGridSize = imageRegionDim.ToSize.DivideBy(FieldGrid).SnapToGrid(regionGranularity).MinWith(maxFieldImageSize);

            SetRegionSizePixels(regionGridSize.MultiplyBy(FieldGrid));

            var scansize = imagePixelSize * RegionSizePixels;

            SetExtent(new RectangleD(Annotation.Bounds.Center - (scansize / 2.0), scansize));

            var offsetImages = new Point(maxFieldImageSize.DivideBy(2) - regionGridSize.DivideBy(2));

            SetFieldROI(new Rectangle(offsetImages, regionGridSize));
        }

        protected void CalculateSampleLocations()
        {
            // halfSize is half the ROI measured from the field centre, so fieldLocation is the
            // physical centre of the first ROI; in the example above, 512 - 12 = 500.
            var halfCnx = maxFieldImageSize.DivideBy(2);
            var halfSize = halfCnx - FieldROI.Location.ToSize();
            var fieldLocation = Extent.Location + imagePixelSize * halfSize;
            var locations = new List<PointD>();

            // Locations are added row by row with x inner, each one SubFieldSize further on.
            for (int y = 0; y < FieldGrid.Height; y++)
                for (int x = 0; x < FieldGrid.Width; x++)
                    locations.Add(fieldLocation + SubFieldSize * new Size(x, y));

            SetSampleLocations(locations);
        }

        protected void CalculateRegionMask()
        {
            if (IsTmaCore())
                CreateRegionBorderMask();
        }

        /// <summary>
        /// The name combines the slide ID, a sector/name subtitle used only for TMA cores, and the
        /// rounded centre of the bounds.
        /// </summary>
        protected void SetFilename(string scanFolder, string slideID)
        {
            var subtitle = IsTmaCore() ? string.Format(d.eq(-1677703363), GetTMACoreAnnotation().Sector, GetTMACoreAnnotation().Name) : string.Empty;
            var name = Annotation.Bounds.Center.ToPoint;
            var coord = string.Format(d.eq(-1677703384), name.X, name.Y);

            SetFilename(string.Format(d.eq(-1677703337), slideID, subtitle, coord, DataUtilitiesBase.MsiExt));
            SetRelativePath(Path.Combine(d.eq(-1677704728), Filename));

            // With no scan folder, FullPath stays unset. If the folder exists, a counter starting
            // at 2 is added to the name until no file has that relative path; a missing folder
            // gets the base name with no check.
            if (!string.IsNullOrWhiteSpace(scanFolder))
            {
                if (Directory.Exists(scanFolder))
                {
                    var i = 2;

                    while (File.Exists(Path.Combine(scanFolder, RelativePath)))
                    {
                        SetFilename(string.Format(d.eq(-1677703356), slideID, subtitle, coord, i++, DataUtilitiesBase.MsiExt));
                        SetRelativePath(Path.Combine(d.eq(-1677704728), Filename));
                    }
                }

                SetFullPath(Path.Combine(scanFolder, RelativePath));
            }
        }

        void CreateRegionBorderMask()
        {
            // Clearing first means circle-rendered cores end up with a null mask.
            SetRegionMask(null);

            var renderAs = GetTMACoreAnnotation().RenderAs;

            if (renderAs == TMACoreAnnotation.ERenderAs.Circle)
                return;

            //RenderAs ERectangle
            var mask = new byte[RegionSizePixels.Height, RegionSizePixels.Width];

            // Seeds the centre pixel; an even dimension gets both middle indices, so width 6 marks
            // columns 3 and 2, while width 5 marks only column 2.
            var regionCenterX = new List<int>() { ArrayUtil.Width(mask) / 2 };
            var regionCenterY = new List<int>() { ArrayUtil.Height(mask) / 2 };

            if (ArrayUtil.Width(mask) % 2 == 0)
                regionCenterX.Add((ArrayUtil.Width(mask) - 1) / 2);

            if (ArrayUtil.Height(mask) % 2 == 0)
                regionCenterY.Add((ArrayUtil.Height(mask) - 1) / 2);

            foreach (var row in regionCenterY)
                foreach (var col in regionCenterX)
                    mask[row, col] = 255;

            float[,] dtnMask = null;
            Transform.DistanceTransform(ref dtnMask, mask, Convert.ToByte(0), NORMTYPES.NORM_L1); // Get distances from the center

            var cnx = GetTMACoreAnnotation().Bounds.Size / imagePixelSize;
            cnx = cnx.Ceiling;
            var imageCoresSize = cnx.ToSize;
            var maxDimSize = Math.Max(imageCoresSize.Width, imageCoresSize.Height);
            // The threshold is half of the core's larger pixel dimension, one less when that
            // dimension is even: 200 gives 99 and 201 gives 100.
            var threshold = maxDimSize % 2 == 0 ? (maxDimSize / 2) - 1 : (maxDimSize / 2);

            // The mask is rewritten from the distance map and then complemented against 255 before
            // it is stored.
            Segmentation.Threshold(ref mask, dtnMask, threshold);
            Transform.ComplementOf(ref mask, mask, 255);

            SetRegionMask(mask);
        }
        #endregion
    }
}
