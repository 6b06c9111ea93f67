using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FenteRia;
using Mango.Data;
using Mango.Serialization;
using Scanner.Data;
using Xunit;

namespace Tests
{
    // ConfigUtils is global: tests that set its file path share this collection so they do not run at once.
    [Collection("ConfigUtils")]
    public class ScannerDataTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t026_" + Guid.NewGuid().ToString("N"));

        public ScannerDataTests()
        {
            // Log is set up before the serializer scans the loaded assemblies (see 004's tests).
            Log.TraceDebug("026 tests");
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        [Fact]
        public void ConfigHelperBase_ReadsKeysFromTheConfigFile()
        {
            var path = Path.Combine(_dir, "ScannerConfig.xml");
            Serializer.SerializeToFile(path, new Dictionary<string, string>
            {
                { "UseFakeHardware", "True" },
                { "EmailToken", "token-as-stored" },
                { "SharpieMinimumAreaMM2", "12.5" },
                { "SharpieCloseByThreshold", "0.75" },
            }, "Configuration");

            ConfigUtils.ConfigFilePath = path;

            Assert.True(ConfigHelperBase.UseFakeHardware);
            Assert.Equal("token-as-stored", ConfigHelperBase.EmailToken);
            Assert.Equal(12.5, ConfigHelperBase.SharpieMinimumAreaMM2);
            // The property reads a key under another name than its own.
            Assert.Equal(0.75, ConfigHelperBase.SharpieCloseByMM);
            // Absent keys give the literal defaults.
            Assert.Equal(50, ConfigHelperBase.SharpieMinimumColorSignal);
        }

        [Fact]
        public void SurfaceFromPoints_InterpolatesBetweenThreeReadings()
        {
            // A 1000 x 1000 micron sample in 100 x 100 pixels, and three readings on the plane
            // z = 10 + 0.02 x + 0.01 y.
            Func<double, double, double> plane = (x, y) => 10 + 0.02 * x + 0.01 * y;
            var readings = new[]
            {
                new PointD_3D(100, 100, plane(100, 100)),
                new PointD_3D(900, 150, plane(900, 150)),
                new PointD_3D(400, 900, plane(400, 900)),
            };
            var sampleMap = new MonoImageWithExtent<byte>
            {
                Image = new byte[100, 100],
                Extent = new RectangleD(0, 0, 1000, 1000),
            };

            var map = readings.MakeSurface(sampleMap, 1000.0, p => new PointD_3D(p, 0), 10000, 10d);

            // Map values are the height times the scale; inside the triangle they follow the plane.
            Assert.Equal(new System.Drawing.Size(100, 100), map.ImageSizePixels);
            Assert.InRange(map.Image[40, 45] / 10.0, plane(455, 405) - 0.5, plane(455, 405) + 0.5);
            Assert.InRange(map.Image[30, 40] / 10.0, plane(405, 305) - 0.5, plane(405, 305) + 0.5);
        }

        [Fact]
        public void Protocol_SavedAndLoaded_KeepsItsSettings()
        {
            var protocol = new Protocol("Original", EImagingMode.im_Brightfield,
                new AcqResolution("10x", 10, 1), new AcqResolution("20x", 20, 1));
            protocol.ScanSaturationProtectionType = SaturationProtectionType.EnhancedDynamicRange;
            protocol.CoverslipThickness = CoverslipThickness.Four;
            protocol.OpalKitType = OpalKitType.Opal7;
            protocol.JPEGQuality = 77;
            var path = Path.Combine(_dir, "Tonsil.prot");

            protocol.Save(path);
            var loaded = Protocol.Load(path);

            // The file name becomes the name; the settings come back as saved.
            Assert.Equal("Tonsil", loaded.Name);
            Assert.Equal(EImagingMode.im_Brightfield, loaded.ImagingMode);
            Assert.Equal(DataUtilitiesBase.BFScanFocusBandName, loaded.ScanFocusBand);
            Assert.Equal(SaturationProtectionType.EnhancedDynamicRange, loaded.ScanSaturationProtectionType);
            Assert.Equal(CoverslipThickness.Four, loaded.CoverslipThickness);
            Assert.Equal(OpalKitType.Opal7, loaded.OpalKitType);
            Assert.Equal(77, loaded.JPEGQuality);
            Assert.Equal("20x", loaded.MsiResolution.ObjectiveName);
            Assert.False(loaded.IsDirty);
            // A file that is not a protocol loads as null.
            File.WriteAllText(Path.Combine(_dir, "bad.prot"), "not a protocol");
            Assert.Null(Protocol.Load(Path.Combine(_dir, "bad.prot")));
        }

        [Fact]
        public void TaskUtilities_BuildsScanAndAnnotationPaths()
        {
            var archive = Path.Combine(_dir, "archive");
            var config = Path.Combine(_dir, "PathsConfig.xml");
            Serializer.SerializeToFile(config, new Dictionary<string, string> { { "ArchiveRoot", archive } }, "Configuration");
            ConfigUtils.ConfigFilePath = config;
            var task = new TaskItem { StudyName = "Study", SlideId = "S1", SequenceNumber = 3, ImagingCycleIndex = -1 };

            var scanPath = task.GetScanPath();
            Assert.Equal(Path.Combine(archive, "Study", "S1", "Scan3", "S1_Scan3.tif"), scanPath);

            Directory.CreateDirectory(Path.GetDirectoryName(scanPath));
            File.WriteAllText(scanPath, "");
            var annoPath = TaskUtilities.AnnotationsPathForExistingScan(task);
            Assert.Equal(Path.Combine(archive, "Study", "S1", "Scan3", "S1_Scan3_annotations.xml"), annoPath);
            Assert.Equal(scanPath, TaskUtilities.ScanPathFromAnnotationPath(annoPath));
            // The next scan of the slide takes the number after the highest existing one.
            Assert.Equal(4, TaskUtilities.FindNextScanSequenceNumber(task));
            // So does a task left without a number (0), as an acquire-only task without annotations is.
            Assert.Equal(4, TaskUtilities.FindNextScanSequenceNumber(new TaskItem { StudyName = "Study", SlideId = "S1", SequenceNumber = 0 }));
        }

        [Fact]
        public void LabelTextDecoder_DecodesADrawnBarcode()
        {
            Func<ZXing.BarcodeFormat, int, int, string, RgbImageWithExtent> draw = (format, width, height, text) =>
            {
                var writer = new ZXing.BarcodeWriter { Format = format, Options = new ZXing.Common.EncodingOptions { Width = width, Height = height, Margin = 4 } };
                using (var bitmap = writer.Write(text))
                {
                    var rgb = new byte[bitmap.Height, bitmap.Width, 3];
                    for (int y = 0; y < bitmap.Height; y++)
                        for (int x = 0; x < bitmap.Width; x++)
                        {
                            var c = bitmap.GetPixel(x, y);
                            rgb[y, x, 0] = c.R; rgb[y, x, 1] = c.G; rgb[y, x, 2] = c.B;
                        }
                    return new RgbImageWithExtent { Image = rgb, Extent = new RectangleD(0, 0, bitmap.Width * 38, bitmap.Height * 38) };
                }
            };
            var image = draw(ZXing.BarcodeFormat.QR_CODE, 200, 200, "SLIDE-0042");

            Assert.Equal("SLIDE-0042", LabelTextDecoder.Decode(image, LabelTextDecoder.BarcodeFormats.QRCode));
            Assert.Null(LabelTextDecoder.Decode(image, LabelTextDecoder.BarcodeFormats.NoFormat));
            // A 1D label sought with all formats: the 2D pass fails and rotates candidates, and the
            // 1D pass must still read it.
            Assert.Equal("SLIDE42", LabelTextDecoder.Decode(draw(ZXing.BarcodeFormat.CODE_39, 400, 80, "SLIDE42"), LabelTextDecoder.BarcodeFormats.AllFormats));
        }
            [Theory]
        [InlineData("", TaskType.None, 0)]
        [InlineData("  scan ONLY ", TaskType.ScanOnly, 0)]
        [InlineData("Acquire MSI Regions Only 3", TaskType.AcquireMsiRegionsOnly, 3)]
        [InlineData("acquire msi regions only", TaskType.AcquireMsiRegionsOnly, 0)]
        public void TaskTypeParser_ReadsTaskTextsAndPassNumbers(string text, TaskType expected, int pass)
        {
            int number = 0;
            Assert.Equal(expected, TaskTypeParser.ParseTaskType(text, ref number));
            Assert.Equal(pass, number);
            Assert.Throws<ArgumentException>(() => TaskTypeParser.ParseTaskType("Scan Twice", ref number));
        }

        [Theory]
        [InlineData("20x", "10x", 100f, 277.78f)]
        [InlineData("Nikon", "20x", 100f, 87.11f)]
        public void ExposureRules_ScaleExposureWithTheSquareOfTheApertureRatio(string from, string to, float exposure, float expected)
        {
            Assert.Equal(expected, ExposureRules.ScaleExposureTimeToObjective(from, exposure, to), 2);
            Assert.Throws<ArgumentException>(() => ExposureRules.ScaleExposureTimeToObjective(from, exposure, "40x"));
        }

        [Fact]
        public void SelectCoplanarPoints_LeavesOutAPointOffThePlane()
        {
            Func<double, double, double> plane = (x, y) => 1 + 0.01 * x - 0.02 * y;
            var points = new List<PointD_3D>();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    points.Add(new PointD_3D(i * 1000, j * 700, plane(i * 1000, j * 700)));
            var outlier = new PointD_3D(1500, 300, plane(1500, 300) + 40);
            points.Insert(4, outlier);

            var kept = points.SelectCoplanarPoints(1.0).ToList();

            Assert.Equal(points.Where(p => !p.Equals(outlier)), kept);
        }

        [Theory]
        [InlineData(TaskType.ScanOnly, "Study", "P", "S1", Conflicts.Conflict.None)]
        [InlineData(TaskType.None, "", "P", "", Conflicts.Conflict.MissingTask)]
        [InlineData(TaskType.ScanOnly, "", "P", "", Conflicts.Conflict.MissingStudy)]
        [InlineData(TaskType.ScanOnly, "Gone", "P", "S1", Conflicts.Conflict.StudyNotOnDisk)]
        [InlineData(TaskType.AcquireMsiRegionsOnly, "Study", "", "", Conflicts.Conflict.MissingProtocol)]
        [InlineData(TaskType.ScanOnly, "Study", "Q", "S1", Conflicts.Conflict.ProtocolNotOnDisk)]
        [InlineData(TaskType.ScanOnly, "Study", "P", " ", Conflicts.Conflict.MissingSlideID)]
        [InlineData(TaskType.ScanOnly, "Study", "P", "S|1", Conflicts.Conflict.InvalidSlideID)]
        public void TaskCompleteValidator_ReportsTheFirstMissingPiece(TaskType type, string study, string protocol, string slide, Conflicts.Conflict expected)
        {
            var archive = Path.Combine(_dir, "archive");
            Directory.CreateDirectory(Path.Combine(archive, "Study"));
            File.WriteAllText(Path.Combine(archive, "Study", "P" + ConfigHelperBase.ProtocolExtension), "");
            var config = Path.Combine(_dir, "ValidatorConfig.xml");
            Serializer.SerializeToFile(config, new Dictionary<string, string> { { "ArchiveRoot", archive } }, "Configuration");
            ConfigUtils.ConfigFilePath = config;
            var task = new TaskItem { Task = type, StudyName = study, ProtocolName = protocol, SlideId = slide, Barcode = "B" };

            Assert.Equal(expected, new TaskCompleteValidator().Validate(task));
            // A finished task is not validated again.
            task.CompletionStatus = TaskItemBase.Completion.Failure;
            Assert.Equal(Conflicts.Conflict.None, new TaskCompleteValidator().Validate(task));
        }

        [Fact]
        public void FocusInfoWithHso_EstimatesFocusFromOneCoverslipReading()
        {
            ConfigUtils.ConfigFilePath = string.Empty;
            var info = new FocusInfoWithHso(170, 0);
            var p = new PointD(3000, 4000);
            double coverslipOffset = 170 / 1.51, fixedBand = 20 / 1.51 + 15;

            // Without readings every site gets the nominal window: below by both margins, above by one.
            var nominal = info.GetFocusEstimate(p);
            Assert.Equal(-150 - 100 - 20 / 1.51, nominal.SearchRange.Min, 6);
            Assert.Equal(150 + 20 / 1.51, nominal.SearchRange.Max, 6);

            info.SetCoverSlipMeasurements(new[] { new HsoReading(new PointD(0, 0), 100, 2, "10x", System.Drawing.Size.Empty, true) }, 10);
            var estimate = info.GetFocusEstimate(p);

            // One reading at 5000 away: reading error + worst tilt * distance + fixed band + curvature.
            double band = 2 + 0.2 / 45.6 * 5000 + fixedBand + 25 * 0.2 / 12.5;
            Assert.Equal(100 + coverslipOffset, estimate.Z, 6);
            Assert.Equal(estimate.Z - band, estimate.SearchRange.Min, 6);
            Assert.Equal(estimate.Z + band + 10, estimate.SearchRange.Max, 6);
            Assert.Equal(FocusInfo.SlideSeating.Valid, info.SlideSeatingStatus);
        }

        [Theory]
        [InlineData(0, 0, 0, FocusInfo.SlideSeating.Valid)]
        [InlineData(500, 0, 0, FocusInfo.SlideSeating.ZTooPositive)]
        [InlineData(-800, 0, 0, FocusInfo.SlideSeating.ZTooNegative)]
        [InlineData(0, 0.02, 0, FocusInfo.SlideSeating.ExcessiveTilt)]
        [InlineData(0, 0, 100, FocusInfo.SlideSeating.Inconsistent)]
        public void FocusInfoWithHso_JudgesSlideSeating(double height, double slope, double outlier, FocusInfo.SlideSeating expected)
        {
            ConfigUtils.ConfigFilePath = string.Empty;
            var readings = new List<HsoReading>();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++)
                    readings.Add(new HsoReading(new PointD(i * 10000, j * 10000), height + slope * i * 10000 + (i == 1 && j == 1 ? outlier : 0), 2, "10x", System.Drawing.Size.Empty, true));
            var info = new FocusInfoWithHso(170, 0);

            info.SetCoverSlipMeasurements(readings, 0);

            Assert.Equal(expected, info.SlideSeatingStatus);
        }

