using System;
using System.Collections.Generic;
using System.IO;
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
    }
}
