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

        [Fact]
        public void NewScan_TakesTheNumberAfterTheSamplesHighestScanFolder()
        {
            var settings = new SampleSettings(SampleCell.Sample1, Xpd("one", 1, 0.5)) { SampleName = "S" };
            foreach (var folder in new[] { "Scan1", "Scan3", "ScanX", "Other7" })
                Directory.CreateDirectory(Path.Combine(_dir, "Study", "S", folder));

            settings.MakeTaskItem();
            Assert.Equal(4, settings.PartialTaskItem.SequenceNumber);

            settings.SampleName = "T";
            settings.MakeTaskItem();
            Assert.Equal(1, settings.PartialTaskItem.SequenceNumber);
        }

        private class Disk : IDiskSpaceInfo
        {
            public ulong AvailableMB { get; set; }
            public ulong TotalMB => AvailableMB;
            public string DrivePath => _dir;
            public string DriveName => _dir;
            private readonly string _dir = Path.GetTempPath();
        }

        [Fact]
        public void Preflight_ProteinRunIsReadyOnlyWithEveryConfirmationAndMoreDiskThanNeeded()
        {
            var dto = Load(Xpd("one", 2, 0.5), Xpd("two", 2, 0.5));
            var model = new Preflight(_instrument, dto);
            ulong needMB = new CodexDiskSpaceEstimator(dto).GetEstimatedDiskSpaceMB();
            var disk = new Disk { AvailableMB = needMB + 1 };
            model.DiskInfo = disk;
            Assert.Equal(GetReadyModelBase.InstrumentInitStatus.Success, model.InitializeInstrument(out _));
            model.Poll();

            // The RNA-only confirmations (reservoir, ACD) stay unchecked: a protein run does not need them.
            var confirmations = new Action<bool>[] { v => model.BottleFreshnessIsChecked = v, v => model.WaterAmountConfirmed = v,
                v => model.Load96WellIsChecked = v, v => model.TightenCapsIsChecked = v, v => model.AC1RingIsChecked = v };
            foreach (var confirm in confirmations) confirm(true);
            Assert.True(model.IsReady);
            foreach (var confirm in confirmations) { confirm(false); Assert.False(model.IsReady); confirm(true); }

            disk.AvailableMB = needMB;
            model.Poll();
            Assert.False(model.EnoughDiskSpace || model.IsReady);
        }
    }
}

namespace Tests
{
    using Scanner.Data;
    using SatType = Scanner.Data.SaturationProtectionType;

    /// <summary>Rules the runs rest on: experiment design loading, the load page checks, the post-processing
    /// command lines and the two-sample runner's halt rules.</summary>
    [Collection("ConfigUtils")]
    public class LegoCoreRuleTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lc011x_" + Guid.NewGuid().ToString("N"));

        public LegoCoreRuleTests() { Directory.CreateDirectory(Path.Combine(_dir, "Study")); }

        public void Dispose() { Directory.Delete(_dir, true); }

        /// <summary>An experiment design file with one DAPI item per well; "B9" is always present but skipped.</summary>
        private string Xpd(string name, string wells, int version = 2, double resolution = 0.5, string format = "protein", bool blankLast = false)
        {
            var names = wells.Split(',');
            var items = names.Select((w, i) => $"{{\"wellName\":\"{w}\",\"items\":[{{\"id\":\"" +
                (blankLast && i == names.Length - 1 ? "11111111-1111-1111-1111-111111111113" : Guid.NewGuid().ToString()) +
                "\",\"channel\":\"DAPI\",\"exposure\":10,\"markerName\":\"DAPI\"}]}")
                .Append("{\"wellName\":\"B9\",\"skipWell\":true,\"items\":[]}");
            string path = Path.Combine(_dir, "Study", name + ".xpd");
            File.WriteAllText(path, $"{{\"formatVersion\":{version},\"name\":\"{name}\",\"tissueType\":\"FFPE\",\"resolution\":" +
                resolution.ToString(System.Globalization.CultureInfo.InvariantCulture) + ",\"formatType\":\"" + format + "\"," +
                "\"channels\":[{\"name\":\"DAPI\",\"defaultExposure\":10}],\"wells\":[" + string.Join(",", items) + "]}");
            return path;
        }