        private class ColumnRecorder : ColumnProcessor
        {
            public readonly List<List<ImageSite[]>> Groups = new List<List<ImageSite[]>>();

            public ColumnRecorder(byte[,] mask, RectangleD stageConstraint, int groupSize)
                : base(new RectangleD(0, 0, 1000, 1000), mask, new SizeD(100, 100), stageConstraint, SizeD.Empty, 0, "grid", "grid")
            {
                GroupSize = groupSize;
            }

            protected override void ProcessColumnGroup(List<ImageSite[]> sites) => Groups.Add(sites);
        }

        [Fact]
        public void ColumnProcessor_TilesTheMaskedSampleWithinTheSafeZone()
        {
            // Mask pixels are 100 microns: sample at columns 1-5 of rows 2-3, and column 1 of row 6.
            var mask = new byte[10, 10];
            for (int x = 1; x <= 5; x++) { mask[2, x] = 255; mask[3, x] = 255; }
            mask[6, 1] = 255;

            var grid = new ColumnRecorder(mask, RectangleD.Empty, 2);
            grid.Process(System.Threading.CancellationToken.None);

            Assert.Equal(new System.Drawing.Size(5, 5), grid.MosaicGrid);
            Assert.Equal(new RectangleD(100, 200, 500, 500), grid.MosaicExtent);
            Assert.Equal(new[] { 2, 2, 1 }, grid.Groups.Select(g => g.Count));
            var columns = grid.Groups.SelectMany(g => g).ToList();
            Assert.Equal(new PointD_3D(250, 650, 0), columns[1][4].Location);
            Assert.Equal("..XX.|..XXX|..XXX|..XXX|..XXX",
                string.Join("|", columns.Select(c => new string(c.Select(s => s.IsBlank ? 'X' : '.').ToArray()))));

            // A safe zone 350 wide (with half a tile each side, less 5) cuts two columns, one from each side.
            var narrowed = new ColumnRecorder(mask, new RectangleD(205, 0, 260, 2000), 2);
            Assert.Equal(new System.Drawing.Size(3, 5), narrowed.MosaicGrid);
            Assert.Equal(new RectangleD(200, 200, 300, 500), narrowed.MosaicExtent);
            // A safe zone narrower than a tile leaves no column.
            Assert.Throws<InvalidOperationException>(() => new ColumnRecorder(mask, new RectangleD(350, 0, 0, 2000), 2));
        }

