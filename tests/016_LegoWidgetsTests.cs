using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Windows;
using CommunityToolkit.Mvvm.Messaging;
using FenteRia;
using Fluidics.Test;
using Lego.Acquisition;
using Lego.Core;
using Lego.Data;
using Lego.Util;
using Lego.Widgets;
using Lego.Widgets.Wizard;
using Mango.Data;
using Mango.WPFWidgets;
using Prinera.Fluidics;
using Xunit;

namespace Tests
{
    public class LegoWidgetsTests
    {
        private enum Progress { Start, Middle, End }

        private class ThreeStepWizard : BaseWizardModel
        {
            public ThreeStepWizard() : base(new Step("Start", "Begin here.", Progress.Start))
            {
                CreateSteps();
            }

            public override void CreateSteps()
            {
                OrganizeSteps(new List<Step> { StartStep, new Step("Middle", "Go on.", Progress.Middle), new Step("End", "Done.", Progress.End) });
            }
        }

        [Fact]
        public void WizardMovesForwardAndBackThroughItsSteps()
        {
            var wizard = new ThreeStepWizard();
            int changes = 0;
            wizard.StepChangeEvent += () => changes++;
            Assert.Equal(Progress.Start, wizard.CurrentStep.Status);

            wizard.OnNextStep();
            Assert.Equal(Progress.Middle, wizard.CurrentStep.Status);
            Assert.Equal("End", wizard.CurrentStep.NextButtonText);
            wizard.OnPreviousStep();
            Assert.Equal(Progress.Start, wizard.CurrentStep.Status);
            Assert.False(wizard.ForwardProgress);

            wizard.OnNextStep();
            wizard.OnNextStep();
            Assert.Equal(Progress.End, wizard.CurrentStep.Status);
            Assert.Null(wizard.CurrentStep.NextStep);
            // from the last step, "previous" restarts the wizard
            wizard.OnPreviousStep();
            Assert.Equal(Progress.Start, wizard.CurrentStep.Status);
            Assert.Equal(5, changes);
        }

        [Fact]
        public void PreStepHandlerCanVetoOneStepChange()
        {
            var wizard = new ThreeStepWizard();
            bool veto = true;
            wizard.PreStepChangeEvent += () => { wizard.CancelStepSwitch = veto; veto = false; };

            wizard.OnNextStep();
            Assert.Equal(Progress.Start, wizard.CurrentStep.Status);
            wizard.OnNextStep();
            Assert.Equal(Progress.Middle, wizard.CurrentStep.Status);
        }

        /// <summary>A wizard that brings no start step: it starts at the first ProgressState.</summary>
        private class ObjectiveWizard : BaseWizardModel
        {
            public enum ProgressState { Begin, Align, Done }

            public override void CreateSteps()
            {
                OrganizeSteps(new List<Step> { StartStep, new Step("Continue with the 10x objective", "Align.", ProgressState.Align),
                    new Step("Restart", "Save.", ProgressState.Done, "Restart the wizard") });
            }
        }

        [Fact]
        public void WizardViewShrinksLongButtonLabelsAndShowsRestartAsStart()
        {
            var vm = new BaseWizardVM(new ObjectiveWizard());
            vm.PrepareToShow();
            Assert.Equal(ObjectiveWizard.ProgressState.Begin, vm.Status);
            Assert.Equal((11, "Normal"), (vm.NextButtonFontSize, vm.NextButtonFontWeight)); // 31 characters

            vm.NextStepCommand.Execute(null);
            Assert.Equal((14, "Bold"), (vm.NextButtonFontSize, vm.NextButtonFontWeight));
            Assert.Equal("Instructions (Continue with the 10x objective)", vm.InstructionsText);

            vm.NextStepCommand.Execute(null);
            Assert.Equal(ObjectiveWizard.ProgressState.Done, vm.Status);
            Assert.Equal("Instructions (Start)", vm.InstructionsText);

            vm.AllowNextButton = false;
            Assert.False(vm.NextStepCommand.CanExecute(null));
        }

