using System;
using System.IO;
using FenteRia;
using Lego.Data;
using Xunit;

namespace Tests
{
    [Collection("ConfigUtils")]
    public class LegoConfigTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "t012_" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        [Fact]
        public void ConfigHelper_ReadsAndWritesItsKeysThroughTheConfigFile()
        {
            var path = Path.Combine(_dir, "LegoConfig.xml");
            ConfigHelper.InitConfig(path);

            // A file without the keys gives the defaults.
            Assert.False(ConfigHelper.UseFakeHardware);
            Assert.Equal(-1320.0f, ConfigHelper.HsoOffsetMicrons);

            ConfigHelper.UseFakeHardware = true;
            ConfigHelper.HsoOffsetMicrons = -1250.5f;
            ConfigHelper.ShadingReferenceOpenMm = 0.5f;
            // The flow-cell thickness has no setter: its key is written as a hand edit would.
            ConfigUtils.Set(TextLookup.GetKeyString(-824910418), 812.5);
            Assert.True(File.Exists(path));

            // Read back from the file: each key holds its own value, unset keys keep their defaults.
            ConfigUtils.Reset();
            Assert.True(ConfigHelper.UseFakeHardware);
            Assert.Equal(-1250.5f, ConfigHelper.HsoOffsetMicrons);
            Assert.Equal(0.5f, ConfigHelper.ShadingReferenceOpenMm);
            Assert.Equal(812.5, ConfigHelper.FlowCellThicknessMicrons);
            Assert.Equal(20.0f, ConfigHelper.ShadingReferenceScanExposureMs);
            Assert.Equal(new Range<double>(-18.0, -4.5), ConfigHelper.PumpLinePressureRange);
        }
    }
}