        [Fact]
        public void CoordinateTransform_NominalPositionUndoesStagePosition()
        {
            var transform = new CoordinateTransform(0.1, new PointD(100, 50));
            var scan = new PointD(1000, 2000);

            var stage = transform.GetStagePosition(scan);
            var back = transform.GetNominalPosition(stage);

            Assert.Equal(new PointD(10, 20) + new SizeD(100, 50), new CoordinateTransform(0, new PointD(100, 50)).GetStagePosition(new PointD(10, 20)));
            Assert.NotEqual(scan.X + 100, stage.X, 3);
            Assert.Equal(scan.X, back.X, 6);
            Assert.Equal(scan.Y, back.Y, 6);
        }

        [Fact]
        public void StripPositionHelper_SettlesOnTheStageSpeedAndBacksOffTheTriggerDelay()
        {
            // Readings 10 counts apart at 2 counts per micron move 5 microns each; the trigger lags 2 readings.
            var helper = new StripPositionHelper(100, 2, 2);
            double x = 0;
            for (int i = 1; i <= 20; i++)
                x = helper.CalculateXStripOffset(100 + 10 * i);

            Assert.Equal(100 - 2 * 5, x, 3);
        }

        [Theory]
        [InlineData(0, 34)]
        [InlineData(95, 119)]
        public void SharpnessCalculator_ScoresVarianceOverSignalAboveBackground(double background, int expected)
        {
            var calc = new SharpnessCalculator { BackgroundSignalLevel = background };
            var checker = new byte[16, 16];
            var rgb = new byte[16, 16, 3];
            for (int y = 0; y < 16; y++)
                for (int x = 0; x < 16; x++)
                {
                    checker[y, x] = (byte)((x + y) % 2 == 0 ? 200 : 0);
                    rgb[y, x, 0] = 255; rgb[y, x, 1] = checker[y, x]; rgb[y, x, 2] = 255;
                }

            // Checker 0/200: a spread (Inspect.Variance) of 100 over a mean of 100, or over 10 at least: 50 ln(1 + 100 / 100).
            Assert.Equal(expected, calc.Calculate(checker));
            // Colour images are scored on their darkest plane.
            Assert.Equal(expected, calc.Calculate(rgb));
            Assert.Equal(0, calc.Calculate(new byte[16, 16]));
        }

