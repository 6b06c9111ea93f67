using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using FenteRia;
using Fluidics.Test;
using Lego.Util;
using Prinera.Fluidics;
using Microsoft.CSharp;
using Xunit;

namespace Tests
{
    public class LegoUtilTests
    {
        [Fact]
        public void SecondAlignmentAppIsRefusedWhileTheFirstHoldsItsMutex()
        {
            // Under Mono a name created with a MutexSecurity stays taken for the rest of the
            // process, so each app name can be claimed once per test run: this test claims it.
            Assert.True(AppMutexUtil.CanPhenoCyclerAlignmentAppRun(out Mutex first));
            try
            {
                Assert.False(AppMutexUtil.CanPhenoCyclerAlignmentAppRun(out Mutex second));
                Assert.Null(second);
            }
            finally
            {
                first.ReleaseMutex();
                first.Dispose();
            }
        }

        [Fact]
        public void FakeFluidicsInstrumentComesFromTheFileNamedOnTheCommandLine()
        {
            // The helper reads the app's own command line, so it runs in a small app of its own,
            // built beside this assembly (where FakeFluidicsInstruments.dll sits) and started with
            // -FluidicsConfig=<a copy of the LV2 template>.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            string config = Path.Combine(Path.GetTempPath(), "FluidicsInstrument_" + Guid.NewGuid().ToString("N") + ".xml");
            string exe = Path.Combine(dir, "FakeFluidicsApp_" + Guid.NewGuid().ToString("N") + ".exe");
            File.Copy(Path.Combine(dir, "FluidicsConfig", "LV2"), config);
            try
            {
                var options = new CompilerParameters(new[] { "System.dll", Path.Combine(dir, "LegoUtil.dll"), Path.Combine(dir, "PrineraFluidics.dll") }, exe) { GenerateExecutable = true };
                CompilerResults built = new CSharpCodeProvider().CompileAssemblyFromSource(options,
                    "class App { static void Main() { var i = Lego.Util.FakeInstrumentHelper.CreateFakeFluidicsInstrument() as Prinera.Fluidics.IConfigurableInstrument;" +
                    " System.Console.Write(i == null ? \"not configurable\" : i.LayoutVersion.ToString()); } }");
                Assert.False(built.Errors.HasErrors);
                bool mono = Type.GetType("Mono.Runtime") != null;
                var start = new ProcessStartInfo(mono ? "mono" : exe, (mono ? "\"" + exe + "\" " : "") + "\"" + FakeInstrumentHelper.FLUIDICS_CONFIG_PREFIX + "=" + config + "\"")
                { UseShellExecute = false, RedirectStandardOutput = true, WorkingDirectory = dir };
                using (Process app = Process.Start(start))
                {
                    string output = app.StandardOutput.ReadToEnd();
                    app.WaitForExit();
                    Assert.Equal("2", output);
                }
            }
            finally
            {
                File.Delete(config);
                File.Delete(exe);
            }
        }

        [Theory]
        [InlineData(0, "0 minutes")]
        [InlineData(1, "1 minute")]
        [InlineData(60, "1 minute")]
        [InlineData(61, "2 minutes")]
        public void ShortCompletionMessageRoundsUpToWholeMinutes(int seconds, string remaining)
        {
            Assert.Equal("Estimated completion time: " + remaining + " remaining", TimeEstimator.MakeShortCompletionMsg(seconds));
        }

        [Theory]
        [InlineData("2026-03-02 08:00", "2026-03-02 23:59", "today")]
        [InlineData("2026-03-02 23:50", "2026-03-03 00:10", "tomorrow")]
        [InlineData("2026-03-02 00:10", "2026-03-04 00:00", "Wednesday")]
        public void DayEstimateCountsCalendarDays(string start, string end, string day)
        {
            Assert.Equal(day, TimeEstimator.GetDayEstimate(DateTime.Parse(start), DateTime.Parse(end)));
        }

        [Theory]
        [InlineData(null, false)]
        [InlineData("", false)]
        [InlineData("not an address", false)]
        [InlineData("Ann <ann@lab.org>", false)] // parses, but to another address than was typed
        [InlineData("ann@lab.org", true)]
        public void EmailMustBeAPlainAddress(string email, bool valid)
        {
            Assert.Equal(valid, LegoUtil.EmailHasValidFormat(email));
        }
    }

    // The robot's Z ceiling on the layout-2 plate: the four corner wells against WellPlateZMaxV2.
    [Collection("ConfigUtils")]
    public class LegoUtilZMaxTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "t015_" + Guid.NewGuid().ToString("N"));

        public LegoUtilZMaxTests()
        {
            Directory.CreateDirectory(m_dir);
            ConfigUtils.ConfigFilePath = Path.Combine(m_dir, "Config.xml");
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private FluidicsTester Instrument(string layout)
        {
            string file = Path.Combine(m_dir, layout + ".xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", layout), file);
            return new FluidicsTester(file, false);
        }

        [Fact]
        public void PlateCornerAboveTheCeilingStopsTheRobotOnLayout2Only()
        {
            FluidicsTester lv2 = Instrument("LV2");
            Plate96 plate = lv2.Plate96;
            int highest = new[] { plate.GetWell(row: 0, column: 0), plate.GetWell(row: 7, column: 0), plate.GetWell(row: 0, column: 11), plate.GetWell(row: 7, column: 11) }
                .Max(w => lv2.GetHeight(w));

            ConfigUtils.Set(nameof(ConfigVariables.WellPlateZMaxV2), highest);
            LegoUtil.CheckZMaxWithinRange(lv2, true); // a corner at the ceiling passes

            ConfigUtils.Set(nameof(ConfigVariables.WellPlateZMaxV2), highest - 1);
            var e = Assert.Throws<ArgumentOutOfRangeException>(() => LegoUtil.CheckZMaxWithinRange(lv2, true));
            Assert.EndsWith(LegoUtil.SHUTDOWN_NOTICE, e.ParamName);
            e = Assert.Throws<ArgumentOutOfRangeException>(() => LegoUtil.CheckZMaxWithinRange(lv2, false));
            Assert.DoesNotContain(LegoUtil.SHUTDOWN_NOTICE, e.ParamName);

            LegoUtil.CheckZMaxWithinRange(Instrument("LV1"), true);
        }
    }
}
