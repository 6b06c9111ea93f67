using System.Collections.Generic;
using System.Drawing;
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

        [Fact]
        public void SentechGainTable_TakesSmallestSettingReachingEachFactor_AndStopsAtMaximum()
        {
            // 0.1 dB a step: each factor gets the nearest step (2 = 6.02 dB -> 60, 3 = 9.54 -> 95),
            // and a top of 130 (13 dB) ends the table before 6 (15.56 dB).
            Dictionary<byte, ushort> table = SentechSensor.BuildGainTable(130, v => v * 0.1f);
            Assert.Equal(new byte[] { 1, 2, 3, 4 }, table.Keys);
            Assert.Equal(new ushort[] { 0, 60, 95, 120 }, table.Values);
            // 3 dB steps miss 3 (9.54 dB) by more than 0.5 dB, so it is left out; 2 and 4 are kept.
            table = SentechSensor.BuildGainTable(4, v => v * 3f);
            Assert.Equal(new byte[] { 1, 2, 4 }, table.Keys);
        }

        [Fact]
        public unsafe void HamamatsuCropToRoi_PacksTheRoiRowsAtTheFrameStart()
        {
            // A 4x3 frame of 16-bit pixels with 10 bytes a row (2 bytes of padding); pixel = 10*row + column.
            const int rowBytes = 10;
            var frame = new byte[rowBytes * 3];
            fixed (byte* f = frame)
            {
                for (int r = 0; r < 3; r++)
                    for (int c = 0; c < 4; c++)
                        ((ushort*)(f + r * rowBytes))[c] = (ushort)(10 * r + c);

                HamamatsuSensor.CropToRoi(f, rowBytes, new Point(1, 1), new Size(2, 2));

                var packed = (ushort*)f;
                Assert.Equal(new ushort[] { 11, 12, 21, 22 }, new[] { packed[0], packed[1], packed[2], packed[3] });
            }
        }
    }
}