        [Theory]
        [InlineData(200, 200, 200, false)]
        [InlineData(200, 210, 200, true)]
        [InlineData(200, 200, 210, true)]
        [InlineData(250, 255, 200, true)]
        [InlineData(250, 254, 254, false)]
        public void SlidePresentFinder_LooksForAnEdgeBrighterThanTheMiddle(byte middle, byte left, byte right, bool present)
        {
            // 75 x 25 mm at 100 microns a pixel; only plane 1 is read.
            var rgb = new byte[250, 750, 3];
            for (int y = 0; y < 250; y++)
                for (int x = 0; x < 750; x++)
                    rgb[y, x, 1] = x < 3 ? left : x >= 747 ? right : middle;
            var overview = new RgbImageWithExtent { Image = rgb, Extent = new RectangleD(0, 0, 75000, 25000) };

            // An edge must pass the middle by 2.5%, or 254 at most.
            Assert.Equal(present, overview.IsSlidePresent());
        }

        [Fact]
        public void CarrierBarcodeDecoder_ReadsACode39Label()
        {
            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.CODE_39,
                Options = new ZXing.Common.EncodingOptions { Width = 400, Height = 80, Margin = 10 },
            };
            using (var bitmap = writer.Write("CARRIER7"))
            {
                var gray = new byte[bitmap.Height, bitmap.Width];
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                        gray[y, x] = bitmap.GetPixel(x, y).G;

                Assert.Equal("CARRIER7", CarrierBarcodeDecoder.Decode(gray));
            }
            // Nothing to read gives an empty text.
            Assert.Equal("", CarrierBarcodeDecoder.Decode(new byte[80, 400]));
        }

        [Fact]
        public void ImageRegistration_CoregistersVerticalEdgesInStripsOfRows()
        {
            // The same dark-to-bright edge at column 90 and at column 80 of the reference.
            byte[,] Edge(int at)
            {
                var image = new byte[100, 200];
                for (int y = 0; y < 100; y++)
                    for (int x = 0; x < 200; x++)
                        image[y, x] = (byte)(x < at ? 20 : 200);
                return image;
            }

            // Rows are averaged 20 at a time into 5 strips; the shift stays in full-size pixels.
            double correlation;
            int strips;
            Assert.Equal(-10, ImageRegistration.CoregisterVerticalEdges(Edge(90), Edge(80), 50, 0.5, false, 20, true, out correlation, out strips));
            Assert.Equal(5, strips);
        }

        [Fact]
        public void SurfaceFromPoints_FillsASampleMapLargerThanTheWorkingMap()
        {
            // A 12 x 9 mm sample in 1200 x 900 pixels: the surface is built at a quarter of that
            // size and scaled back up to the sample map.
            Func<double, double, double> plane = (x, y) => 10 + 0.002 * x + 0.001 * y;
            var readings = new[]
            {
                new PointD_3D(1200, 900, plane(1200, 900)),
                new PointD_3D(10800, 1350, plane(10800, 1350)),
                new PointD_3D(4800, 8100, plane(4800, 8100)),
            };
            var sampleMap = new MonoImageWithExtent<byte> { Image = new byte[900, 1200], Extent = new RectangleD(0, 0, 12000, 9000) };

            var map = readings.MakeSurface(sampleMap, 1000.0, p => new PointD_3D(p, 0), 10000, 10d);

            Assert.Equal(new System.Drawing.Size(1200, 900), map.ImageSizePixels);
            Assert.InRange(map.Image[360, 540] / 10.0, plane(5405, 3605) - 0.5, plane(5405, 3605) + 0.5);
        }

        [Fact]
        public void CoverslipMaskUtils_PerimeterPointsLieOnTheMaskEdge()
        {
            // A coverslip of columns 10-29 and rows 5-14: its perimeter holds 2 * 20 + 2 * 8 pixels.
            var mask = new byte[30, 40];
            for (int y = 5; y < 15; y++)
                for (int x = 10; x < 30; x++)
                    mask[y, x] = 255;

            var perimeter = mask.PerimeterPoints();

            Assert.Equal(56, perimeter.Length);
            Assert.All(perimeter, p => Assert.Equal(255, mask[p.Y, p.X]));
            Assert.Equal(new System.Drawing.Point(10, 5), mask.NearestToCorners()[0]);
        }

        [Fact]
        public void GeometryHelpers_FromTriangleGivesTheHeightOfASteepPlane()
        {
            // Three points on z = 0.5 x + 0.25 y.
            var triangle = new[] { new PointD_3D(0, 0, 0), new PointD_3D(1000, 0, 500), new PointD_3D(0, 1000, 250) };

            Assert.Equal(0.5 * 400 + 0.25 * 200, GeometryHelpers.FromTriangle(new PointD(400, 200), triangle), 6);
        }

        [Fact]
        public void SurfaceFromPoints_SpreadsOneReadingTakenOnTheSampleEdge()
        {
            // One reading on the right edge of a 12 x 9 mm sample (where a focus site clamped into
            // the sample lands): the whole map takes its height.
            var sampleMap = new MonoImageWithExtent<byte> { Image = new byte[900, 1200], Extent = new RectangleD(0, 0, 12000, 9000) };

            var map = new[] { new PointD_3D(12000, 4500, 12.5) }.MakeSurface(sampleMap, 1000.0, p => new PointD_3D(p, 0), 10000, 10d);

            Assert.Equal(125, map.Image[450, 600]);
            Assert.Equal(125, map.Image[0, 0]);
        }
    }
}
