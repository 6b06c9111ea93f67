using Dralaren.Acquisition;
using Dralaren.Acquisition.Impl;
using FenteRia;
using Mango.Data;
using Xunit;

namespace Tests
{
    public class DralarenTests
    {
        // Log first (loading NLog) so FenteRia's type registry does not scan while NLog loads.
        static DralarenTests() => Log.TraceInformation("camera tests");

        [Fact]
        public void PixeLinkSensor_ConnectWithNoCamera_RaisesImagingSensorException()
        {
            using (var sensor = new PixeLinkSensor())
            {
                Assert.Empty(sensor.GetAvailableCameras());
                var e = Assert.Throws<ImagingSensorException>(() => sensor.Connect(0));
                Assert.Contains("0 device(s) are present", e.Message);
                Assert.False(sensor.IsConnected);
                Assert.Throws<ImagingSensorException>(() => sensor.DoHardwareReset());
            }
        }

        [Fact]
        public void HamamatsuSensor_DcamReportingNoCamera_FindsNoneAndConnectFails()
        {
            // DCAM answers "no camera" at start-up; the sensor takes that as zero cameras, not a fault.
            using (var sensor = new HamamatsuSensor())
            {
                Assert.Empty(sensor.GetAvailableCameras());
                var e = Assert.Throws<ImagingSensorException>(() => sensor.Connect(0));
                Assert.Contains("0 device(s) are present", e.Message);
                Assert.False(sensor.IsConnected);
                Assert.Throws<ImagingSensorException>(() => sensor.GetNextFrame());
            }
        }

        [Fact]
        public void SentechSensor_ConnectWithNoCamera_RaisesImagingSensorException()
        {
            using (var sensor = new SentechSensor())
            {
                Assert.Empty(sensor.GetAvailableCameras());
                var e = Assert.Throws<ImagingSensorException>(() => sensor.Connect(0));
                Assert.Contains("0 device(s) are present", e.Message);
                Assert.False(sensor.IsConnected);
                // No frame arrives, so waiting for the exposure fails once the wait time is up.
                var wait = System.Threading.Tasks.Task.Run(() => Assert.Throws<ImagingSensorException>(() => sensor.WaitForLastExposureComplete(50)));
                Assert.True(wait.Wait(5000));
            }
        }

        [Theory]
        [InlineData(8, 3, 0.2887f, -0.20714f)]
        [InlineData(10, 3, 12f, 0.9072f)]
        [InlineData(12, 2, 8f, 3.1f)]
        [InlineData(14, 2, 8f, 1f)]
        public void SentechSensor_NoiseAndDarkModelFollowBitDepth(int bits, int gain, float noise, float dark)
        {
            using (var sensor = new SentechSensor())
            {
                Assert.Equal(noise, sensor.ExpectedReadNoise(1, (byte)gain, (byte)bits), 4);
                Assert.Equal(dark, sensor.NominalDarkSignal(1, (byte)gain, (byte)bits), 4);
            }
        }

        // SensorBase's own rules, driven through a connected sensor whose device calls are recorded.
        [Fact]
        public void SensorBase_PutSettingsSendsOnlyWhatChanged()
        {
            using (var s = new RecordingSensor())
            {
                s.Connect(0);
                var set = new CameraSettings(2, 5, 12, ReadoutSpeed.Unknown, 2, new System.Drawing.Rectangle(0, 0, 7, 5));
                s.PutSettingsToCamera(10f, set);
                s.PutSettingsToCamera(10.0004f, set.DeepCopy());
                Assert.Equal("gain2 bin2 offset5 bits12 exp10", string.Join(" ", s.Calls));
                set.Gain = 1;
                s.PutSettingsToCamera(10.01f, set);
                Assert.Equal("gain1 bin2 offset5 bits12 exp10.01", string.Join(" ", s.Calls.GetRange(5, 5)));
                Assert.Throws<ImagingSensorException>(() => s.PutSettingsToCamera(200f, set));
            }
        }

