/*
 * Drives a fine-magnification alignment step on a scanner: it moves the stage to per-objective
 * calibration sites and focus heights, captures a 2×2 brightfield mosaic around the current
 * position, and saves it as a grayscale BMP at TestImagePath. CreateNominalSiteTable and
 * CreateFocusTable must run before SaveCurrentSite or MoveToTargetAndFocus, because those two
 * index the dictionaries by objective name. TakeImage lifts the XY stage limits, acquires four
 * tiles, moves back, limits the stage to an ImageSize rectangle centred on the start point, then
 * passes the tiles to MosaicImages and SaveImageAsBitmap. Live-view exposure comes from a fixed
 * mapping of objective names.
 */
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using FenteRia;
using Cyvirel.ImageMath;
using Scanner.Data;
using Scanner.Hardware;
using Mango.Data;
using Dralaren.Acquisition;
using System;
using System.IO;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using CommunityToolkit.Mvvm.Messaging;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;

namespace AlignmentApp.Core
{
    public partial class FineMagAdjustModel : BaseAlignmentAppModel
    {
        /// <summary>
        /// Region size used both for the stage-limit rectangle after TakeImage and for the region
        /// handed to MoveToAlignmentRegion.
        /// </summary>
        readonly SizeD ImageSize = new SizeD(3000.0, 2000.0);

        /// <summary>
        /// Both tables are keyed by objective name and stay null until their Create methods run; a
        /// name that was never added throws KeyNotFoundException when indexed.
        /// </summary>
        Dictionary<string, SiteInfo> SiteTable;
        Dictionary<string, double> FocusTable;

        public string TestImagePath;

        public FineMagAdjustModel(ILegoServiceScanner scanner) : base(scanner)
        {
            TestImagePath = Path.Combine(LegoUtil.MakeSaveFolder(CAMERA_TEST_DIR), TEST_1X_FILE);
        }

        internal PointD_3D CurrentStagePosition => Scanner.StageInfo.CurrentPosition;

        // For external callers
        internal int ImageWidth => Scanner.VirtualSensorPatch.Width;

        public void MakeScannerSafeForLoad()
        {
            Scanner.MakeSafeFor(HardwareAction.LoadNewSlide);
        }

        public void SetObjectiveFilter()
        {
            Scanner.SetObjectiveFilterAndLctfTruck(CAL_OBJECTIVE_NAME, Scanner.ScopeInfo.BrightfieldFilter, TunableFilterPosition.ND6);
        }

        public IEnumerable<Objective> GetObjectivesCollection()
        {
            ObservableCollection<DisplayPair> collection = new ObservableCollection<DisplayPair>();
            // Keeps objectives with NominalMag above 2, sorted by NominalMag plus name length, so
            // a 4 mag objective named "4x" sorts at 6, ahead of a 10 mag one named "10x" at 13.
            return Scanner.ScopeInfo.Objectives.Where(z => z.NominalMag > 2).OrderBy(z => z.NominalMag + z.Name.Length);
        }

