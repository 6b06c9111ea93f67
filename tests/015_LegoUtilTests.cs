using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Lego.Util;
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
    }
}
