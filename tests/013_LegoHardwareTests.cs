using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dralaren.Acquisition;
using Lego.Hardware;
using Lego.Hardware.Communication;
using Mango.Data;
using Scanner.Data;
using Xunit;
using Op = Lego.Hardware.Communication.DspOpCode.LegoDspOpCodes;

namespace Tests
{
    public class LegoHardwareTests
    {
        // The Lego opcodes carry the word counts the board expects: the Olympus shovel command 14 out
        // and 10 back, queries one word back, setters one word out, the shutter move two words out.
        [Fact]
        public void LegoOpcodesCarryTheBoardsWordCounts()
        {
            void Check(Op op, ushort send, ushort reply)
            {
                var size = new DspOpCode(op).BlockSize;
                Assert.Equal(send, size.SendWordCount);
                Assert.Equal(reply, size.ReplyWordCount);
            }
            Check(Op.UCBMShovelCommand, 14, 10);
            Check(Op.GetSlideCarrierStatus, 0, 1);
            Check(Op.SetBFIntensity, 1, 0);
            Check(Op.StartBFShutterMotion, 2, 0);
            Check(Op.GetSpaceMouseData, 0, 6);
            Check(Op.IlluminateBillBoardLEDs, 0, 0);
        }

        // The extra lookup-table opcodes vary in length: they have no fixed size, so sending one
        // without an explicit size fails before anything goes on the wire.
        [Fact]
        public void ExtraTableOpcodesHaveNoFixedSize()
        {
            Assert.Throws<ArgumentNullException>(() => new DspOpCode(Op.SendExtraZEntries).BlockSize);
            Assert.Throws<ArgumentNullException>(() => new DspOpCode(Op.ReadExtraPositionTableEntries).BlockSize);
        }

        // Both scanner factories open the DSP board first; with no FTDI device attached they fail
        // with the no-device error before any hardware file is read.
        [Fact]
        public void ScannerFactoriesReportNoDspBoard()
        {
            var dir = Path.GetTempPath();
            var info = new Instrument.ConnectionInformation("Lego", new[] { 1 }, new[] { new FenteRia.Range<int>(0, 1000) }, 0);
            Assert.Throws<FTDIDeviceNotFoundException>(() => SlideScannerUtils.FromConfigFile(dir, dir, info, true, false));
            Assert.Throws<FTDIDeviceNotFoundException>(() => LegoServiceSlideScannerUtils.FromConfigFile(dir, dir, info, true, false));
        }

        // The LCTF centre is kept 10 nm inside the nearest excited emission band (570-600 or 690-740)
        // and snapped to the 10 nm tuning grid.
        [Fact]
        public void LctfWavelengthStaysInsideNearestEmissionBand()
        {
            var pair = FilterFileMakerHelper.SemrockCALI0361;
            Assert.Equal(590f, LegoServiceSlideScannerUtils.LCTFWavelengthNearestTarget(pair, 600f, 10f, 10));
            Assert.Equal(700f, LegoServiceSlideScannerUtils.LCTFWavelengthNearestTarget(pair, 650f, 10f, 10));
        }

        // A query reply is read three ways: "<key>+" is a bare acknowledgement (one empty value),
        // "<key>=a,b" carries comma separated values, anything else is an error. Queries end "?1\r".
        [Fact]
        public void OlympusRepliesSplitIntoAcknowledgementValuesOrError()
        {
            var olympus = new OlympusProbe();
            Assert.Equal("MU?1\r", olympus.Query("MU"));
            Assert.Equal(new[] { "" }, olympus.Values("1MU+\r", "MU"));
            Assert.Equal(new[] { "3", "4" }, olympus.Values("MU=3,4", "MU"));
            Assert.Throws<ArgumentException>(() => olympus.Values("x\r", "MU").ToList());
        }

        private class OlympusProbe : OlympusCommandHelper
        {
            public string Query(string key) => MakeQueryString(key);
            public IEnumerable<string> Values(string reply, string key) => GetValueStrings(reply, key);
            public string Command(string key, params object[] values) => MakeCommandString(key, values);
        }

        // A reply line ends "\r\n"; the values read from it leave the terminator out, so they
        // compare equal to the value that was set (as SetParameterOnlyIfDifferent compares them).
        [Fact]
        public void OlympusQueryValuesLeaveTheReplyTerminatorOut()
        {
            var olympus = new OlympusProbe();
            Assert.Equal(new[] { "4" }, olympus.Values("1AM1=4\r\n", "AM1"));
            Assert.Equal(new[] { "3", "4" }, olympus.Values("1MU=3,4\r\n", "MU"));
        }

