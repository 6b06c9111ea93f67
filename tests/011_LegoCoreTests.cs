using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CodexOperations;
using FenteRia;
using Fluidics.Test;
using Lego.Core;
using Lego.Data;
using Mango.Data;
using Prinera.Fluidics;
using Xunit;

namespace Tests
{
    // Jobs that wait for a scanner (camera, DSP board), the Acapella engine or ImageMathNative, so not
    // tested here: the scans themselves (CodexScanOperation), mask finding, reference taking and
    // rendering, snapshots, the tubing tray check and the service page (TestFeaturePageModel).
    public class LegoCorePostProcessingTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lc011_" + Guid.NewGuid().ToString("N"));

        public LegoCorePostProcessingTests() { Directory.CreateDirectory(_dir); }

        public void Dispose() { Directory.Delete(_dir, true); }

        private string Script(string body)
        {
            string path = Path.Combine(_dir, "pp.sh");
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        [Fact]
        public void RegisterTask_RunsThePostProcessingProgramWithItsArguments()
        {
            string outFile = Path.Combine(_dir, "args.txt");
            var task = new RegisterPostProcessingTask("ref.tif", "im.tif", "to.tif", "DAPI",
                1.5, new[] { "Cy5" }, Script("printf '%s\\n' \"$@\" > \"" + outFile + "\""));

            task.Process(CancellationToken.None);

            Assert.Equal(600, task.EstimatedRunTimeSec);
            Assert.Equal(new[] { "-register", "im.tif", "-r", "ref.tif", "-o", "to.tif", "-rb", "DAPI",
                "-sub", "-subamt", 1.5.ToString("F2"), "Cy5" }, File.ReadAllLines(outFile));
        }

        [Fact]
        public void RegisterTask_ProgramFailureFailsTheTask()
        {
            var task = new RegisterPostProcessingTask("ref.tif", "im.tif", "to.tif", "DAPI", 0, null, Script("exit 3"));

            Assert.Throws<InvalidOperationException>(() => task.Process(CancellationToken.None));
        }
    }

    /// <summary>
    /// A two-sample Codex run on the simulated fluidics instrument (layout 2), its experiments
    /// loaded from experiment design files as the load page does. No scanner is attached.
    /// </summary>
    [Collection("ConfigUtils")]
    public class LegoCoreRunTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lc011r_" + Guid.NewGuid().ToString("N"));
        private readonly FluidicsTester _instrument;