        /// <summary>The scanner as the stage and live-view models drive it: records each call.</summary>
        private class ScannerCalls : RealProxy
        {
            public readonly List<(string Name, object Arg)> Calls = new List<(string, object)>();
            public ScannerCalls() : base(typeof(ILegoSlideScanner)) { }
            public ILegoSlideScanner Proxy => (ILegoSlideScanner)GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Calls.Add((call.MethodName, call.ArgCount > 0 ? call.GetArg(0) : null));
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        [Fact]
        public void StageMovesOutsideTheLimitsAreDropped()
        {
            var scanner = new ScannerCalls();
            var xy = new XYStageVM(scanner.Proxy);
            WeakReferenceMessenger.Default.Send(new XYStageLimitsMessage(new RectangleD(0, 0, 100, 100)));
            xy.XSliderMoveCommand.Execute(50.0);
            xy.XSliderMoveCommand.Execute(100.0); // the right edge is outside
            Assert.Equal(100, xy.XRegionMax);
            WeakReferenceMessenger.Default.Send(new XYStageLimitsMessage(RectangleD.Empty)); // no limits
            xy.XSliderMoveCommand.Execute(500.0);
            Assert.Equal(new[] { 50.0, 500.0 }, scanner.Calls.ConvertAll(c => ((PointD)c.Arg).X));

            scanner.Calls.Clear();
            var z = new ZStageVM(scanner.Proxy); // -100 to 100 until an objective sets the range
            foreach (double target in new[] { 100.0, 100.5, -100.0, -100.5 })
                z.ZSliderMoveCommand.Execute(target);
            Assert.Equal(new object[] { 100.0, -100.0 }, scanner.Calls.ConvertAll(c => c.Arg));
        }

        [Fact]
        public void LiveViewStreamsOnlyWhileShownAndStopsOnce()
        {
            var scanner = new ScannerCalls();
            var vm = new LiveViewVM(scanner.Proxy);
            bool streaming = false;
            var switches = new List<bool>();
            vm.GetIsStreamingEvent += () => streaming;
            vm.StartStopStreamEvent += on => { switches.Add(on); streaming = on; };
            vm.PrepareToShow();

            WeakReferenceMessenger.Default.Send(new LiveViewStreamingMessage(true));
            WeakReferenceMessenger.Default.Send(new LiveViewStreamingMessage(true));
            Assert.True(vm.ShowStream);
            vm.Sharpness = 42;
            WeakReferenceMessenger.Default.Send(new LiveViewStreamingMessage(false));
            WeakReferenceMessenger.Default.Send(new LiveViewStreamingMessage(false));
            Assert.Equal(new[] { true, false }, switches);
            Assert.Equal((0, false), (vm.Sharpness, vm.ShowStream));
            Assert.Equal(new[] { ("SetupForImagingMode", (object)EImagingMode.im_Unknown) }, scanner.Calls);

            vm.PrepareToHide();
            WeakReferenceMessenger.Default.Send(new LiveViewStreamingMessage(true));
            Assert.Equal(2, switches.Count);
        }
    }

    // The preflight routine on the simulated instrument: door, bottles, vacuum, disk, then the
    // user's go-ahead; the archive drive is the temp folder's.
    [Collection("ConfigUtils")]
    public class SafetyDanceStateMachineTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "t016_" + Guid.NewGuid().ToString("N"));
        private readonly FluidicsTester m_instrument;
        private readonly User m_user = new User();
        private readonly ParkCounter m_scanner = new ParkCounter();
        private readonly List<string> m_progress = new List<string>();