        // A command carries its comma separated values after "<key>=", the form a query reply
        // gives them back in; a command without values is the bare key.
        [Fact]
        public void OlympusCommandsPutTheirValuesAfterTheKey()
        {
            var olympus = new OlympusProbe();
            Assert.Equal("MU=3\r", olympus.Command("MU", 3));
            Assert.Equal("INIT=1,2\r", olympus.Command("INIT", 1, 2));
            Assert.Equal("EN\r", olympus.Command("EN"));
        }

        // Wheel and nosepiece positions outside their ranges, and the not-loaded shutter state, are
        // refused before anything is sent; an in-range request that cannot be sent (no controller)
        // leaves the recorded position and shutter state unchanged.
        [Fact]
        public void OlympusMechanismsRefuseBadSelectionsAndKeepStateWhenSendFails()
        {
            var m = new OlympusMechanisms();
            Assert.Throws<ArgumentOutOfRangeException>(() => m.SelectEpiFilter(-1));
            Assert.Throws<ArgumentOutOfRangeException>(() => m.SelectEpiFilter(8));
            Assert.Throws<ArgumentOutOfRangeException>(() => m.SelectObjective(7));
            Assert.Throws<ArgumentException>(() => m.SetFLShutter(Dralaren.Acquisition.ShutterState.NotLoaded));

            Assert.IsNotType<ArgumentOutOfRangeException>(Record.Exception(() => m.SelectEpiFilter(0)));
            Assert.IsNotType<ArgumentOutOfRangeException>(Record.Exception(() => m.SelectObjective(0)));
            Assert.NotNull(Record.Exception(() => m.SetFLShutter(Dralaren.Acquisition.ShutterState.Open)));
            Assert.Equal(-1, m.EpiWheelPosition);
            Assert.Equal(-1, m.NosepiecePosition);
            Assert.Equal(Dralaren.Acquisition.ShutterState.NotLoaded, m.ShutterState);
        }

        // The other LCTF centring branches: a target well inside a band is kept, one near a band's
        // lower edge moves up by the overlap, and a band narrower than twice the overlap gives its
        // middle (570-600 with 20 nm overlap: 585, on the grid 590).
        [Theory]
        [InlineData(720f, 10f, 720f)]
        [InlineData(695f, 10f, 700f)]
        [InlineData(595f, 20f, 590f)]
        public void LctfWavelengthBranches(float target, float overlap, float expected)
        {
            Assert.Equal(expected, LegoServiceSlideScannerUtils.LCTFWavelengthNearestTarget(FilterFileMakerHelper.SemrockCALI0361, target, overlap, 10));
        }

        /// <summary>An axis controller that takes every command and reports the axis idle.</summary>
        private sealed class IdleAxis : System.Runtime.Remoting.Proxies.RealProxy
        {
            public IdleAxis() : base(typeof(Scanner.Hardware.IMagellanAtlasAxis)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                Type type = ((System.Reflection.MethodInfo)call.MethodBase).ReturnType;
                object answer = type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        private sealed class IdleXStage : XStage
        {
            protected override Scanner.Hardware.IMagellanAtlasAxis MakeAxisController(Scanner.Hardware.Communication.EndPoint ep, Scanner.Hardware.CommandProcessor cp)
                => (Scanner.Hardware.IMagellanAtlasAxis)new IdleAxis().GetTransparentProxy();
        }

        // With the test phasing, commutation waits only while the axis is still moving after the
        // phase initialization; an axis already at rest commutates at once.
        [Fact]
        public void TestPhasingCommutationWaitsOnlyWhileTheAxisMoves()
        {
            var stage = new IdleXStage();
            stage.AttachConnection(new Scanner.Hardware.Communication.DspController());
            typeof(XYStage).GetProperty("AlgorithmicPhasingForTest", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(stage, true);
            var watch = System.Diagnostics.Stopwatch.StartNew();

            stage.CommutateMotor();

            Assert.True(stage.HomeRecorded);
            Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);
        }

        // Only the supported camera sensor is configured; any other sensor is refused.
        [Fact]
        public void SensorConfigurationRefusesUnknownSensor()
        {
            CameraDescription Camera(string sensor) => new CameraDescription(0, "", "", "", 12, new System.Drawing.Point(2048, 2048), sensor, "cam");
            Assert.Equal(SensorType.BRIGHTFIELD_TRIGGERED, new SensorConfigurationHelper(Camera("ON PYTHON")).CameraType);
            Assert.Throws<ArgumentException>(() => new SensorConfigurationHelper(Camera("on python")));
        }
    }
}

namespace Tests
{
    [Collection("ConfigUtils")]
    public class LegoHardwareRuleTests
    {
        // The BF shutter takes no state before calibration, brightness outside 0-4095 is refused,
        // and an in-range brightness or an unchanged lamp state is kept without sending anything
        // while the lamp is not in contact (no controller is attached here); only the Lego DSP
        // controller is accepted.
        [Fact]
        public void BFIlluminationGuardsShutterBrightnessAndController()
        {
            var bf = new BFIllumination();
            Assert.Throws<InvalidOperationException>(() => bf.ShutterState = ShutterState.Closed);
            Assert.Throws<ArgumentOutOfRangeException>(() => bf.Brightness = 4096);
            bf.Brightness = 4095;
            bf.LampState = LampState.Disabled;
            Assert.Throws<ArgumentException>(() => bf.AttachConnection(null));
        }