        [Theory]
        [InlineData(1, 0.25, "x", 2, ExperimentType.Protein)]   // version 1: resolution and format are not read
        [InlineData(2, 0.5, "protein", 2, ExperimentType.Protein)]
        [InlineData(2, 0.25, "removable", 1, ExperimentType.RNA12)]
        [InlineData(2, 0.3, "protein", 0, null)]                 // resolution neither 0.5 nor 0.25
        [InlineData(3, 0.5, "protein", 0, null)]                 // unknown format version
        [InlineData(2, 0.5, "dna", 2, null)]                     // unknown format type
        public void ExperimentDesign_VersionResolutionAndFormatGiveBinningAndType(int version, double resolution, string format, int binning, ExperimentType? type)
        {
            string path = Xpd("e", "A1,A2", version, resolution, format, blankLast: true);
            if (binning == 0)
            {
                Assert.Throws<ArgumentException>(() => new ExperimentDescription(path));
                return;
            }
            var ed = new ExperimentDescription(path);
            Assert.Equal(binning, ed.Binning);
            Assert.Equal(new[] { "A1", "A2" }, ed.WellLocations);
            Assert.Equal(new[] { CycleType.Normal, CycleType.Blank }, ed.Cycles.Select(c => c.Type).ToArray());
            if (type == null)
                Assert.Throws<ArgumentOutOfRangeException>(() => ed.XpdType);
            else
                Assert.Equal(type, ed.XpdType);
        }

        /// <summary>The load page's check of the two samples; specs are "file:format:wells" and the first failing rule wins.</summary>
        [Theory]
        [InlineData(null, null, "a", "b", 0, "", "missing")]
        [InlineData("one:protein:A1,A2", "two:protein:A3", "a", "b", 1700, "x@y.org", "")]
        [InlineData("one:protein:A1,A2", "one:protein:A1,A2", "a", "b", 0, "", "duplicate")]
        [InlineData("one:protein:A1", "two:protein:A2", "a", "a", 0, "", "duplicate")]
        [InlineData("one:protein:A1,A2", "two:removable:A3", "a", "b", 0, "", "mix")]
        [InlineData(null, "two:protein:A3", "a", "b", 0, "", "solo")]
        [InlineData(null, "two:removable:A3", "a", "b", 0, "", "")]
        [InlineData("one:protein:A1,A2,A3,A4", "two:protein:A4,A3,A2,A1", "a", "b", 0, "", "Wells A1, A2, A3… from both experiments are used by the same cell so are not compatible.")]
        [InlineData("one:protein:A1", "two:protein:A2", "a", "b", 1701, "", "waste")]
        [InlineData("one:protein:A1", null, "", "b", 0, "", "Sample1: Missing sample name")]
        [InlineData("one:protein:A1", null, "a?b", "b", 0, "", "Invalid sample name?.")]
        [InlineData("one:protein:A1", null, "a", "b", 0, "x y", "email")]
        public void LoadCheck_ReportsTheFirstBrokenRuleOfBothSamples(string spec1, string spec2, string name1, string name2, double waste, string email, string expected)
        {
            var validator = new PhenoCyclerScanValidator { Email = email };
            foreach (var (cell, spec, name, ml) in new[] { (SampleCell.Sample1, spec1, name1, waste / 2), (SampleCell.Sample2, spec2, name2, waste / 2) })
            {
                validator.SetValidator(new SampleValidator(_dir, cell));
                var parts = spec?.Split(':');
                var settings = new SampleSettings(cell, parts == null ? null : Xpd(parts[0], parts[2], format: parts[1])) { SampleName = name };
                validator.SetExperimentSettings(cell, settings, ml);
            }
            var messages = new Dictionary<string, string>
            {
                ["missing"] = SampleValidator.MISSING_EXPERIMENT, ["duplicate"] = PhenoCyclerScanValidator.DUPLICATE_EXPERIMENT_ERROR,
                ["mix"] = validator.MIX_EXPERIMENT_ERROR, ["solo"] = validator.SOLO_EXPERIMENT_ERROR,
                ["waste"] = PhenoCyclerScanValidator.EXPERIMENT_WASTE_OVERSIZE, ["email"] = PhenoCyclerScanValidator.INVALID_EMAIL,
            };
            string want = messages.TryGetValue(expected, out var m) ? m : expected;
            Assert.Equal(want, validator.ErrorMessage);
            Assert.Equal(want == "", validator.IsValid);
        }

        private class Combine : CombinePostProcessingTask
        {
            public Combine(string refPath, SatType type) : base(
                new List<InputDescription> { new InputDescription { Path = "a.tif", SubtractAmount = 0.5, ChannelsToKeep = new[] { "DAPI", "CD3" } } },
                refPath, "to.tif", new[] { "CD3", "CD8" }, 40, type, 2) { }
            public string Args => string.Join(" ", m_args);
        }

