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

        // A full experiment over a sample's fluidics, with a scan and a no-op post-processing task per cycle.
        private CodexTaskFullExperiment Full(FluidicsOnlyExperiment fluidics, SampleSettings s) => new CodexTaskFullExperiment(fluidics,
            s.ExpDescription.Cycles.Select(c => new CodexScanOperation(null, null)).ToList(),
            s.ExpDescription.Cycles.Select(c => (IPostProcessingTask)new RegisterNoOpPostProcessingTask()).ToList(),
            new RegisterNoOpPostProcessingTask(), s.ExpDescription, _dir);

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

        /// <summary>A scanner that does what it is told and has nothing to say.</summary>
        private class SilentScanner : System.Runtime.Remoting.Proxies.RealProxy
        {
            public SilentScanner() : base(typeof(Lego.Acquisition.ILegoSlideScanner)) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                return new System.Runtime.Remoting.Messaging.ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>The user cancels as soon as the run shows as running, while the instrument is still
        /// initializing: the run halts as a cancel, not as an error.</summary>
        [Fact]
        public void CodexRun_ACancelDuringInstrumentInitHaltsTheRun()
        {
            ConfigHelper.UseFakeHardware = true;
            var dto = Load(Xpd("one", 2, 0.5), Xpd("two", 2, 0.5));
            dto.Sample1FullExperiment = Full(dto.Sample1FluidicsOnlyExperiment, dto.Sample1Settings);
            dto.Sample2FullExperiment = Full(dto.Sample2FluidicsOnlyExperiment, dto.Sample2Settings);
            var model = new CodexScanModel((Lego.Acquisition.ILegoSlideScanner)new SilentScanner().GetTransparentProxy(), null, _instrument, null, dto);
            model.PropertyChanged += (s, e) => { if (model.IsExperimentRunning) model.CancelRunner(); };
            var titles = new List<string>();
            var recipient = new object();
            CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.Register<object, Lego.Util.RequestResponseFromUserMessage, string>(
                recipient, Lego.Util.LegoUtil.STATUS_PANEL_CHANNEL, (r, m) => titles.Add(m.Title));
            try
            {
                model.RunCodexScanExperiment();
            }
            finally
            {
                CommunityToolkit.Mvvm.Messaging.WeakReferenceMessenger.Default.UnregisterAll(recipient);
            }

            Assert.Equal(new[] { "Experiment Halted" }, titles);
            Assert.False(model.IsExperimentRunning);
        }

        /// <summary>A scanner whose scope names every objective asked for; all the run planning asks of it.</summary>
        private class NamedObjectives : System.Runtime.Remoting.Proxies.RealProxy
        {
            public NamedObjectives(Type type) : base(type) { }
            public override System.Runtime.Remoting.Messaging.IMessage Invoke(System.Runtime.Remoting.Messaging.IMessage msg)
            {
                var call = (System.Runtime.Remoting.Messaging.IMethodCallMessage)msg;
                object answer = call.MethodName == "get_ScopeInfo" ? new NamedObjectives(typeof(Dralaren.Acquisition.IMicroscopeInfo)).GetTransparentProxy()
                    : new Objective((string)call.Args[0], 40);
                return new System.Runtime.Remoting.Messaging.ReturnMessage(answer, null, 0, call.LogicalCallContext, call);
            }
        }

        /// <summary>The run's final combine step keeps the first cycle's DAPI (the focus channel) and each later cycle's markers.</summary>
        [Fact]
        public void CodexRunPlan_CombinesTheFirstCyclesDapiWithTheMarkersOfTheOthers()
        {
            var settings = new SampleSettings(SampleCell.Sample1, Xpd("plan", 3, 0.5)) { SampleName = "S" };
            settings.MakeTaskItem();
            var scanner = (Lego.Acquisition.ILegoSlideScanner)new NamedObjectives(typeof(Lego.Acquisition.ILegoSlideScanner)).GetTransparentProxy();

            new CodexImagingMaker(scanner, null, null, null, null, null).CreateFinalPostProcessing(
                new global::Scanner.Data.TaskItem(settings.PartialTaskItem), settings.ExpDescription, global::Scanner.Data.SaturationProtectionType.Off);

            string temp = Path.Combine(_dir, "Study", "S", "Scan1", "Temp");
            Assert.Equal(new[] { "DAPI", "CD1", "CD2" }, File.ReadAllLines(Path.Combine(temp, "combineMarkers.txt")));
            string Keep(string channel) => $"-keep \"{scanner.GetExcitedFilterPair(channel).ExcitedBand}\"";
            Assert.Equal(new[] { Keep("DAPI"), Keep("CY5"), Keep("CY5") },
                File.ReadAllLines(Path.Combine(temp, "combineData.ctf")).Select(l => l.Substring(l.IndexOf("-keep"))));
        }

        private class Preflight : GetReadyModel
        {
            public Preflight(IInstrument i, RunExperimentDto dto) : base(i, null, dto) { }
            public void Poll() => PollSafetyStatus();
        }

        [Fact]
        public void Preflight_ReportsDoorBottlesAndWasteOfTheInstrument()
        {
            var dto = Load(Xpd("one", 2, 0.5), Xpd("two", 2, 0.5));
            var model = new Preflight(_instrument, dto);
            var other = new Preflight(_instrument, dto);

            _instrument.OpenDoor();
            Assert.Equal(GetReadyModelBase.InstrumentInitStatus.DoorOpen, model.InitializeInstrument(out _));
            model.Poll();
            Assert.False(model.DoorClosed);
            Assert.False(model.EnoughBuffer);

            _instrument.CloseDoor();
            Assert.Equal(GetReadyModelBase.InstrumentInitStatus.Success, model.InitializeInstrument(out _));
            model.Poll();
            Assert.True(model.DoorClosed && model.IsInstrumentInitialized);
            // A page made before the instrument was initialized learns it when it asks.
            Assert.Equal(GetReadyModelBase.InstrumentInitStatus.Success, other.InitializeInstrument(out _));
            Assert.True(other.IsInstrumentInitialized);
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

        private class BlankCheck : BlankFlowCellModel
        {
            public BlankCheck(Lego.Acquisition.ILegoSlideScanner s, IInstrument i, RunExperimentDto dto) : base(s, i, dto) { }
            public void Poll() => PollSafetyStatus();
        }

        /// <summary>The operator takes the carrier out and plugs it back in while the check polls: the
        /// removal stays seen, so the blank check can become ready.</summary>
        [Fact]
        public void BlankFlowCell_IsReadyAfterTheCarrierIsRemovedAndPluggedBackIn()
        {
            var carrier = LegoCarrierStatus.LegoCarrierType.Default_W300;
            var scanner = new LegoCoreNoticeAndCheckTests.Answers(typeof(Lego.Acquisition.ILegoSlideScanner), m => m == "GetCarrierType" ? (object)carrier : null);
            var model = new BlankCheck((Lego.Acquisition.ILegoSlideScanner)scanner.GetTransparentProxy(), _instrument, Load(null, null));
            model.BlankFlowCellLoaded = model.VacuumCheckWasRun = true;
            model.Poll();
            Assert.False(model.CarrierRemoved);

            carrier = LegoCarrierStatus.LegoCarrierType.Missing;
            model.Poll();
            carrier = LegoCarrierStatus.LegoCarrierType.Default_W300;
            model.CarrierConnected = true;
            model.Poll();
            Assert.True(model.CarrierRemoved && model.IsReady);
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

namespace Tests
{
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using Dralaren.Acquisition;
    using Lego.Acquisition;
    using Lego.Util;
    using Prinera.Fluidics.Hardware;
    using Scanner.Data;
    using FilterInfo = Lego.Data.FilterInfo;
    using SatType = Scanner.Data.SaturationProtectionType;
    using DataFormat = Lego.Core.ProtocolHelpers.DataFormatTypes;

    /// <summary>Rules of the e-mail notices, the data format choice, the fault sorting that ends a run, the
    /// vacuum (tubing) check on the simulated instrument and the reference dashboard's checks.</summary>
    [Collection("ConfigUtils")]
    public class LegoCoreNoticeAndCheckTests
    {
        private class Notices : IEmailSender
        {
            public readonly List<string> Sent = new List<string>();
            public string ErrorStr => null;
            public void Dispose() { }
            public bool SendCancel(string cancelStr) { Sent.Add("cancel " + cancelStr); return true; }
            public bool SendCycleStart(string sampleName, int sampleNumber, int cycle) { Sent.Add($"cycle {sampleName} {sampleNumber} {cycle}"); return true; }
            public bool SendError(string errorStr) { Sent.Add("error " + errorStr); return true; }
            public bool SendImagingComplete(string sampleName) { Sent.Add("imaged " + sampleName); return true; }
            public bool SendPostProcessingComplete(string sampleName) { Sent.Add("processed " + sampleName); return true; }
            public bool SendTest() { Sent.Add("test"); return true; }
        }

        [Theory]
        [InlineData(EmailTaskType.StartCycle, 4, "cycle S 2 4")]
        [InlineData(EmailTaskType.ImagingComplete, null, "imaged S")]
        [InlineData(EmailTaskType.PostProcessingComplete, null, "processed S")]
        [InlineData(EmailTaskType.StartCycle, null, null)]       // a cycle-start notice needs its cycle
        public void EmailTask_SendsTheNoticeOfItsTypeAndNoneWithoutASender(EmailTaskType type, int? cycle, string expected)
        {
            var mail = new Notices();
            if (expected == null)
            {
                Assert.Throws<ArgumentException>(() => new EmailerTask(mail, type, "S", 2, cycle));
                return;
            }
            new EmailerTask(mail, type, "S", 2, cycle).Process(CancellationToken.None);
            Assert.Equal(new[] { expected }, mail.Sent);
            new EmailerTask(null, type, "S", 2, cycle).Process(CancellationToken.None);
        }

        [Theory]
        [InlineData(SatType.Disabled, DataFormat.Extended)]
        [InlineData(SatType.RelativeReferenceScaling, DataFormat.Standard)]
        public void DataFormat_FollowsTheProtectionTypeAndSetsItsOwnDefault(SatType given, DataFormat format)
        {
            var model = new SaturationProtectionModel(given, SatType.LiveReferenceScaling);
            Assert.Equal(format, model.SelectedDataFormat);
            Assert.Equal(given, model.SaturationProtection);

            model.SelectedDataFormat = format;   // choosing the same format again keeps the type
            Assert.Equal(given, model.SaturationProtection);
            model.SelectedDataFormat = DataFormat.Extended;
            model.SelectedDataFormat = DataFormat.Standard;
            Assert.Equal(SatType.LiveReferenceScaling, model.SaturationProtection);
            model.SelectedDataFormat = DataFormat.Extended;
            Assert.Equal(SatType.Disabled, model.SaturationProtection);
        }

        /// <summary>Which faults stop the robot, mark a leak or mean the scope is lost: one level of wrapping
        /// or an aggregate's direct members count; the scope check does not open aggregates.</summary>
        [Theory]
        [InlineData("robot", true, false, false)]
        [InlineData("wrap:motion", true, false, false)]
        [InlineData("agg:robot", true, false, false)]
        [InlineData("wrap:wrap:robot", false, false, false)]
        [InlineData("leak", false, true, false)]
        [InlineData("agg:leak", false, true, false)]
        [InlineData("wrap:timeout", false, false, true)]
        [InlineData("olympus", false, false, true)]
        [InlineData("agg:timeout", false, false, false)]
        [InlineData("systimeout", false, false, false)]
        public void ErrorUtils_SortsTheFaultsThatEndARun(string spec, bool critical, bool leak, bool scope)
        {
            Exception Make(string s)
            {
                int colon = s.IndexOf(':');
                string head = colon < 0 ? s : s.Substring(0, colon), rest = colon < 0 ? null : s.Substring(colon + 1);
                switch (head)
                {
                    case "wrap": return new InvalidOperationException("x", Make(rest));
                    case "agg": return new AggregateException(new Exception("other"), Make(rest));
                    case "robot": return new RobotIrrecoverableLostStepsException("lost");
                    case "motion": return new RobotCriticalMotionException("motion");
                    case "leak": return new LeakDetectedException();
                    case "timeout": return new Scanner.Hardware.CommandProcessor.TimeoutException("t", 1);
                    case "olympus": return new Lego.Hardware.OlympusCommandException("c", "r");
                    default: return new TimeoutException("t");
                }
            }
            var ex = Make(spec);
            Assert.Equal(critical, ErrorUtils.IsCriticalRobotError(ex));
            Assert.Equal(leak, ErrorUtils.IsFlowCellLeaking(ex));
            Assert.Equal(scope, ex.IsScopeCommException());
        }

        /// <summary>The simulated pump pulls -60 on the pump line and nothing on the return line.</summary>
        [Theory]
        [InlineData(-70, -50, -1, 1, null)]
        [InlineData(-18, -4.5, -1, 1, "pump")]
        [InlineData(-70, -50, -5.5, -0.3, "return")]
        public void VacuumCheck_PassesOnlyWithBothLinesInRangeAndTurnsTheVacuumOff(double pumpMin, double pumpMax, double retMin, double retMax, string failing)
        {
            string dir = Path.Combine(Path.GetTempPath(), "lc011v_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                ConfigUtils.ConfigFilePath = Path.Combine(dir, "Config.xml");
                string Key(int id) => Lego.Data.TextLookup.GetKeyString(id);
                ConfigUtils.Set(Key(-824913571), 0);
                ConfigUtils.Set(Key(-824913423), pumpMin);
                ConfigUtils.Set(Key(-824913429), pumpMax);
                ConfigUtils.Set(Key(-824913659), retMin);
                ConfigUtils.Set(Key(-824913631), retMax);
                string instrumentFile = Path.Combine(dir, "instrument.xml");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV2"), instrumentFile);
                using (var instrument = new FluidicsTester(instrumentFile, false))
                {
                    instrument.Connect();
                    bool ok = new VacuumChecker(instrument).Run(out string message);

                    Assert.Equal(failing == null, ok);
                    Assert.Equal(0.0, instrument.ReadPumpVacuum());
                    if (failing == null)
                        Assert.Null(message);
                    else
                        Assert.Equal(new[] { failing }, new[] { "pump", "return" }.Where(l => message.Contains($"{l} line")));
                }
            }
            finally { Directory.Delete(dir, true); }
        }

        /// <summary>A scanner that answers only what the dashboard's checks ask.</summary>
        internal class Answers : RealProxy
        {
            private readonly Func<string, object> _answer;
            public Answers(Type type, Func<string, object> answer) : base(type) { _answer = answer; }
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(_answer(call.MethodName), null, 0, call.LogicalCallContext, call);
            }
        }

        [Theory]
        [InlineData(0.19, false)]
        [InlineData(1.01, false)]
        [InlineData(0.2, true)]
        [InlineData(0.5, true)]
        public void MaskFinding_SensitivityStaysWithinItsRangeAndRoisNeedAnOverview(double sensitivity, bool accepted)
        {
            var scanner = (ILegoSlideScanner)new Answers(typeof(ILegoSlideScanner),
                m => m == "Get_MPP" ? new SizeD(0.5, 0.5) : m == "get_VirtualSensorPatch" ? new System.Drawing.Rectangle(0, 0, 1000, 1000) : null).GetTransparentProxy();
            var model = new MaskFindingModel(scanner, null);

            if (accepted)
                model.Sensitivity = sensitivity;
            else
                Assert.Throws<ArgumentOutOfRangeException>(() => model.Sensitivity = sensitivity);
            Assert.Equal(accepted ? sensitivity : 1.0, model.Sensitivity);
            Assert.Throws<InvalidOperationException>(() => model.RoiCollection = new[] { new System.Drawing.Rectangle(0, 0, 5, 5) });
        }

        [Fact]
        public void Channels_TakeTheAcquisitionOrderAndTheirBandOfTheSharedFilter()
        {
            ILegoSlideScanner none = null;
            Assert.Equal(new[] { "DAPI", "ATTO550", "FITC", "CY5" },
                none.ChannelsInAcquisitionOrder(new[] { "CY5", "Other", "FITC", "DAPI", "ATTO550", "DAPI" }));
            var bands = new Dictionary<string, string>
            {
                ["DAPI"] = FilterInfo.DAPI_ATTO550_AF750_AS_DAPI_EX_FILTER_ID, ["ATTO550"] = FilterInfo.DAPI_ATTO550_AF750_AS_ATTO550_EX_FILTER_ID,
                ["AF750"] = FilterInfo.DAPI_ATTO550_AF750_AS_AF750_EX_FILTER_ID, ["FITC"] = FilterInfo.FITC_CY5_AS_FITC_EX_FILTER_ID,
                ["CY5"] = FilterInfo.FITC_CY5_AS_CY5_EX_FILTER_ID,
            };
            Assert.Equal(bands.Values, bands.Keys.Select(c => none.GetExcitedFilterPair(c).IDString));
            Assert.Throws<ArgumentException>(() => none.GetExcitedFilterPair("dapi"));
        }

        /// <summary>A fresh-frozen PhenoCycler slide is scanned in every Codex band but the tissue
        /// autofluorescence one; an FFPE slide keeps that band and leaves out the background one.</summary>
        [Fact]
        public void PhenoCyclerChannels_FreshFrozenLeavesOutAutofluorescenceAndFfpeTheBackground()
        {
            string autofluorescence = FilterFileMakerHelper.TrnAutofluorescenceFluorophoreBandString;
            string background = FilterFileMakerHelper.TrnBackgroundFluorophoreBandString;
            string[] Bands(ExcitedFilterPair[] filters) => filters.Select(f => f.ExcitedBand).ToArray();

            Assert.Equal(Bands(FiltersHelper.CodexFilters).Where(b => b != autofluorescence), Bands(FiltersHelper.PhenoCyclerFFFiltersInAcquisitionOrder));
            Assert.Equal(Bands(FiltersHelper.CodexFilters).Where(b => b != background), Bands(FiltersHelper.PhenoCyclerFFPEFiltersInAcquisitionOrder));
        }

        private class FinalBlank : RegisterFinalBlankCycleTask
        {
            public FinalBlank() : base("ref.tif", "im.tif", "to.tif", "DAPI") { }
            public string[] Args => m_args.ToArray();
        }

        [Fact]
        public void FinalBlankRegistration_SubtractsNothing()
        {
            Assert.Equal(new[] { "-register", "\"im.tif\"", "-r", "\"ref.tif\"", "-o", "\"to.tif\"", "-rb", "\"DAPI\"" }, new FinalBlank().Args);
        }

        [Fact]
        public void ReferenceDashboard_ChecksCarrierObjectiveAndEveryCodexFilter()
        {
            var filters = FiltersHelper.CodexFilters.Select(f => f.FilterPair).GroupBy(f => f.IDString).Select(g => g.First()).ToList();
            string objective = "20XLWD";
            var carrier = LegoCarrierStatus.LegoCarrierType.CODEX_REFERENCEDVDSLIDEGJB;
            var scope = (IMicroscopeInfo)new Answers(typeof(IMicroscopeInfo), m =>
                m == "get_Filters" ? filters : m == "get_Objectives" ? (object)new[] { new Objective(objective, 20) } : null).GetTransparentProxy();
            var scanner = (ILegoSlideScanner)new Answers(typeof(ILegoSlideScanner), m =>
                m == "get_ScopeInfo" ? scope : m == "GetCarrierType" ? carrier : null).GetTransparentProxy();
            var shown = new List<ShowMessageArgs>();
            bool answer = true;
            var model = new DashBoardModel(scanner);
            model.ShowInfoEvent += (s, e) => { shown.Add(e); return answer; };

            Assert.True(model.ConfirmFilters() && model.Confirm20XLWD());
            Assert.True(model.CheckCarrierOnStage());
            answer = false;
            Assert.False(model.CheckCarrierOnStage());
            Assert.Equal(2, shown.Count);
            Assert.All(shown, e => Assert.Equal(ShowMessageArgs.MessageBoxTypeEnum.OKCancel, e.MessageBoxType));

            shown.Clear();
            answer = true;
            var missing = filters[1];
            filters.RemoveAt(1);
            objective = "20xLWD";
            carrier = LegoCarrierStatus.LegoCarrierType.GlassSlideCarrierV1;
            Assert.False(model.ConfirmFilters());
            Assert.False(model.Confirm20XLWD());
            Assert.False(model.CheckCarrierOnStage());
            Assert.All(shown, e => Assert.Equal(ShowMessageArgs.MessageBoxTypeEnum.Error, e.MessageBoxType));
            Assert.Equal(3, shown.Count);
            string bands = string.Join(", ", FiltersHelper.CodexFilters.Where(f => f.FilterPair.IDString == missing.IDString).Select(f => f.ExcitedBand));
            Assert.Contains(bands + Environment.NewLine, shown[0].Message);
            Assert.DoesNotContain(FiltersHelper.CodexFilters.First(f => f.FilterPair.IDString != missing.IDString).ExcitedBand, shown[0].Message);
        }
    }
}
