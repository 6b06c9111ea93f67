using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using FenteRia;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using Xunit;

namespace Tests
{
    public class PrineraFluidicsTests
    {
        // The app has logged (loading NLog) before it first reads its instrument file; without that,
        // FenteRia's type registry fails under Mono while NLog loads in the middle of its scan.
        static PrineraFluidicsTests() => Log.TraceInformation("fluidics tests");

        // Every deck location a layout-2 instrument stores a position for.
        private static List<DeckLocation> Layout2Locations(Instrument i) => new List<DeckLocation>
        {
            i.Plate96.GetWell(0, 0), i.Plate96.GetWell(0, 11), i.Plate96.GetWell(7, 0), i.Plate96.GetWell(7, 11),
            i.ReservoirLeftA1, i.ReservoirLeftB1, i.ReservoirLeftC1, i.ReservoirLeftA4, i.ReservoirLeftB4, i.ReservoirLeftC4,
            i.ReservoirRightA1, i.ReservoirRightB1, i.Home, i.WastePort,
        };

        private static Instrument CalibratedLayout2()
        {
            var inst = new Instrument(2);
            int n = 0;
            foreach (DeckLocation loc in Layout2Locations(inst))
            {
                n++;
                inst.SetXYZLocation(loc, new PointD_3D(1000 * n, 2000 * n, 100 * n));
            }
            // Plate corners A1, A12 and H1 of a plate with the nominal 9 mm pitch.
            inst.SetXYZLocation(inst.Plate96.GetWell(0, 0), new PointD_3D(100000, 150000, 20000));
            inst.SetXYZLocation(inst.Plate96.GetWell(0, 11), new PointD_3D(100000, 51000, 20000));
            inst.SetXYZLocation(inst.Plate96.GetWell(7, 0), new PointD_3D(37000, 150000, 20500));
            return inst;
        }

