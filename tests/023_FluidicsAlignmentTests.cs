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
    [Collection("ConfigUtils")]
    public class FluidicsAlignmentTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "alignment023_" + Guid.NewGuid().ToString("N"));
        private readonly bool m_placedInstrumentFile;
        private readonly User m_user = new User();
        private readonly MainWindowViewModel m_window = new MainWindowViewModel();

        public FluidicsAlignmentTests()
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
            AutoFacAppBuilder.CreateBuilder(m_user, (IConfigurableInstrument)FakeInstrumentHelper.CreateFakeFluidicsInstrument());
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

        private static EditorViewModel Build(EditorType editor) => new AppEditorBuilder().GetEditorViewModel(new ChangeEditorMessage(editor));

        private static IConfigurableInstrument Robot => AutoFacAppBuilder.Container.Resolve<IConfigurableInstrument>();

        // Waits for the work the screen handed to the busy overlay.
        private Task Overlay() => GlobalCommands.ShowBusyCommand.ExecutionTask ?? Task.CompletedTask;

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
    }
}
