/*
 * Reads a scan result file and turns it into a WholeSlideScan. The reader supplies slide
 * information, the overview and label images and the identifier. The overview is then run through
 * coverslip finding on the Acapella engine given to the constructor. ProcessImpl finds the file in
 * the task item's results folder and stores the scan in Scan and its baseline resolution in
 * NativeRes. The overview and label become RGB images with extents in microns, or null when the
 * file has no such frame.
 */
using System.Drawing;
using Acapella;
using FenteRia;
using Mango.Data;
using PelbeTor;

namespace Scanner.Data
{
    public class ScanLoader : InstrumentTaskWithProgress
    {
        #region Fields

        private AcapellaEngine m_engine;
        private TaskItem m_taskItem;

        #endregion

        #region Constructors

        public ScanLoader(AcapellaEngine engine, TaskItem taskItem) : 
            base(InstrumentTaskType.Scan, "Scan Loader", "Load Woodchipper scan results.")
        {
            m_engine = engine;
            m_taskItem = taskItem;
        }

        #endregion

        #region Public Methods and Properties

        public WholeSlideScan Scan { get; private set; }
        
        public double NativeRes { get; private set; }
        
        #endregion

        #region Protected Methods

        protected override void ProcessImpl()
        {
            Scan = LoadScan(m_taskItem, out double res);
            NativeRes = res;
        }
        
        #endregion

        #region Public Methods

        public WholeSlideScan LoadScan(TaskItem task, out double nativeRes)
        {
            string scanResultsFolder = TaskUtilities.GetScanResultsFolder(task);
            string pathname = TaskUtilities.FindExistingScanFilePath(scanResultsFolder);
            return LoadScan(pathname, out nativeRes, task.Barcode);
        }
        
        #endregion

        #region Cascading TaskPath Commands

        internal WholeSlideScan LoadScan(string pathname, out double nativeRes, string barcode)
        {
            DRALARENSlideInfo slideInfo;
            WholeSlideScan scan = new WholeSlideScan();
            scan.Pathname = pathname;

            using (PelbeTorReader reader = new PelbeTorReader(scan.Pathname, 200))
            {
                slideInfo = reader.SlideInfo;
                // The first frame's information decides the camera type and supplies the scan
                // identifier.
                PelbeTorInfo info = slideInfo.FrameInfo[0];
                PelbeTorInfo.SensorType cameraType = info.CameraType;

                // An unknown camera type is accepted as BW only for Polaris scans. Any other type
                // besides BW or RGB stops the load with an exception.
                if (cameraType == PelbeTorInfo.SensorType.Unknown && slideInfo.IsPolarisScan())
                    cameraType = PelbeTorInfo.SensorType.BW;
                if (cameraType != PelbeTorInfo.SensorType.BW && cameraType != PelbeTorInfo.SensorType.RGB)
                    throw new SlideTaskFailedException($"Slide Frame {pathname} is of Camera Type {cameraType} which is not supported for Scanner results.");

                scan.BFOverview = LoadOverviewImage(reader.GetOverviewImage(), slideInfo);
                scan.Label = LoadLabelImage(reader.GetLabelImage(), slideInfo);

                if (scan.BFOverview != null)
                {
                    // Sharpie markup is only looked for on Polaris scans. FindCoverslip washes
                    // those pixels out to the white level before searching, and the force-scan
                    // mask is built only when markup was found.
                    MonoImageWithExtent<byte>
                        sharpie = slideInfo.IsPolarisScan() ? MarkupFinder.GetSharpieMarkup(scan.BFOverview) : null;

                    scan.CoverslipMask = m_engine.FindCoverslip(scan.BFOverview, sharpie);
                    scan.ForceScanRegionMask = sharpie == null ? null : MarkupFinder.GetSharpieInteriorMask(scan.CoverslipMask, sharpie.Image);
                }

                scan.ScanRegion = slideInfo.ImageExtent;

                nativeRes = slideInfo.BaselineResolution;
                scan.Identifier = info.Identifier;
            }

            return scan;
        }

        private RgbImageWithExtent LoadOverviewImage(byte [,,] image, DRALARENSlideInfo info)
        {
            // A negative frame index means the file has no overview frame, so no image is built.
            if (info.OverviewFrameIndex >= 0)
                return LoadRgbImage(image, info.FrameInfo[info.OverviewFrameIndex]);
            else
                return null;
        }

        private RgbImageWithExtent LoadLabelImage(byte[,,] image, DRALARENSlideInfo info)
        {
            if (info.LabelFrameIndex >= 0)
                return LoadRgbImage(image, info.FrameInfo[info.LabelFrameIndex]);
            else
                return null;
        }

        private RgbImageWithExtent LoadRgbImage(byte[,,] image, TiffInfo info)
        {
            if (image == null)
                return null;

            Size pixelSize = new Size(info.Width, info.Length);
            // Resolution is divided into 10000, and positions are multiplied by 10000, to reach
            // microns. The position is treated as the image centre. For example, a resolution of
            // 1000 gives 10 µm pixels, so 2000 by 1000 pixels span 20000 by 10000 µm. A position
            // of (1.0, 0.5) then becomes (10000, 5000), which puts the extent's corner at (0, 0).
            SizeD pixelSizeMicrons = new SizeD(10000, 10000) / info.Resolution;
            PointD topLeft = new PointD(info.XPosition, info.YPosition) * 10000;
            SizeD sizeMicrons = pixelSizeMicrons * pixelSize;

            return new RgbImageWithExtent()
            {
                Image = image,
                Extent = new RectangleD(topLeft - sizeMicrons / 2, sizeMicrons)
            };
        }
        #endregion
    }
}