        [Fact]
        public void LoadFromFileReadsTheFileSaveWroteAndSettersWriteItBack()
        {
            string path = Path.Combine(Path.GetTempPath(), "fluidics_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Instrument inst = CalibratedLayout2();
                inst.SetXYLocation(inst.WastePort, new Point(12345, 23456));
                inst.SetBottleTare(inst.BufferBottle, 123.5);
                inst.GramsPerVolt = 250.0;
                inst.SaveToFile(path);

                Instrument loaded = Instrument.LoadFromFile(path);
                Assert.Equal(2, loaded.LayoutVersion);
                Assert.Equal(new Point(12345, 23456), loaded.GetXYPosition(loaded.WastePort));
                Assert.Equal(inst.GetHeight(inst.ReservoirRightB1), loaded.GetHeight(loaded.ReservoirRightB1));
                Assert.Equal(123.5, loaded.m_bottleLayout.BottleTareGrams[loaded.BufferBottle.ID]);
                Assert.Equal(250.0, loaded.GramsPerVolt);

                loaded.SetHeight(loaded.WastePort, 4321);
                Assert.Equal(4321, Instrument.LoadFromFile(path).GetHeight(loaded.WastePort));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void Plate96LocatorPlacesH12FromThreeCalibratedCorners()
        {
            Instrument inst = CalibratedLayout2();
            Well h12 = inst.Plate96.GetWell(row: 7, column: 11);

            Assert.Equal(new Point(37000, 51000), inst.GetXYPosition(h12));
            Assert.Equal(20500, inst.GetHeight(h12));
        }

        [Fact]
        public void Plate96LocatorRejectsReversedCornersAndUnevenHeights()
        {
            var a1 = new PointD_3D(100000, 150000, 20000);
            var a12 = new PointD_3D(100000, 51000, 20000);
            var h1 = new PointD_3D(37000, 150000, 20000);

            Assert.Throws<PlateAlphaStepException>(() => new Plate96Locator(h1, a12, a1));
            Assert.Throws<PlateZRangeException>(() => new Plate96Locator(a1, a12, new PointD_3D(37000, 150000, 24000)));
        }

        [Fact]
        public void ReservoirHeightIsSetForItsWholeColumnAndMustBePositive()
        {
            var inst = new Instrument(1);
            foreach (Well w in new[] { inst.ReservoirLeftA1, inst.ReservoirLeftB1, inst.ReservoirLeftC1, inst.ReservoirLeftA2 })
            {
                inst.SetXYZLocation(w, new PointD_3D(5000, 5000, 1000));
            }

            inst.SetHeight(inst.ReservoirLeftB1, 7000);

            Assert.Equal(7000, inst.GetHeight(inst.ReservoirLeftA1));
            Assert.Equal(7000, inst.GetHeight(inst.ReservoirLeftC1));
            Assert.Equal(1000, inst.GetHeight(inst.ReservoirLeftA2));
            Assert.Throws<ArgumentException>(() => inst.SetHeight(inst.ReservoirLeftA1, 0));
        }

        [Fact]
        public void LeakStateHoldsBetweenThresholdsAndRejectsNegativeReadings()
        {
            Instrument.LeakSensorReading mid = LeakUtils.GetLeakSensorReading(560);

            Assert.Equal(Instrument.LeakState.Leaking, LeakUtils.GetLeakSensorState(Instrument.LeakState.Leaking, mid));
            Assert.Equal(Instrument.LeakState.Dry, LeakUtils.GetLeakSensorState(Instrument.LeakState.Dry, mid));
            Assert.Equal(Instrument.LeakState.Leaking, LeakUtils.GetLeakSensorState(Instrument.LeakState.Dry, LeakUtils.GetLeakSensorReading(500)));
            Assert.Equal(Instrument.LeakState.Dry, LeakUtils.GetLeakSensorState(Instrument.LeakState.Leaking, LeakUtils.GetLeakSensorReading(700)));
            Assert.Throws<InvalidOperationException>(() => LeakUtils.GetLeakSensorReading(-1));
        }

        [Fact]
        public void EachBottleDrawsFromItsOwnPumpPortAndOnlyOnItsLayout()
        {
            var lv2 = new Instrument(2);
            var lv1 = new Instrument(1);

            Assert.Equal(PumpChannel.AC1BufferBottle, lv2.GetPumpChannelFromId(lv2.BufferBottle.ID));
            Assert.Equal(PumpChannel.CAB2Bottle, lv2.GetPumpChannelFromId(lv2.Cab2Bottle.ID));
            Assert.Equal(PumpChannel.ACDBufferBottle, lv2.GetPumpChannelFromId(lv2.ACDBufferBottle.ID));
            Assert.Equal(PumpChannel.SampleChamber2, lv2.GetPumpChannelFromId(lv2.SampleChamber2.ID));
            Assert.Throws<InvalidOperationException>(() => lv1.GetPumpChannelFromId(lv2.Cab1Bottle.ID));
        }

        [Theory]
        [InlineData(100000, 249000, 37000, 150000, typeof(PlateNumericStepException))]        // A12 on the wrong side of A1
        [InlineData(100000, 51000, 35600, 150000, typeof(PlateNormalizedWidthException))]     // rows 9.2 mm apart
        [InlineData(100000, 51000, 37000, 152800, typeof(PlateRelativeXYContributionException))] // rows drift in Y
        [InlineData(104400, 51000, 37000, 150000, typeof(PlateRelativeYXContributionException))] // columns drift in X
        public void Plate96LocatorNamesEachWayTheCornersMissTheNominalGrid(double a12x, double a12y, double h1x, double h1y, Type rejection)
        {
            var a1 = new PointD_3D(100000, 150000, 20000);
            Assert.Throws(rejection, () => new Plate96Locator(a1, new PointD_3D(a12x, a12y, 20000), new PointD_3D(h1x, h1y, 20000)));
        }

        [Theory]
        [InlineData(0x00, RobotEnums.ErrorCode.NoError, RobotEnums.MotorStatus.Busy, false, false)]
        [InlineData(0x20, RobotEnums.ErrorCode.NoError, RobotEnums.MotorStatus.Ready, false, false)]
        [InlineData(0x44, RobotEnums.ErrorCode.LimitSwitchActivated, RobotEnums.MotorStatus.Busy, false, true)]
        [InlineData(0xA2, RobotEnums.ErrorCode.BadCommand, RobotEnums.MotorStatus.Ready, true, false)]
        public void RobotStatusByteSplitsIntoErrorReadinessAndLimitsAndTheDataFollowsIt(int status, RobotEnums.ErrorCode error,
            RobotEnums.MotorStatus motor, bool positiveLimit, bool negativeLimit)
        {
            int[] reply = { '#', 'X', status, '-', '4', '2' };

            Assert.Equal(error, RobotHelpers.ParseErrorCode(reply));
            Assert.Equal(motor, RobotHelpers.ParseMotorStatus(reply));
            Assert.Equal(positiveLimit, RobotHelpers.ParsePositiveLimitActive(reply));
            Assert.Equal(negativeLimit, RobotHelpers.ParseNegativeLimitActive(reply));
            Assert.Equal(-42, RobotHelpers.ParseData(reply));
        }

        [Fact]
        public void RobotCommandsNameTheAxisFirstAndAReplyEndsOnlyOnCrLfAfterItsStatus()
        {
            Assert.Equal("XV100" + RobotCommands.RunCmd, RobotHelpers.CreateCommand(RobotEnums.Axis.X, "V", "100"));
            Assert.Equal("Z" + RobotCommands.MotorStatusQuery, RobotHelpers.CreateQuery(RobotEnums.Axis.Z, RobotCommands.MotorStatusQuery));
            Assert.Equal("Y" + RobotCommands.QueryStr + "V", RobotHelpers.CreateQuery(RobotEnums.Axis.Y, "V"));

            var robot = new AccelCtrlCommands();
            bool Complete(string received) => robot.IsResponseComplete(new List<int>(received.Select(c => (int)c)));
            Assert.True(Complete("#X\x20\r\n"));
            Assert.True(Complete("#X\x20" + "42\r\n"));
            Assert.False(Complete("#X\r\n"));
            Assert.False(Complete("#X\x20\n\r"));
            Assert.False(Complete("#X\x20\r\n4"));
        }
    }
}