        /// <summary>
        /// MISTAKE: ACQUISITION OCCURS ON THE UI THREAD. Not a big problem here because this is a simple one-shot function
        /// that waits for acquisition to complete. In most cases, should be run within the <see cref="MessageRegion"/> environment, 
        /// e.g.
        /// <code>
        /// await Task.Run(() => MessageRegion(() => ... "acquisition funtions here" ... ));
        /// </code>
        /// </summary>
        public void TakeImage(Objective objective, float magnification)
        {
            // MISTAKE: THIS ISN'T REALLY A LEGOSERVICESLIDESCANNER EXTENSION

            // MISTAKE: THIS ASSUMES THE CURRENT MAGNIFICATION IS CORRECT
            SizeD fov = Scanner.VirtualSensorPatch.Size * Scanner.Get_MPP(objective.Name) * objective.ActualMag / magnification;

            // Get a site around the current position.
            PointD_3D currPos = Scanner.StageInfo.CurrentPosition;
            // The offsets are half a field of view in each direction, so the four tile centres
            // surround the start point and neighbouring tiles meet at their edges; with a
            // 2000×1500 patch, MPP 0.5, ActualMag 4 and magnification 4, fov is 1000×750 and the
            // offsets are ±500 by ±375.
            SizeD[] offsets = new SizeD[]
            {
                new SizeD(-0.5, -0.5) * fov, // top left
                new SizeD(0.5, -0.5) * fov, // top right
                new SizeD(-0.5, 0.5) * fov, // bottom left
                new SizeD(0.5, 0.5) * fov,  // bottom right
            };

            // Unlimit stage movement -- this may be unnessary.
            WeakReferenceMessenger.Default.Send(new XYStageLimitsMessage(RectangleD.Empty));
            var pts = offsets.Select(z => currPos + z).ToList();
            // The order of pts (top left, top right, bottom left, bottom right) must match the
            // tile offsets in MosaicImages; the converter copies each native image into a ushort
            // array.
            var res = Scanner.TakeBFMonoImages(pts, objective.Name, ColorWheelColor.Green, Rectangle.Empty, 1, z =>
            {
                ushort[,] image = null;
                General.FromNative(ref image, z.Image, z.ImageSize);
                return image;
            });

            // Restore initial state -- also maybe not necessary.
            Scanner.MoveToXYZ(currPos);
            // The limits left afterwards are an ImageSize rectangle centred on the start XY, not
            // the limits in force before the call.
            WeakReferenceMessenger.Default.Send(new XYStageLimitsMessage(DataExtensionHelper.RectangleOnCenter(currPos.XY, ImageSize)));

            // Create image and save
            var bImage = MosaicImages(res);
            SaveImageAsBitmap(bImage, TestImagePath);
        }

        public void SaveCurrentSite(Objective objective)
        {
            if (objective == null)
                return;

            var pos = CurrentStagePosition;
            // Keeps the existing site number and replaces only its XY; the Z goes into FocusTable
            // so MoveToTargetAndFocus can restore both.
            var oldSite = SiteTable[objective.Name];
            SiteTable[objective.Name] = new SiteInfo(oldSite.Site, pos.XY);
            FocusTable[objective.Name] = pos.Z;
        }

        public void SaveObjectiveStore()
        {
            (Scanner.ScopeInfo as Scope).ObjectiveStore.Save();
        }

        public void MoveToTargetAndFocus(Objective objective)
        {
            var siteObj = SiteTable[objective.Name];
            // XY is set first through the alignment region, then Z is set separately from the
            // saved focus value.
            MoveToAlignmentRegion(siteObj.Site, siteObj.Position, ImageSize);

            var focusVal = FocusTable[objective.Name];
            Scanner.MoveToZ(focusVal);
        }



        /// <summary>
        /// Creates BF IN PLACE taker.
        /// </summary>
        public ILiveViewTaker<ushort[,]> CreateBFMonoInPlaceTaker (Objective objective)
        {
            var exposure = FindObjectiveExposure(objective);
            return Scanner.BFMonoInPlaceTaker(objective.Name, exposure, BF_LIVEVIEW_COLOR);
        }

        public void CreateNominalSiteTable()
        {
            var site = ConfigHelper.SetupCarrierGridSlide;

            SiteTable = new Dictionary<string, SiteInfo>();
            SiteTable[CAL_OBJECTIVE_NAME] = new SiteInfo(site, GridSlideInfo.CheckerBoard3Location.ToPointD);
            SiteTable[TEST_OBJECTIVE_NAME] = new SiteInfo(site, GridSlideInfo.CheckerBoard2Location.ToPointD);
            SiteTable[OBJECTIVE_NAME_1] = new SiteInfo(site, GridSlideInfo.CheckerBoard1Location.ToPointD);
            SiteTable[OBJECTIVE_NAME_2] = new SiteInfo(0, GridSlideInfo.CheckerBoard1Location.ToPointD);
        }