        [Theory]
        [InlineData(SatType.Off, "-e 40")]
        [InlineData(SatType.LiveReferenceScaling, "-m 0.00 -n {n} -s {s} -p 40")]
        [InlineData(SatType.RelativeReferenceScaling, "-m {m} -n {n} -s {s} -p 40")]
        [InlineData(SatType.LiveReferenceScalingFixedExposure, "--saturation-value-unsafe-maximum")]
        public void CombineTask_WritesItsTaskFilesAndSaturationArguments(SatType type, string tail)
        {
            string refDir = Path.Combine(_dir, "ref"), refPath = Path.Combine(refDir, "ref.tif");
            var task = new Combine(refPath, type);

            tail = tail.Replace("{m}", ConfigHelper.PostProcessingMarkerQuantile.ToString("0.00"))
                .Replace("{n}", ConfigHelper.PostProcessingNuclearQuantile.ToString("0.00")).Replace("{s}", ConfigHelper.PostProcessingMapTarget.ToString());
            string data = Path.Combine(refDir, "combineData.ctf"), markers = Path.Combine(refDir, "combineMarkers.txt");
            Assert.Equal($"--task-file \"{data}\" --marker-task-file \"{markers}\" --ref-file \"{refPath}\" --to-file \"to.tif\" {tail}", task.Args);
            Assert.Equal(new[] { "\"a.tif\" -amount:0.5 -keep \"DAPI\" \"CD3\"" }, File.ReadAllLines(data));
            Assert.Equal(new[] { "CD3", "CD8" }, File.ReadAllLines(markers));
            Assert.Equal(720, task.EstimatedRunTimeSec);
        }

        private class Step : InstrumentTask<IInstrumentTask>
        {
            private readonly Action _run;
            public Step(InstrumentTaskType type, Action run) : base(type, "step", "step") { _run = run; UpdateEstimatedRunTime(1); }
            protected override void ProcessImpl() => _run();
        }

        private class Mail : IEmailSender
        {
            public readonly List<string> Errors = new List<string>();
            public string ErrorStr => null;
            public void Dispose() { }
            public bool SendCancel(string cancelStr) => true;
            public bool SendCycleStart(string sampleName, int sampleNumber, int cycle) => true;
            public bool SendError(string errorStr) { Errors.Add(errorStr); return true; }
            public bool SendImagingComplete(string sampleName) => true;
            public bool SendPostProcessingComplete(string sampleName) => true;
            public bool SendTest() => true;
        }

        /// <summary>Two groups of one task per sample; one task fails. A failed sample stops while the other goes on,
        /// unless the sampler failed or there is no other sample, which stops the whole run.</summary>
        [Theory]
        [InlineData(1, 0, InstrumentTaskType.Stain, true, RunStatus.HaltedSampleA, "Ending Sample A run. Fluidics unavailable.")]
        [InlineData(2, 1, InstrumentTaskType.Scan, true, RunStatus.HaltedSampleB, "Ending Sample B run. Scanner unavailable.")]
        [InlineData(2, 0, InstrumentTaskType.InstrumentController, true, RunStatus.HaltedGlobally, "Ending Sample B run. Sampler unavailable.")]
        [InlineData(1, 0, InstrumentTaskType.Stain, false, RunStatus.HaltedGlobally, "Ending Sample A run. Fluidics unavailable.")]
        public void Runner_HaltsOnlyTheFailedSampleUnlessTheFaultIsGlobal(int failSide, int failGroup, InstrumentTaskType failType, bool twoSamples, RunStatus status, string email)
        {
            var ran = new List<string>();
            IInstrumentTask[] Side(int side, int group) => side == 2 && !twoSamples ? new IInstrumentTask[0] : new IInstrumentTask[]
            {
                side == failSide && group == failGroup
                    ? new Step(failType, () => { lock (ran) ran.Add($"{side}{group}"); throw new InvalidOperationException("fault"); })
                    : new Step(InstrumentTaskType.Stain, () => { lock (ran) ran.Add($"{side}{group}"); })
            };
            var groups = Enumerable.Range(0, 2).Select(g => new MultiSampleTaskGroup(Side(1, g), Side(2, g))).ToList();
            var mail = new Mail();
            var runner = new MultiSampleTaskRunner(mail);

            Action run = () => runner.RunTasksInParallel(groups, new CancellationTokenSource());
            if (status == RunStatus.HaltedGlobally) Assert.Throws<AggregateException>(run); else run();

            Assert.Equal(status, runner.ProcessingStatus);
            Assert.Equal(new[] { email }, mail.Errors);
            var expected = from s in new[] { 1, 2 } from g in new[] { 0, 1 }
                           where (s == 1 || twoSamples) && !(g > failGroup && (s == failSide || status == RunStatus.HaltedGlobally))
                           select $"{s}{g}";
            Assert.Equal(expected.OrderBy(x => x), ran.OrderBy(x => x));
        }
    }
}