        public LegoCoreRunTests()
        {
            Directory.CreateDirectory(Path.Combine(_dir, "Study"));
            ConfigUtils.ConfigFilePath = Path.Combine(_dir, "Config.xml");
            ConfigUtils.Set("ArchiveRoot", _dir);
            string instrumentFile = Path.Combine(_dir, "instrument.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV2"), instrumentFile);
            _instrument = new FluidicsTester(instrumentFile, false);
            _instrument.Connect();
        }

        public void Dispose()
        {
            _instrument.Dispose();
            Directory.Delete(_dir, true);
        }

        /// <summary>An experiment design: DAPI and CY5 in every cycle, one well per cycle.</summary>
        private string Xpd(string name, int cycles, double resolution)
        {
            var wells = Enumerable.Range(0, cycles).Select(c =>
                $"{{\"wellName\":\"A{c + 1}\",\"items\":[" +
                $"{{\"id\":\"{Guid.NewGuid()}\",\"channel\":\"DAPI\",\"exposure\":10,\"markerName\":\"DAPI\"}}," +
                $"{{\"id\":\"{Guid.NewGuid()}\",\"channel\":\"CY5\",\"exposure\":150,\"markerName\":\"CD{c}\"}}]}}");
            string path = Path.Combine(_dir, "Study", name + ".xpd");
            File.WriteAllText(path, "{\"formatVersion\":2,\"name\":\"" + name + "\",\"tissueType\":\"FFPE\",\"resolution\":" +
                resolution.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"formatType\":\"protein\"," +
                "\"channels\":[{\"name\":\"DAPI\",\"defaultExposure\":10},{\"name\":\"CY5\",\"defaultExposure\":150}]," +
                "\"wells\":[" + string.Join(",", wells) + "]}");
            return path;
        }

        private RunExperimentDto Load(string sample1Xpd, string sample2Xpd)
        {
            var load = new LoadExperimentModel(null, _instrument);
            load.Sample1Settings.SetExperimentDescription(sample1Xpd);
            load.Sample2Settings.SetExperimentDescription(sample2Xpd);
            load.BuildFluidicsOnlyExperiments();
            return new RunExperimentDto(load);
        }

        [Fact]
        public void DiskSpaceEstimate_CountsRawAndProcessedPlanesOfEachSample()
        {
            // Sample 1: 3 cycles at binning 2; sample 2: 2 cycles at binning 1, which takes 4 times the space.
            var dto = Load(Xpd("one", 3, 0.5), Xpd("two", 2, 0.25));
            dto.Sample2Settings.SaturationProtectionType = Scanner.Data.SaturationProtectionType.ProgressiveFullWell;

            ulong mb16 = (ulong)ConfigHelper.ImagePlaneMB16Bits, mb8 = (ulong)ConfigHelper.ImagePlaneMB8Bits;
            ulong sample1 = mb16 * 2 * 5 + mb8 * 2 * 2;
            ulong sample2 = 4 * (mb16 * 2 * 3 + mb16 * 2 * 1);
            Assert.Equal(sample1 + sample2, new CodexDiskSpaceEstimator(dto).GetEstimatedDiskSpaceMB());

            dto.Sample1Settings.SetExperimentDescription(null);
            dto.Sample2Settings.SetExperimentDescription(null);
            Assert.Throws<ArgumentException>(() => new CodexDiskSpaceEstimator(dto));
        }

        [Fact]
        public void TaskGroups_InterleaveTheSamplesSoOnlyOneUsesTheFluidicsAtATime()
        {
            ConfigHelper.UseFakeHardware = true;
            var dto = Load(Xpd("one", 2, 0.5), Xpd("two", 2, 0.5));
            CodexTaskFullExperiment Full(FluidicsOnlyExperiment fluidics, SampleSettings s) => new CodexTaskFullExperiment(fluidics,
                s.ExpDescription.Cycles.Select(c => new CodexScanOperation(null, null)).ToList(),
                s.ExpDescription.Cycles.Select(c => (IPostProcessingTask)new RegisterNoOpPostProcessingTask()).ToList(),
                new RegisterNoOpPostProcessingTask(), s.ExpDescription, _dir);
            var a = Full(dto.Sample1FluidicsOnlyExperiment, dto.Sample1Settings);
            var b = Full(dto.Sample2FluidicsOnlyExperiment, dto.Sample2Settings);

            var groups = new MultiSampleTaskGroupMaker(_instrument, a, "A", b, "B", null).BuildTaskGroups();

            bool Fluidics(IInstrumentTask t) => t is IFluidicsTask;
            Assert.DoesNotContain(groups, g => g.Sample1Tasks.Any(Fluidics) && g.Sample2Tasks.Any(Fluidics));

            // Each sample runs, in order: reporters on, scan, reporters off for every cycle, then its final fluidics.
            foreach (var (exp, tasks) in new[] { (a, groups.SelectMany(g => g.Sample1Tasks).ToList()), (b, groups.SelectMany(g => g.Sample2Tasks).ToList()) })
            {
                var expected = exp.CycleTasks.SelectMany(c => c.ReportersOn.GetTasks().Cast<IInstrumentTask>()
                    .Append(c.ImagingTask).Concat(c.ReportersOff.GetTasks())).Concat(exp.FinalFluidicsRun.GetTasks()).ToList();
                Assert.Equal(expected, tasks.Where(t => Fluidics(t) || t is CodexScanOperation).ToList());
            }

            // Sample B waits for sample A's first reporters-on run before its own starts.
            int FirstGroup(Func<MultiSampleTaskGroup, bool> p) => groups.FindIndex(g => p(g));
            Assert.True(FirstGroup(g => g.Sample1Tasks.Any(Fluidics)) < FirstGroup(g => g.Sample2Tasks.Any(Fluidics)));
        }

        private class Preflight : GetReadyModel
        {
            public Preflight(IInstrument i, RunExperimentDto dto) : base(i, null, dto) { }
            public void Poll() => PollSafetyStatus();
        }

        [Fact]
        public void Preflight_ReportsDoorBottlesAndWasteOfTheInstrument()
        {
            var model = new Preflight(_instrument, Load(Xpd("one", 2, 0.5), Xpd("two", 2, 0.5)));

            _instrument.OpenDoor();
            Assert.Equal(GetReadyModelBase.InstrumentInitStatus.DoorOpen, model.InitializeInstrument(out _));
            model.Poll();
            Assert.False(model.DoorClosed);
            Assert.False(model.EnoughBuffer);

            _instrument.CloseDoor();
            Assert.Equal(GetReadyModelBase.InstrumentInitStatus.Success, model.InitializeInstrument(out _));
            model.Poll();
            Assert.True(model.DoorClosed && model.IsInstrumentInitialized);
            Assert.True(model.EnoughBuffer && model.EnoughLowDMSO && model.EnoughHighDMSO && model.EnoughWasteCapacity);

            _instrument.RemoveBottle(_instrument.Cab1Bottle);
            _instrument.PlaceBottle(_instrument.WasteBottle, _instrument.WasteBottle.MaxWasteVolumeMl);
            model.Poll();
            Assert.False(model.EnoughLowDMSO);
            Assert.True(model.EnoughHighDMSO && model.EnoughBuffer);
            Assert.False(model.EnoughWasteCapacity);
        }
    }
}
