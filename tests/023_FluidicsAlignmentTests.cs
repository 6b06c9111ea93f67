using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Autofac;
using CommunityToolkit.Mvvm.Messaging;
using Fluidics.Alignment;
using Lego.Data;
using Lego.Util;
using Lego.Widgets;
using Mango.Serialization;
using Mango.WPFWidgets;
using Prinera.Fluidics;
using Xunit;
using AppEditorBuilder = Fluidics.Alignment.EditorBuilder;

namespace Tests
{
    // The alignment program's screens, built as App builds them in fake mode: a product config with
    // UseFakeHardware read through ConfigHelper.InitConfig, the simulated instrument from
    // FakeInstrumentHelper on the instrument file the app reads, the container from
    // AutoFacAppBuilder, and a dialog service that answers as the user does. The main window's part
    // is played as MainWindow plays it: it owns a MainWindowViewModel and publishes the busy overlay.
    // Each test class below gets this set-up with its own dialog service.
    public abstract class AlignmentAppSetup : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "alignment023_" + Guid.NewGuid().ToString("N"));
        private readonly bool m_placedInstrumentFile;
        protected readonly MainWindowViewModel m_window = new MainWindowViewModel();

        protected AlignmentAppSetup(IModalDialogService user)
        {
            Directory.CreateDirectory(m_dir);
            string config = Path.Combine(m_dir, "Config.xml");
            Serializer.SerializeToFile(config, new Dictionary<string, string> { { "UseFakeHardware", "True" } }, "Configuration");
            ConfigHelper.InitConfig(config);

            // The instrument file the app reads in fake mode, placed from the LV2 template as the
            // installer places it (kept if this machine already has one).
            if (!File.Exists(Instrument.ConfigFilePath))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Instrument.ConfigFilePath));
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV2"), Instrument.ConfigFilePath);
                m_placedInstrumentFile = true;
            }

            Assert.True(ConfigHelper.UseFakeHardware);
            AutoFacAppBuilder.CreateBuilder(user, (IConfigurableInstrument)FakeInstrumentHelper.CreateFakeFluidicsInstrument());
            m_window.BusyOverlayViewModel = new BusyOverlayViewModel(500);
            GlobalCommands.ShowBusyCommand = m_window.BusyOverlayViewModel.ShowBusyCommand;
        }

        public void Dispose()
        {
            // The window and its overlay go, as when the program closes: no later message reaches them.
            WeakReferenceMessenger.Default.UnregisterAll(m_window);
            WeakReferenceMessenger.Default.UnregisterAll(m_window.BusyOverlayViewModel);
            AutoFacAppBuilder.Container.Dispose();
            if (m_placedInstrumentFile)
                File.Delete(Instrument.ConfigFilePath);
            Directory.Delete(m_dir, true);
        }

        protected static IConfigurableInstrument Robot => AutoFacAppBuilder.Container.Resolve<IConfigurableInstrument>();

        // Waits for the work the screen handed to the busy overlay.
        protected Task Overlay() => GlobalCommands.ShowBusyCommand.ExecutionTask ?? Task.CompletedTask;
    }

    [Collection("ConfigUtils")]
    public class FluidicsAlignmentTests : AlignmentAppSetup
    {
        private readonly User m_user;

        public FluidicsAlignmentTests() : this(new User()) { }

        private FluidicsAlignmentTests(User user) : base(user) { m_user = user; }

        private static EditorViewModel Build(EditorType editor) => new AppEditorBuilder().GetEditorViewModel(new ChangeEditorMessage(editor));

        /// <summary>Answers each question as the user at the instrument does.</summary>
        private class User : IModalDialogService
        {
            /// <summary>What the user answers, in turn, when asked whether what they inspected is right.</summary>
            public readonly Queue<bool> Inspections = new Queue<bool>();
            public void ShowInfoMessageBoxWithOK(string message, string title) { }
            public bool ShowInfoMessageBoxWithYesNo(string message, string title) => Inspections.Dequeue();
            public bool ShowInfoMessageBoxWithOKCancel(string message, string title) => true;
            public void ShowWarningMessageBoxWithOK(string message, string title) { }
            public bool ShowWarningMessageBoxWithOKCancel(string message, string title) => true;
            public MessageBoxResult ShowInfoMessageBoxWithYesNoCancel(string message, string title) => MessageBoxResult.Yes;
        }

        [Fact]
        public async Task StartResolvesEveryEditorAndTheWindowOpensOnHome()
        {
            var editors = new Dictionary<EditorType, Type>
            {
                { EditorType.Home, typeof(PCHomeEditorViewModel) },
                { EditorType.PhenoCyclerConfidenceTest, typeof(PhenoCyclerConfidenceTestVM) },
                { EditorType.RoboticsCalibration, typeof(FluidicsCalibrationVM) },
                { EditorType.PressureCheck, typeof(PressureCheckVM) },
                { EditorType.PumpPortTest, typeof(PumpPortTestVM) },
                { EditorType.FluidicsDoorTest, typeof(FluidicsDoorTestVM) },
                { EditorType.WeightStationTare, typeof(WeightStationTareVM) },
                { EditorType.LeakDetection, typeof(LeakDetectionVM) },
            };
            foreach (var e in editors)
                Assert.IsType(e.Value, Build(e.Key));

            GlobalCommands.GoToEditor(EditorType.Home);
            await Overlay();
            Assert.Same(AutoFacAppBuilder.Container.Resolve<PCHomeEditorViewModel>(), m_window.ContentViewModel);
        }

        [Fact]
        public async Task PumpPortTestTurnsTheUsersInspectionIntoPassOrFail()
        {
            Robot.Connect(); // as the home screen's Connect does
            // Opening asks for the keep-clear dialog, a WPF window that Mono cannot show: the screen is
            // shown here as the main window shows it once the user has confirmed.
            var screen = (PumpPortTestVM)Build(EditorType.PumpPortTest);
            screen.PrepareToShow();
            var ports = screen.BottleWidgetVMs.Concat(screen.SampleWidgetVMs).ToList();
            Assert.NotEmpty(screen.BottleWidgetVMs);
            Assert.NotEmpty(screen.SampleWidgetVMs);
            foreach (PumpPortTestWidgetVM port in ports)
            {
                m_user.Inspections.Enqueue(port != ports[1]);
                screen.TestPortCommand.Execute(port.PortName);
                await Overlay();
            }
            Assert.Equal(PumpPortTestWidgetVM.FAIL, ports[1].Result);
            Assert.All(ports.Where(p => p != ports[1]), p => Assert.Equal(PumpPortTestWidgetVM.PASS, p.Result));
        }

        [Fact]
        public async Task LeakDetectionShowsTheSensorsState()
        {
            GlobalCommands.GoToEditor(EditorType.Home);
            await Overlay();
            var home = (PCHomeEditorViewModel)m_window.ContentViewModel;
            await home.ConnectCommand.ExecuteAsync(null);
            Assert.True(home.ShowLeakDetect); // layout 2 has the sensor

            home.NavigateToEditorCommand.Execute(EditorType.LeakDetection);
            await Overlay();
            var screen = Assert.IsType<LeakDetectionVM>(m_window.ContentViewModel);
            Assert.True(SpinWait.SpinUntil(() => screen.LeakStatusMessage == "Initial Leak Test Passed", 5000));
            m_window.HideCurrentControl();
            Assert.Equal(System.Windows.Media.Brushes.Green, screen.LeakSensorStatus);
        }

        // The confidence test screen shows the reservoirs of the instrument's layout (left 1 and 2 on
        // layout 1; left 1, left 4 and right 1 on layout 2), and each of them runs to the end; the
        // template's draw sites lie where a calibration puts them, 23000 beside B.
        [Theory]
        [InlineData(1, new[] { 0, 1 }, new int[0])]
        [InlineData(2, new[] { 0, 3 }, new[] { 0 })]
        public async Task ConfidenceTestRunsTheReservoirsOfTheInstrumentsLayout(int layout, int[] left, int[] right)
        {
            var robot = new Fluidics.Test.FluidicsTester(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FluidicsConfig", "LV" + layout), false);
            AutoFacAppBuilder.CreateBuilder(m_user, robot); // as App builds it for the instrument it loaded
            robot.Connect();
            var deck = AutoFacAppBuilder.Container.Resolve<AlignmentApp.Core.FluidicsCalibrationModel>();
            foreach (var (a, b) in new[] { (deck.LeftReservoirA1, deck.LeftReservoirB1), (deck.LeftReservoirA2, deck.LeftReservoirB2), (deck.LeftReservoirA4, deck.LeftReservoirB4), (deck.RightReservoirA1, deck.RightReservoirB1) }.Where(s => s.Item1 != null))
                Assert.Equal(robot.GetXYPosition(b).X + 23000, robot.GetXYPosition(a).X);

            var screen = (PhenoCyclerConfidenceTestVM)Build(EditorType.PhenoCyclerConfidenceTest);
            Assert.Equal(layout == 2, screen.FluidicsTestsVM.IsLayoutVersion2);
            screen.PrepareToShow();
            foreach (var (command, id) in left.Select(i => (screen.FluidicsTestsVM.LeftReservoirTestCommand, i)).Concat(right.Select(i => (screen.FluidicsTestsVM.RightReservoirTestCommand, i))))
            {
                command.Execute(id.ToString());
                await Overlay();
            }
            screen.PrepareToHide();
            Assert.Equal(3000 * (left.Length + right.Length), robot.DrawnUlByPort[Prinera.Fluidics.Hardware.PumpChannel.Cannula]);
        }

        // The stress test states the cycle range it accepts, as the slip test beside it does.
        [Fact]
        public void StressTestStatesItsValidCycleRange()
        {
            var screen = (PhenoCyclerConfidenceTestVM)Build(EditorType.PhenoCyclerConfidenceTest);
            Assert.Equal("Valid values: 1-480", screen.RobotStressTestVM.ValidCyclesMessage);
        }
    }
    // The rules inside the screens' view-models, one group per screen, on the same fake instrument
    // as above; the user's answers are queued and the warnings they were shown are kept.
    [Collection("ConfigUtils")]
    public class FluidicsAlignmentScreenRuleTests : AlignmentAppSetup
    {
        private readonly Answers m_user;

        public FluidicsAlignmentScreenRuleTests() : this(new Answers()) { }

        private FluidicsAlignmentScreenRuleTests(Answers user) : base(user)
        {
            m_user = user;
            Robot.Connect(); // as the home screen's Connect does
        }

        private static AlignmentApp.Core.FluidicsCalibrationModel Deck => AutoFacAppBuilder.Container.Resolve<AlignmentApp.Core.FluidicsCalibrationModel>();

        private static T Build<T>(EditorType editor) where T : EditorViewModel => (T)new AppEditorBuilder().GetEditorViewModel(new ChangeEditorMessage(editor));

        private class Answers : IModalDialogService
        {
            public readonly Queue<bool> YesNo = new Queue<bool>();
            public readonly List<string> Warnings = new List<string>();
            public void ShowInfoMessageBoxWithOK(string message, string title) { }
            public bool ShowInfoMessageBoxWithYesNo(string message, string title) => YesNo.Dequeue();
            public bool ShowInfoMessageBoxWithOKCancel(string message, string title) => true;
            public void ShowWarningMessageBoxWithOK(string message, string title) => Warnings.Add(message);
            public bool ShowWarningMessageBoxWithOKCancel(string message, string title) { Warnings.Add(message); return true; }
            public MessageBoxResult ShowInfoMessageBoxWithYesNoCancel(string message, string title) => MessageBoxResult.Yes;
        }

        /// <summary>Shows the calibration screen and steps its wizard forward the given number of times.</summary>
        private async Task<FluidicsCalibrationVM> CalibrationAt(int steps)
        {
            var screen = Build<FluidicsCalibrationVM>(EditorType.RoboticsCalibration);
            screen.PrepareToShow();
            for (int i = 0; i < steps; i++)
            {
                screen.WizardVM.NextStepCommand.Execute(null);
                await Overlay();
            }
            return screen;
        }

        // A corner is recorded 10200 above the needle; a point whose recorded Z reaches the Z travel
        // limit is refused with a warning and nothing is marked recorded.
        [Theory]
        [InlineData(10201, true)]
        [InlineData(10200, false)]
        public async Task CalibrationRefusesACornerWhoseRecordedHeightReachesTheZLimit(int belowLimit, bool recorded)
        {
            var screen = await CalibrationAt(1);
            Assert.Equal(AlignmentApp.Core.FluidicsCalibrationWizardModel.ProgressState.A1, screen.State);
            Robot.MoveToZ(Deck.WellPlateA1, Robot.RobotMaxMoveZMicrons - belowLimit);

            screen.RecordLocationCommand.Execute(null);

            Assert.Equal(recorded, screen.UnsavedWellLocations);
            Assert.Equal(recorded, screen.ShowLocationRecordSaveLabel);
            Assert.Equal(recorded ? 0 : 1, m_user.Warnings.Count);
        }

        // Leaving H12 forwards with unrecorded corners asks first: yes stays on H12, no goes on to the
        // waste port; going back from H12 asks nothing and returns to the start.
        [Theory]
        [InlineData(true, true, AlignmentApp.Core.FluidicsCalibrationWizardModel.ProgressState.H12)]
        [InlineData(true, false, AlignmentApp.Core.FluidicsCalibrationWizardModel.ProgressState.WastePort)]
        [InlineData(false, false, AlignmentApp.Core.FluidicsCalibrationWizardModel.ProgressState.Beginning)]
        public async Task CalibrationAsksBeforeLeavingH12WithUnsavedCorners(bool forward, bool stay, AlignmentApp.Core.FluidicsCalibrationWizardModel.ProgressState expected)
        {
            var screen = await CalibrationAt(4);
            Assert.Equal(AlignmentApp.Core.FluidicsCalibrationWizardModel.ProgressState.H12, screen.State);
            screen.RecordLocationCommand.Execute(null);
            Assert.True(screen.UnsavedWellLocations);

            if (forward)
                m_user.YesNo.Enqueue(stay);
            (forward ? screen.WizardVM.NextStepCommand : screen.WizardVM.PreviousStepCommand).Execute(null);
            await Overlay();

            Assert.Equal(expected, screen.State);
            Assert.Empty(m_user.YesNo);
        }

        // On a reservoir step the user confirms the needle can reach it: yes lowers it to the A1
        // height less 5000 and stays; no sends the robot home, returns to Home and closes unasked.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task CalibrationReservoirStepFollowsTheUsersHeightAnswer(bool reachable)
        {
            m_user.YesNo.Enqueue(reachable);
            var screen = await CalibrationAt(6);
            Assert.Equal(AlignmentApp.Core.FluidicsCalibrationWizardModel.ProgressState.Reservoir1L, screen.State);
            Assert.Empty(m_user.YesNo);

            var deck = Deck;
            if (reachable)
            {
                Assert.Equal(Robot.GetXYPosition(deck.LeftReservoirB1), Robot.GetMotorXYPositionInMicrons());
                Assert.Equal((uint)(Robot.GetHeight(deck.WellPlateA1) - 5000), Robot.GetMotorZPositionInMicrons());
            }
            else
            {
                Assert.True(SpinWait.SpinUntil(() => m_window.ContentViewModel is PCHomeEditorViewModel, 5000));
                Assert.Equal((uint)Robot.GetHeight(new Home()), Robot.GetMotorZPositionInMicrons());
            }
            m_user.Warnings.Clear();
            Assert.True(screen.AbleToClose);
            Assert.Equal(reachable ? 1 : 0, m_user.Warnings.Count); // the unsaved-data prompt
        }

        // Tare is offered only on the remove-bottles steps (also when reached back from
        // confirmation); finishing the wizard returns to Home.
        [Fact]
        public async Task WeightStationTareEnablesTareOnlyWhileBottlesAreOff()
        {
            var screen = Build<WeightStationTareVM>(EditorType.WeightStationTare);
            screen.PrepareToShow();
            try
            {
                var wizard = screen.WizardVM;
                var seen = new List<bool> { screen.EnableTareButton };
                foreach (var step in new[] { wizard.NextStepCommand, wizard.NextStepCommand, wizard.PreviousStepCommand, wizard.NextStepCommand })
                {
                    step.Execute(null);
                    seen.Add(screen.EnableTareButton);
                }
                Assert.Equal(new[] { false, true, false, true, false }, seen);

                wizard.NextStepCommand.Execute(null);
                await Overlay();
                Assert.IsType<PCHomeEditorViewModel>(m_window.ContentViewModel);
            }
            finally
            {
                screen.PrepareToHide();
            }
        }

        // The pressure verdict shows only while the vacuum runs: reaching the last step starts it,
        // closing the screen switches it off.
        [Fact]
        public async Task PressureCheckJudgesOnlyWhileTheVacuumRuns()
        {
            var screen = Build<PressureCheckVM>(EditorType.PressureCheck);
            screen.PrepareToShow();
            Assert.False(screen.IsChecking);
            Assert.Equal(string.Empty, screen.PressureStateMessage);

            screen.WizardVM.NextStepCommand.Execute(null);
            await Overlay();
            Assert.True(screen.IsChecking);
            Assert.StartsWith("Pump line passed", screen.PressureStateMessage);
            Assert.True(Robot.ReadPumpVacuum() < 0);

            screen.PrepareToHide();
            Assert.False(screen.IsChecking);
            Assert.Equal(string.Empty, screen.PressureStateMessage);
            Assert.Equal(0.0, Robot.ReadPumpVacuum());
        }

        // The door buttons show the last command sent to the latch; leaving the screen unlocks.
        [Fact]
        public void DoorTestLatchesAndReleasesTheDoor()
        {
            var screen = Build<FluidicsDoorTestVM>(EditorType.FluidicsDoorTest);
            var door = screen.DoorLockVM;
            var latch = (Fluidics.Test.FluidicsTester)Robot;
            screen.PrepareToShow();
            Assert.True(SpinWait.SpinUntil(() => door.DoorStatusMessage == "Door: Closed", 5000));

            door.LockDoorCommand.Execute(null);
            Assert.True(latch.IsDoorLatched);
            Assert.Equal(new[] { "Locked", "Unlock" }, new[] { door.LockButtonText, door.UnlockButtonText });

            door.UnlockDoorCommand.Execute(null);
            Assert.False(latch.IsDoorLatched);
            Assert.Equal(new[] { "Lock", "Unlocked" }, new[] { door.LockButtonText, door.UnlockButtonText });

            door.LockDoorCommand.Execute(null);
            screen.PrepareToHide();
            Assert.False(latch.IsDoorLatched);
            Assert.False(Robot.IsInitialized);
        }

        // Choosing the configuration already in use does nothing; choosing the other one and
        // declining the restart puts the toggle back, keeps the instrument and still resets it.
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task HomeSwitchesConfigurationOnlyWhenTheUserAgrees(bool sameConfiguration)
        {
            GlobalCommands.GoToEditor(EditorType.Home);
            await Overlay();
            var home = (PCHomeEditorViewModel)m_window.ContentViewModel;
            int layout = Robot.LayoutVersion;
            bool current2 = layout == 2;
            var resets = new List<ResetFluidicsInstrumentMessage>();
            object listener = new object();
            WeakReferenceMessenger.Default.Register<ResetFluidicsInstrumentMessage>(listener, (r, m) => resets.Add(m));
            try
            {
                bool chosen2 = sameConfiguration ? current2 : !current2;
                if (!sameConfiguration)
                    m_user.YesNo.Enqueue(false);
                home.IsPhenoCycler2_0 = chosen2; // the view's toggle
                await home.ConfigureCommand.ExecuteAsync(chosen2 ? PCHomeEditorViewModel.PHENOCYCLER2_0 : PCHomeEditorViewModel.PHENOCYCLER1_0);

                Assert.Empty(m_user.YesNo);
                Assert.Equal(current2, home.IsPhenoCycler2_0);
                Assert.Equal(sameConfiguration ? 0 : 1, resets.Count);
                Assert.Equal(layout, Robot.LayoutVersion);

                // A declined choice is not taken as current, so choosing it again asks again.
                if (!sameConfiguration)
                    m_user.YesNo.Enqueue(false);
                await home.ConfigureCommand.ExecuteAsync(chosen2 ? PCHomeEditorViewModel.PHENOCYCLER2_0 : PCHomeEditorViewModel.PHENOCYCLER1_0);
                Assert.Empty(m_user.YesNo);
            }
            finally
            {
                WeakReferenceMessenger.Default.UnregisterAll(listener);
            }
        }
    }
}
