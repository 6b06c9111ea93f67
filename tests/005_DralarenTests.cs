using Dralaren.Acquisition;
using Dralaren.Acquisition.Impl;
using FenteRia;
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
            }
        }
    }
}