        public SafetyDanceStateMachineTests()
        {
            Directory.CreateDirectory(m_dir);
            ConfigHelper.InitConfig(Path.Combine(m_dir, "Config.xml"));
            ConfigUtils.Set("ArchiveRoot", m_dir);
            ConfigUtils.Set(TextLookup.GetKeyString(-824913571), 0); // vacuum settling time, s
            // Pass ranges around what the simulated pump reads (kPa): the pump line at -60, the
            // return line at ambient while only the sample valve is open.
            ConfigUtils.Set(TextLookup.GetKeyString(-824913423), -65.0);
            ConfigUtils.Set(TextLookup.GetKeyString(-824913429), -55.0);
            ConfigUtils.Set(TextLookup.GetKeyString(-824913659), -1.0);
            ConfigUtils.Set(TextLookup.GetKeyString(-824913631), 0.0);
            m_instrument = new FluidicsTester(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV2"), false);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        private class User : IModalDialogService
        {
            public readonly Queue<bool> Answers = new Queue<bool>();
            public readonly List<string> Warnings = new List<string>();
            public void ShowInfoMessageBoxWithOK(string message, string title) { }
            public bool ShowInfoMessageBoxWithYesNo(string message, string title) => true;
            public bool ShowInfoMessageBoxWithOKCancel(string message, string title) => true;
            public string LastWarning;
            public void ShowWarningMessageBoxWithOK(string message, string title) { Warnings.Add(title); LastWarning = message; }
            public bool ShowWarningMessageBoxWithOKCancel(string message, string title) => Answers.Count == 0 || Answers.Dequeue();
            public MessageBoxResult ShowInfoMessageBoxWithYesNoCancel(string message, string title) => MessageBoxResult.Yes;
        }

        /// <summary>The scanner, only parked by the routine: counts the parks.</summary>
        private class ParkCounter : RealProxy
        {
            public int Parks;
            public ParkCounter() : base(typeof(ILegoSlideScanner)) { }
            public ILegoSlideScanner Proxy => (ILegoSlideScanner)GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                Assert.Equal(nameof(ILegoSlideScanner.ParkSafelyAtLoadPoint), call.MethodName);
                Parks++;
                return new ReturnMessage(null, null, 0, call.LogicalCallContext, call);
            }
        }

        private class Preflight : SafetyDanceStateMachine, IEstimateDiskSpace
        {
            private readonly ulong m_mbNeeded;

            public Preflight(IModalDialogService user, ILegoSlideScanner scanner, IInstrument instrument, BottleStatus bottles, ulong mbNeeded)
                : base(user, scanner, instrument)
            {
                m_mbNeeded = mbNeeded;
                BottleStatus = bottles;
                DiskSpaceEstimator = this;
                m_queries = new List<(State, string, string)> { (State.BottleStatus, "Fill the bottles, then press OK.", "Bottles") };
                m_functions = new Dictionary<State, (List<Func<bool>>, State)>
                {
                    { State.Door, (new List<Func<bool>> { CloseDoor }, State.BottleStatus) },
                    { State.BottleStatus, (new List<Func<bool>> { CheckBottleStatus }, State.Lines) },
                    { State.Lines, (new List<Func<bool>> { CheckVacuum }, State.DiskSpace) },
                    { State.DiskSpace, (new List<Func<bool>> { CheckDiskSpace }, State.ReadyForScan) },
                    { State.ReadyForScan, (new List<Func<bool>> { () => ReadyForScan("Start the scan?") }, State.Success) },
                };
            }

            protected override State DefaultState => State.Door;

            public ulong GetEstimatedDiskSpaceMB() => m_mbNeeded;
        }

        private class Recorder : IProgress<string>
        {
            private readonly List<string> m_into;
            public Recorder(List<string> into) { m_into = into; }
            public void Report(string value) { if (value.Length > 0) m_into.Add(value.Split(' ')[0]); }
        }

        private Preflight Run(ulong mbNeeded)
        {
            var bottles = new BottleStatus(m_instrument, new Dictionary<ReagentBottle, double> { { m_instrument.BufferBottle, 100 } });
            var preflight = new Preflight(m_user, m_scanner.Proxy, m_instrument, bottles, mbNeeded);
            preflight.RunSafetyCheck(new Recorder(m_progress));
            return preflight;
        }

        private class Drive : IDiskSpaceInfo
        {
            public Drive(ulong availableMB) { AvailableMB = availableMB; }
            public string DrivePath => "D:\\";
            public string DriveName => "D:";
            public ulong AvailableMB { get; }
            public ulong TotalMB => AvailableMB;
        }

        [Theory]
        [InlineData(101, 100, null)]
        [InlineData(100, 100, "1 MB")] // equal is not enough
        [InlineData(0, 2047, "2 GB")]
        public void DiskNeedsMoreThanTheEstimateAndNamesWhatToDelete(ulong availableMB, ulong neededMB, string toDelete)
        {
            var preflight = new Preflight(m_user, m_scanner.Proxy, m_instrument, null, neededMB) { m_diskSpaceInfo = new Drive(availableMB) };
            Assert.Equal(toDelete == null, preflight.CheckDiskSpace());
            if (toDelete != null)
                Assert.Contains($"delete at least {toDelete} from the D: drive", m_user.LastWarning);
        }

        [Fact]
        public void WalksToReadyWhenEveryCheckPasses()
        {
            Assert.True(Run(1).IsReady);
            Assert.Equal(new[] { "Locking", "Checking", "Vacuum", "Vacuum", "Preflight" }, m_progress);
            Assert.True(m_instrument.IsDoorLatched); // stays latched for the scan
            Assert.Empty(m_user.Warnings);
            Assert.Equal(0, m_scanner.Parks);
        }

        [Fact]
        public void StopsAtTheFailingCheckAndResetsTheInstrument()
        {
            // Bottles: the buffer bottle is off its load cell; the user is asked again, and cancels.
            m_instrument.RemoveBottle(m_instrument.BufferBottle);
            m_user.Answers.Enqueue(true);
            m_user.Answers.Enqueue(false);
            Assert.False(Run(1).IsReady);
            Assert.Equal(new[] { "Locking", "Checking" }, m_progress);
            Assert.Equal(new[] { "Failed Weight Check" }, m_user.Warnings);
            Assert.False(m_instrument.IsDoorLatched);
            Assert.Equal(1, m_scanner.Parks);

            // Disk: the scan needs more than the drive has; the routine ends without asking.
            m_instrument.PlaceBottle(m_instrument.BufferBottle, 500);
            m_progress.Clear();
            m_user.Warnings.Clear();
            Assert.False(Run(ulong.MaxValue / 2).IsReady);
            Assert.Equal(new[] { "Locking", "Checking", "Vacuum", "Vacuum" }, m_progress);
            Assert.Equal(new[] { "Not Enough Disk Space!" }, m_user.Warnings);
            Assert.Equal(2, m_scanner.Parks);
        }
    }
}
