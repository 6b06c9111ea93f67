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

        /// <summary>A robot controller whose motors reach every commanded step and whose encoders
        /// count two pulses per step.</summary>
        private class TwoPulseEncoders : System.Runtime.Remoting.Proxies.RealProxy
        {
            private readonly Dictionary<RobotEnums.Axis, uint> _steps = new Dictionary<RobotEnums.Axis, uint>();
            public TwoPulseEncoders() : base(typeof(IAccelCtrlCommands)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object answer = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                if (call.MethodName == "MoveAbsolute")
                    _steps[(RobotEnums.Axis)call.Args[0]] = (uint)call.Args[1];
                else if (call.MethodName == "GetMotorStatus")
                    answer = RobotEnums.MotorStatus.Ready;
                else if (call.MethodName == "GetMotorPosition" || call.MethodName == "GetEncoderPosition")
                {
                    _steps.TryGetValue((RobotEnums.Axis)call.Args[0], out uint steps);
                    answer = call.MethodName == "GetMotorPosition" ? (object)steps : (int)steps * 2;
                }
                return new System.Runtime.Remoting.Messaging.ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void RobotEncoderPositionHalvesTheTwoPulseCountsSoACheckedMovePasses()
        {
            var robot = new Robot(new RobotConfigurationVer2()) { TestAccelApi = (IAccelCtrlCommands)new TwoPulseEncoders().GetTransparentProxy() };
            robot.Connect("COM1");
            robot.Initialize();

            robot.MoveTo(new Point(100000, 50000), 20000, encoderXYTol: 50, encoderZTol: 50);

            Point xy = robot.GetEncoderPositionXYMicrons();
            Assert.InRange(xy.X, 99950, 100050);
            Assert.InRange(xy.Y, 49950, 50050);
        }

        private static string V1File(bool withHome) =>
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<FluidicsInstrument s_v=\"1\" ref=\"ref0\" subtype=\"FluidicsInstrument\">\n <Version>1</Version>\n" +
            " <DeckPositions ref=\"ref1\">\n" +
            "  <DeckPositions-k>Waste_Port</DeckPositions-k>\n  <DeckPositions-v ref=\"ref2\"><V>1</V><X>220000</X><Y>70000</Y><Z>15000</Z></DeckPositions-v>\n" +
            (withHome ? "  <DeckPositions-k>Home_Location</DeckPositions-k>\n  <DeckPositions-v ref=\"ref3\"><V>1</V><X>500</X><Y>600</Y><Z>700</Z></DeckPositions-v>\n" : "") +
            " </DeckPositions>\n <NominalVoltages ref=\"ref4\">\n" +
            "  <NominalVoltages-k>Water Bottle</NominalVoltages-k><NominalVoltages-v>0.71</NominalVoltages-v>\n" +
            "  <NominalVoltages-k>DMSO Bottle</NominalVoltages-k><NominalVoltages-v>0.72</NominalVoltages-v>\n" +
            "  <NominalVoltages-k>Buffer Bottle</NominalVoltages-k><NominalVoltages-v>0.73</NominalVoltages-v>\n" +
            "  <NominalVoltages-k>Vacuum Waste Bottle</NominalVoltages-k><NominalVoltages-v>0.74</NominalVoltages-v>\n" +
            " </NominalVoltages>\n <BottleTares ref=\"ref5\">\n" +
            "  <BottleTares-k>Water Bottle</BottleTares-k><BottleTares-v>61</BottleTares-v>\n" +
            "  <BottleTares-k>DMSO Bottle</BottleTares-k><BottleTares-v>62</BottleTares-v>\n" +
            "  <BottleTares-k>Buffer Bottle</BottleTares-k><BottleTares-v>63</BottleTares-v>\n" +
            "  <BottleTares-k>Vacuum Waste Bottle</BottleTares-k><BottleTares-v>64</BottleTares-v>\n" +
            " </BottleTares>\n <GramsPerVolt>900</GramsPerVolt>\n <VacuumTareVoltage>0.5</VacuumTareVoltage>\n <KPaPerVolt>20</KPaPerVolt>\n</FluidicsInstrument>\n";

        [Fact]
        public void Version1InstrumentFileLoadsAsLayout1WithItsOwnTaresAndAHomeAtTheOriginIfItHasNone()
        {
            string path = Path.Combine(Path.GetTempPath(), "fluidics_v1_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                File.WriteAllText(path, V1File(withHome: false));
                Instrument v1 = Instrument.LoadFromFile(path);

                Assert.Equal(1, v1.LayoutVersion);
                Assert.Equal(0.72, v1.m_bottleLayout.GetFixtureTareForWeighedBottle(v1.DmsoBottle));
                Assert.Equal(0.74, v1.m_bottleLayout.GetFixtureTareForWeighedBottle(v1.WasteBottle));
                Assert.Equal(63, v1.m_bottleLayout.GetBottleTareForWeighedBottle(v1.BufferBottle));
                Assert.Equal(15000, v1.GetHeight(v1.WastePort));
                Assert.Equal(Point.Empty, v1.GetXYPosition(v1.Home));
                Assert.Equal(0, v1.GetHeight(v1.Home));

                File.WriteAllText(path, V1File(withHome: true));
                Assert.Equal(new Point(500, 600), Instrument.LoadFromFile(path).GetXYPosition(v1.Home));

                File.WriteAllText(path, V1File(withHome: true).Replace("<Version>1</Version>", "<Version>3</Version>"));
                Assert.Throws<ArgumentOutOfRangeException>(() => Instrument.LoadFromFile(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        public void EachWeighedBottleTaresAtItsOwnScalePositionAndOtherBottlesAreRefused(int layout)
        {
            var inst = new Instrument(layout);
            PhenoCyclerBottleLayout bottles = inst.m_bottleLayout;
            var nominal = new Dictionary<AnalogInputChannel, double>
            {
                { AnalogInputChannel.RearLeftBottle, 0.580 }, { AnalogInputChannel.FrontLeftBottle, 0.765 },
                { AnalogInputChannel.FrontRightBottle, 0.715 }, { AnalogInputChannel.RearRightBottle, 0.740 },
            };
            Bottle[] weighed = layout == 1
                ? new Bottle[] { inst.WaterBottle, inst.DmsoBottle, inst.BufferBottle, inst.WasteBottle }
                : new Bottle[] { inst.Cab2Bottle, inst.BufferBottle, inst.Cab1Bottle, inst.WasteBottle };

            foreach (Bottle b in weighed)
            {
                Assert.Equal(nominal[bottles.GetInputChannelForWeighedBottle(b)], bottles.GetFixtureTareForWeighedBottle(b));
                Assert.Equal(b.EmptyWeightGrams, bottles.GetBottleTareForWeighedBottle(b));
            }
            Assert.Equal(4, weighed.Select(bottles.GetInputChannelForWeighedBottle).Distinct().Count());

            Bottle[] otherGeneration = layout == 1
                ? new Bottle[] { new AC1BottleV2(), new Cab1BufferBottle(), new ACDBufferBottle() }
                : new Bottle[] { new AC1BottleV1(), new DmsoBottle() };
            foreach (Bottle b in otherGeneration)
            {
                Assert.Throws<InvalidOperationException>(() => bottles.ValidateBottle(b));
            }
            if (layout == 2)
            {
                Assert.Throws<InvalidOperationException>(() => inst.SetNominalVoltage(inst.WaterBottle, 0.7));
                Assert.Throws<InvalidOperationException>(() => inst.SetBottleTare(inst.ACDBufferBottle, 40));
            }
        }

        [Theory]
        [InlineData(0.0, true)]
        [InlineData(5.0, true)]
        [InlineData(-0.01, false)]
        [InlineData(5.01, false)]
        public void VacuumTareVoltageIsKeptInTheFileOnlyWithinZeroToFiveVolts(double volts, bool accepted)
        {
            string path = Path.Combine(Path.GetTempPath(), "fluidics_vac_" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Instrument inst = CalibratedLayout2();
                inst.ConfigPath = path;
                if (accepted)
                {
                    inst.VacuumTareVoltage = volts;
                    Assert.Equal(volts, Instrument.LoadFromFile(path).VacuumTareVoltage);
                }
                else
                {
                    Assert.Throws<ArgumentException>(() => inst.VacuumTareVoltage = volts);
                    Assert.False(File.Exists(path));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void DeckLocationsOutsideTheLayoutAreRefusedAndTheRightReservoirColumnSharesItsHeight()
        {
            Instrument lv2 = CalibratedLayout2();
            var lv1 = new Instrument(1);

            Assert.Throws<ArgumentException>(() => lv2.SetXYLocation(lv2.Plate96.GetWell(3, 4), new Point(1, 1)));
            Assert.Throws<ArgumentException>(() => lv1.GetXYPosition(lv2.ReservoirLeftA4));
            Assert.Throws<ArgumentException>(() => lv1.SetHeight(lv2.ReservoirRightA1, 100));
            Assert.Throws<ArgumentNullException>(() => lv2.GetHeight(null));
            Assert.Throws<NotImplementedException>(() => lv2.ReservoirLeftA2);
            Assert.Throws<NotImplementedException>(() => lv1.ReservoirRightB1);
            Assert.Throws<NotImplementedException>(() => lv1.SampleChamber2);

            lv2.SetHeight(lv2.ReservoirRightB1, 9000);
            Assert.Equal(9000, lv2.GetHeight(lv2.ReservoirRightA1));
            Assert.NotEqual(9000, lv2.GetHeight(lv2.ReservoirLeftA1));
            Assert.Equal(new Point(11000, 22000), lv2.GetXYPosition(lv2.ReservoirRightA1));
        }

        [Theory]
        [InlineData("Plate_Well", 7, 11, WellType.SLAS96, "Plate_Well_H11", "Plate_Well_H12", "Plate_Well_711_ID")]
        [InlineData("96wellplate", 0, 0, WellType.SLAS96, "96wellplate_A0", "96well_plate_A1", "96wellplate_00_ID")]
        [InlineData("12wellplate", 2, 3, WellType.SLAS12, "12wellplate_C3", "12_well_plate_C4", "12wellplate_23_ID")]
        public void WellNamesCountColumnsFromZeroDisplayNamesFromOneAndRowsStopAtThePlatesEdge(string plate, int row, int col, WellType type,
            string name, string display, string id)
        {
            var well = new Well(plate, string.Empty, row, col, type);

            Assert.Equal(name, well.Name);
            Assert.Equal(display, well.DisplayName);
            Assert.Equal(id, well.ID);
            Assert.Throws<ArgumentOutOfRangeException>(() => Well.RowName(type.RowCount(), type));
            Assert.Throws<ArgumentOutOfRangeException>(() => Well.RowName(-1, type));
        }

        [Theory]
        [InlineData(0, 17, 562)]
        [InlineData(1000, 17, 6562)]   // a fifth of a 30 s stroke
        [InlineData(1000, 0, 812)]     // a fifth of a 1.25 s stroke
        public void PumpOperationTimeIsTheStrokeFractionAtTheSpeedsStrokeTimePlusTheDispenseWait(int ul, int speedCode, double expectedMs)
        {
            Assert.Equal(expectedMs, InstrumentUtils.PumpOperationTimeMsec(ul, speedCode), 0);
            Assert.Throws<KeyNotFoundException>(() => InstrumentUtils.PumpOperationTimeMsec(ul, 41));
        }

        [Fact]
        public void ParallelTasksRethrowTheFailureAndLongSleepsStopOnCancel()
        {
            var ran = new int[1];
            Action ok = () => System.Threading.Interlocked.Increment(ref ran[0]);
            Action fails = () => throw new TimeoutException("axis");

            Assert.Throws<TimeoutException>(() => new[] { ok, fails }.RunAsParallelTasks());
            Assert.Throws<AggregateException>(() => new[] { ok, fails }.RunAsParallelTasks(throwInner: false));
            Assert.Equal(2, ran[0]);

            var cancelled = new System.Threading.CancellationToken(true);
            ParallelTaskRunner.SleepWithCancel(5, cancelled);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            Assert.Throws<OperationCanceledException>(() => ParallelTaskRunner.SleepWithCancel(20000, cancelled));
            Assert.True(watch.ElapsedMilliseconds < 5000);
        }

        [Fact]
        public void ConnectWithoutTheBoardsLeavesTheInstrumentUnconnectedAndItWillNotInitializeOrHome()
        {
            using (var inst = new Instrument(2))
            {
                Assert.Throws<FTD2XX_NET.FTDI.FT_EXCEPTION>(() => inst.Connect());

                Assert.False(inst.IsConnected);
                Assert.Throws<InvalidOperationException>(() => inst.Initialize());
                Assert.Throws<InvalidOperationException>(() => inst.InitializeRobot());
                Assert.Throws<InvalidOperationException>(() => inst.ReHomeRobot());
                Assert.False(inst.IsInitialized);
            }
        }
    }
}
