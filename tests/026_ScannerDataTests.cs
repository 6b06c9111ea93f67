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
        }

        [Fact]
        public void LabelTextDecoder_DecodesADrawnBarcode()
        {
            var writer = new ZXing.BarcodeWriter
            {
                Format = ZXing.BarcodeFormat.QR_CODE,
                Options = new ZXing.Common.EncodingOptions { Width = 200, Height = 200, Margin = 4 },
            };
            using (var bitmap = writer.Write("SLIDE-0042"))
            {
                var rgb = new byte[bitmap.Height, bitmap.Width, 3];
                for (int y = 0; y < bitmap.Height; y++)
                    for (int x = 0; x < bitmap.Width; x++)
                    {
                        var c = bitmap.GetPixel(x, y);
                        rgb[y, x, 0] = c.R; rgb[y, x, 1] = c.G; rgb[y, x, 2] = c.B;
                    }
                var image = new RgbImageWithExtent { Image = rgb, Extent = new RectangleD(0, 0, bitmap.Width * 38, bitmap.Height * 38) };

                Assert.Equal("SLIDE-0042", LabelTextDecoder.Decode(image, LabelTextDecoder.BarcodeFormats.QRCode));
                Assert.Null(LabelTextDecoder.Decode(image, LabelTextDecoder.BarcodeFormats.NoFormat));
            }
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
    }
}