        [Theory]
        [InlineData(3, 1, 12, 0, 7, "Gain of 3")]
        [InlineData(1, 4, 12, 0, 7, "Binning of 4")]
        [InlineData(1, 1, 10, 0, 7, "Bit depth of 10")]
        [InlineData(1, 1, 12, 9, 7, "Offset of 9")]
        [InlineData(1, 1, 12, 0, 6, "subregion")]
        public void SensorBase_RejectedSettingsChangeNothing(int gain, int bin, int bits, int offset, int roiWidth, string message)
        {
            using (var s = new RecordingSensor())
            {
                s.Connect(0);
                var set = new CameraSettings(gain, offset, bits, ReadoutSpeed.Unknown, bin, new System.Drawing.Rectangle(0, 0, roiWidth, 5));
                var e = Assert.Throws<ImagingSensorException>(() => s.PutSettingsToCamera(10f, set));
                Assert.Contains(message, e.Message);
                Assert.Empty(s.Calls);
            }
        }

        [Fact]
        public void SensorBase_AcquireMatchesArrayTypeToDepthAndSizesToBinnedRoi()
        {
            using (var s = new RecordingSensor())
            {
                s.Connect(0);
                var set = new CameraSettings(1, 0, 12, ReadoutSpeed.Unknown, 2, new System.Drawing.Rectangle(0, 0, 7, 5));
                byte[,] b = null;
                Assert.Throws<ImagingSensorException>(() => s.Acquire(10f, set, ref b));
                ushort[,] w = new ushort[3, 4];
                var same = w;
                s.Acquire(10f, set, ref w);
                Assert.Same(same, w);
                w = null;
                s.Acquire(10f, set, ref w);
                Assert.Equal(new[] { 3, 4 }, new[] { w.GetLength(0), w.GetLength(1) });
            }
        }

        class RecordingSensor : SensorBase
        {
            public readonly System.Collections.Generic.List<string> Calls = new System.Collections.Generic.List<string>();
            bool m_open;
            public RecordingSensor() : base("RecordingSensor") { }
            public override bool IsConnected => m_open;
            protected override uint GetNumberOfCameras() => 1;
            protected override void CreateDeviceList(uint n) => m_deviceDescriptionList = new System.Collections.Generic.List<Mango.Data.CameraDescription> { null };
            protected override void ConnectImpl(int devNumber) => m_open = true;
            protected override void DisconnectImpl() => m_open = false;
            protected override void ReleaseApi() { }
            protected override void CreateDescription(int devNumber) =>
                m_description = new Mango.Data.CameraDescription(0, "f", "d", "s", 12, new System.Drawing.Point(7, 5), "sensor", "cam");
            protected override void QueryCapabilities()
            {
                m_availableGains = new System.Collections.Generic.List<byte> { 1, 2 };
                m_availableBinSizes = new System.Collections.Generic.List<byte> { 1, 2 };
                m_availableBitDepths = new System.Collections.Generic.List<byte> { 8, 12 };
                m_offsetRange = new Range<ushort>(0, 5);
                m_exposureTimeRangeMs = new Range<float>(1f, 100f);
            }
            protected override void SetGain(byte gain) => Calls.Add("gain" + gain);
            protected override void SetBinning(byte binning) => Calls.Add("bin" + binning);
            protected override void SetOffset(ushort offset) => Calls.Add("offset" + offset);
            protected override void SetBitDepth(byte bitDepth) => Calls.Add("bits" + bitDepth);
            protected override float SetExposureTimeMs(float expMs) { Calls.Add("exp" + expMs.ToString(System.Globalization.CultureInfo.InvariantCulture)); return expMs; }
            protected override void AcquireWordImpl(float expMs, Mango.Data.CameraSettings settings, ushort[,] im) { }
        }
    }
}