        // The scope refuses transmitted-lamp drive levels outside the lamp's range and keeps the
        // last level; an in-range level is taken.
        [Theory]
        [InlineData(-1, false)]
        [InlineData(4096, false)]
        [InlineData(4095, true)]
        public void ScopeTakesOnlyLampLevelsInTheLampsRange(int level, bool taken)
        {
            var scope = new LegoScope();
            int before = scope.TransLampLevel;
            if (taken)
                scope.SetTransLampLevel(level);
            else
                Assert.Throws<ArgumentException>(() => scope.SetTransLampLevel(level));
            Assert.Equal(taken ? level : before, scope.TransLampLevel);
        }

        private sealed class NoExclusions : System.Runtime.Remoting.Proxies.RealProxy
        {
            public NoExclusions() : base(typeof(Scanner.Acquisition.IVectorizedSlideScanner)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                if (call.MethodName != "get_FiltersExcludedFromEpiImaging")
                    return new System.Runtime.Remoting.Messaging.ReturnMessage(new NotSupportedException(call.MethodName), call);
                return new System.Runtime.Remoting.Messaging.ReturnMessage(new string[0], null, 0, call.LogicalCallContext, call);
            }
        }

        // With the LED table on, each excited band of the two Lego filter sets lights the LED the
        // Lego table names, not every LED whose wavelengths overlap its excitation.
        [Fact]
        public void LedBandsOfTheLegoFilterSetsComeFromTheTable()
        {
            string dir = Path.Combine(Path.GetTempPath(), "t013_" + Guid.NewGuid().ToString("N")), old = FenteRia.ConfigUtils.ConfigFilePath;
            Directory.CreateDirectory(dir);
            try
            {
                FenteRia.ConfigUtils.ConfigFilePath = Path.Combine(dir, "Config.xml");
                Scanner.Data.ConfigHelperBase.ConfigureLEDsFromTable = true;
                var leds = new[] { "B", "Y", "R" }.Select(n => new Scanner.Hardware.LEDBand { Name = n, WavelengthRange = new FenteRia.Range<float>(300, 900) }).ToList();
                var scanner = (Scanner.Acquisition.IVectorizedSlideScanner)new NoExclusions().GetTransparentProxy();
                var manager = new Lego.Hardware.LEDBandSelectionManager();
                string Led(FilterPair f, int band) => string.Join(",", manager.GetLEDBands(new ExcitedFilterPair(f, band), leds, scanner).Select(b => b.Name));

                Assert.Equal("Y", Led(Lego.Data.FilterInfo.DAPI_ATTO550_AF750_FILTER, 1));
                Assert.Equal("R", Led(Lego.Data.FilterInfo.DAPI_ATTO550_AF750_FILTER, 2));
                Assert.Equal("B", Led(Lego.Data.FilterInfo.FITC_CY5_FILTER, 0));
                Assert.Equal("R", Led(Lego.Data.FilterInfo.FITC_CY5_FILTER, 1));
            }
            finally
            {
                if (old != null) FenteRia.ConfigUtils.ConfigFilePath = old;
                Directory.Delete(dir, true);
            }
        }
    }
}