        public void CreateFocusTable()
        {
            FocusTable = new Dictionary<string, double>();
            FocusTable[CAL_OBJECTIVE_NAME] = 0;
            FocusTable[TEST_OBJECTIVE_NAME] = 0;
            FocusTable[OBJECTIVE_NAME_1] = 0;
            FocusTable[OBJECTIVE_NAME_2] = 0;
        }

        internal SharpnessTabulatorBF CreateSharpnessTabulator(Objective z)
        {
            // Resolves the objective through the scope so the tabulator receives the scope's own
            // instance for that name.
            var objective = Scanner.ScopeInfo.GetObjectiveByName(z.Name);
            var tabulator = new SharpnessTabulatorBF(
                Scanner,
                new AcqResolution(objective, 1),
                BF_LIVEVIEW_COLOR.ToString());
            return tabulator;
        }

        void SaveImageAsBitmap(byte[,] image, string path)
        {
            var rect = new Rectangle(0, 0, ArrayUtil.Width(image), ArrayUtil.Height(image));
            // The grayscale image is copied into each of the three colour planes, giving equal R,
            // G and B values so the 24-bit bitmap shows gray.
            var rgb = new byte[rect.Height, rect.Width, 3];
            for (int plane = 0; plane < 3; ++plane)
                General.InsertPlane(ref rgb, image, plane);

            var bitmap = new Bitmap(rect.Width, rect.Height, PixelFormat.Format24bppRgb);
            using (var graphics = Graphics.FromImage(bitmap))
            {
                BitmapHelpers.RenderToGraphic(graphics, rgb, rect);
            }
            bitmap.Save(path, ImageFormat.Bmp);
        }

        float FindObjectiveExposure(Objective objective)
        {
            var name = objective.Name;
            // CAL maps to the 4x exposure, TEST to 10x and both numbered objectives to 20x; any
            // other name throws instead of falling back to a default.
            if (name == CAL_OBJECTIVE_NAME)
                return ConfigHelper.BrightfieldExposure4x;
            if (name == TEST_OBJECTIVE_NAME)
                return ConfigHelper.BrightfieldExposure10x;
            if (name == OBJECTIVE_NAME_1 || name == OBJECTIVE_NAME_2)
                return ConfigHelper.BrightfieldExposure20x;

            throw new ArgumentException("No brightfield exposure is defined for objective '" + objective?.Name + "'.");
        }

        byte[,] MosaicImages(List<ushort[,]> images)
        {
            ushort[] minMax = null;
            // Scaling uses the first tile's min/max for all four tiles, so the tiles share one
            // brightness scale and their seams stay consistent.
            Inspect.MinMax(ref minMax, images[0]);
            Size tileSize = ArrayUtil.Size(images[0]);

            // The mosaic is twice the tile size in each direction; a 1000×800 tile gives 2000×1600
            // with tiles at (0,0), (1000,0), (0,800) and (1000,800).
            var mosaicSize = new Size(2 * tileSize.Width, 2 * tileSize.Height);
            var mosaic = new byte[mosaicSize.Height, mosaicSize.Width];
            Size[] tileOffsets = new Size[]
            {
                Size.Empty,
                DrawingUtil.MultiplyBy(tileSize, new Size(1, 0)),
                DrawingUtil.MultiplyBy(tileSize, new Size(0, 1)),
                tileSize,
            };

            // Exactly four tiles are read, so the list must hold at least four equally sized
            // images.
            for (int i = 0; i < 4; ++i)
            {
                byte[,] tile = null;
                // Each tile is stretched into bytes from 0 up to 255, with 0 and the first tile's
                // maximum given as the input range.
                Transform.StretchDouble(ref tile, images[i], 0, 255, 0, minMax[1], true);
                Insert.Region(ref mosaic, tile, new Point(tileOffsets[i]));
            }
            return mosaic;
        }

        sealed class SiteInfo
        {
            public SiteInfo(int site, PointD position)
            {
                Site = site;
                Position = position;
            }

            public int Site { get; set; }

            public PointD Position { get; set; }
        }
    }
}
