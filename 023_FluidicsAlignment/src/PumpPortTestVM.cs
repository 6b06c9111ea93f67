using AlignmentApp.Core;
using CommunityToolkit.Mvvm.Input;
using Mango.WPFWidgets;
using System;
using System.Collections.Generic;
using System.Linq;
using Lego.Widgets;
using Lego.Util;
using System.Windows;

namespace Fluidics.Alignment
{
    /// <summary>
    /// ViewModel for the pump port test.
    /// </summary>
    public class PumpPortTestVM : PCAlignmentEditorViewModel
    {
        #region Members

        private RelayCommand<string> m_testPortCommand;
        private PumpPortTestModel m_testModel;

        private List<PumpPortTestWidgetVM> m_bottleWidgetVMs;
        private List<PumpPortTestWidgetVM> m_sampleWidgetVMs;

        private static readonly string PLEASE_WAIT = "Please Wait";
        private static readonly string AREYOUSURE_CAPTION = "Are you sure?";
        private static readonly string ALLISOK_CAPTION = "Please inspect your system.";
        private static readonly string KEEPCLEAR_CAPTION = "All is OK";

        private static readonly string INSPECTION_CAPTION = "PumpPortTest_InspectionCaption";

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="modalDialogService">Service for modal dialogs.</param>
        /// <param name="model">Model used to test the pump ports.</param>
        public PumpPortTestVM(IModalDialogService modalDialogService, PumpPortTestModel model)
            : base(modalDialogService, "PumpPortTest_SpinnerCaption")
        {
            TestModel = model;

            TestPortCommand = new RelayCommand<string>(portName => TestPort(portName));
        }
        #endregion

        #region Properties

        /// <summary>
        /// The command that tests a port.
        /// </summary>
        public RelayCommand<string> TestPortCommand
        {
            get { return m_testPortCommand; }
            private set
            {
                m_testPortCommand = value;
            }
        }

        /// <summary>
        /// The model that is being edited.
        /// </summary>
        private PumpPortTestModel TestModel
        {
            get { return m_testModel; }
            set
            {
                m_testModel = value;
            }
        }

        public override bool AbleToClose
        {
            get
            {
                return this.ShowKeepClearDialogForClose();
            }
        }

        public override bool AbleToOpen
        {
            get
            {
                return this.ShowKeepClearDialogForOpen();
            }
        }

        public string BottleTubingInstructions
        {
            get
            {
                return "PumpPortTest_BottleTubingInstructions_Description" + 
                    Environment.NewLine +
                    "PumpPortTest_BottleTubingInstructions_Flowrate" +
                    LegoUtil.MILLILITER_STRING +
                    "PumpPortTest_BottleTubingInstructions_FlowrateUnits";
            }
        }

        public string SampleTubingInstructions
        {
            get
            {
                return "PumpPortTest_BottleTubingInstructions_Description" +
                    Environment.NewLine +
                    "PumpPortTest_Sample_TubingInstructions_Flowrate" +
                    LegoUtil.MILLILITER_STRING +
                    "PumpPortTest_Sample_TubingInstructions_FlowrateUnits";
            }
        }

        public List<PumpPortTestWidgetVM> BottleWidgetVMs
        {
            get { return m_bottleWidgetVMs; }
            set { base.SetProperty(ref m_bottleWidgetVMs, value, nameof(BottleWidgetVMs)); }
        }

        public List<PumpPortTestWidgetVM> SampleWidgetVMs
        {
            get { return m_sampleWidgetVMs; }
            set { base.SetProperty(ref m_sampleWidgetVMs, value, nameof(SampleWidgetVMs)); }
        }

        #endregion

        #region Methods
        
        /// <summary>
        /// Prepare the flow when manifest is just shown.
        /// </summary>
        public override void PrepareToShow()
        {
            base.PrepareToShow();

            CreateWidgetLists();
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Test the selected port.
        /// </summary>
        /// <param name="portName">The port to test.</param>
        private async void TestPort(string portName)
        {
            // Port names come from the widget's CommandParameter, which binds PortName.
            bool isBottle = IsABottle(portName);

            var progress = new Progress<string>();

            // A bottle port runs DoPurge and a sample port DoSampleTest; the
            // chosen action runs under the please-wait overlay with progress from the model.
            var method = isBottle ? new Action(() => DoPurge(portName, progress)) : new Action(() => DoSampleTest(portName, progress));

            // Awaiting here keeps the async void handler alive until the overlay task finishes;
            // exceptions from the action surface through this await.
            var task = BusyOverlayUtils.RunWithPleaseWait(method, PLEASE_WAIT, string.Empty, "General_Cancelling", progressStatus: progress);

            await task;
        }

        /// <summary>
        /// Perform a sample test.
        /// </summary>
        /// <param name="portName">The port to test.</param>
        /// <param name="progress">Reports back the task progress.</param>
        private void DoSampleTest(string portName, IProgress<string> progress)
        {
            // Cancelling this warning leaves the port's result unchanged.
            bool confirm = this.DialogService.ShowWarningMessageBoxWithOKCancel(KEEPCLEAR_CAPTION, "PumpPortTest_Sample_Default");

            if (!confirm)
            {
                return;
            }

            TestModel.TestSamplePort(portName, progress);

            // The technician's yes/no answer after inspection becomes the pass or fail result; no
            // measurement is used.
            bool inspection = this.DialogService.ShowInfoMessageBoxWithYesNo("PumpPortTest_Sample_CheckVolume", INSPECTION_CAPTION);

            // FirstOrDefault returns null when no sample widget has this port name, so SetResult
            // is only reached safely for ports listed in TestModel.SamplePorts.
            var portVm = this.SampleWidgetVMs.FirstOrDefault(p => p.PortName.Equals(portName));
            portVm.SetResult(inspection);
        }

        /// <summary>
        /// Purge and test the selected bottle line.
        /// </summary>
        /// <param name="portName">The port to purge.</param>
        /// <param name="progress">allows the purge command to report progress to the user</param>
        private void DoPurge(string portName, IProgress<string> progress)
        {
            // Order: purge, confirm, flow test, record inspection, then purge again. Declining the
            // first purge skips the whole test.
            if (!PurgeLine(portName, progress))
                return;

            bool confirm = this.DialogService.ShowWarningMessageBoxWithOKCancel("PumpPortTest_Bottle_PurgeAreYouSureAboutWTF" + portName + "PumpPortTest_Bottle_PurgeIsThisCorrect", "PumpPortTest_Bottle");

            // Declining here leaves the line purged but untested and the result unchanged.
            if (!confirm)
                return;

            TestModel.TestBottlePort(portName, progress);

            // ask if the port name is actually the correct bottle
            bool inspection = this.DialogService.ShowInfoMessageBoxWithYesNo("PumpPortTest_Bottle_PurgeCompleteQuestion" + portName + "PumpPortTest_Bottle_PurgeCompleteQuestionEnd", INSPECTION_CAPTION);

            // Only ports listed in TestModel.BottlePorts have a widget here; FirstOrDefault yields
            // null otherwise.
            var portVm = this.BottleWidgetVMs.FirstOrDefault(p => p.PortName.Equals(portName));
            portVm.SetResult(inspection);

            // The closing purge asks its own confirmation and its result is ignored; the recorded
            // result stands either way.
            PurgeLine(portName, progress);
        }

        /// <summary>
        /// Ask for confirmation and purge the selected line.
        /// </summary>
        /// <param name="portName">The port to purge.</param>
        /// <param name="progress">allows the purge command to report progress to the user</param>
        /// <returns>true when the line was purged</returns>
        private bool PurgeLine(string portName, IProgress<string> progress)
        {
            // The technician may decline, in which case nothing runs on the instrument.
            bool confirm = this.DialogService.ShowWarningMessageBoxWithOKCancel("PumpPortTest_Bottle_PurgeLineQuestion" + portName + "PumpPortTest_Bottle_PurgeLineIsThisCorrect", "PumpPortTest_Bottle_PurgeLineCaption");

            if (!confirm)
                return false;

            // Returns true only after the model purge call returns.
            TestModel.PurgeLine(portName, progress);
            return true;
        }

        private bool IsABottle(string portName)
        {
            // Decides which test flow a port gets: the model's bottle ports (names without "sample").
            return TestModel.BottlePorts.Contains(portName);
        }

        /// <summary>
        /// Make the widgets that we're gonna display.
        /// </summary>
        private void CreateWidgetLists()
        {
            // Fresh lists are built on every show, so results from a previous visit are cleared.
            // Each list is assigned before AddRange, so the change notification fires while it is
            // still empty.
            this.BottleWidgetVMs = new List<PumpPortTestWidgetVM>();
            this.BottleWidgetVMs.AddRange(TestModel.BottlePorts.Select(p => new PumpPortTestWidgetVM(p)));

            this.SampleWidgetVMs = new List<PumpPortTestWidgetVM>();
            this.SampleWidgetVMs.AddRange(TestModel.SamplePorts.Select(p => new PumpPortTestWidgetVM(p)));
        }

        /// <summary>
        /// Prepare the close. Last chance to bail.
        /// </summary>
        /// <returns>true always</returns>
        private bool ShowKeepClearDialogForClose()
        {
            // Closing is never blocked; the message is informational only.
            this.DialogService.ShowInfoMessageBoxWithOK(ALLISOK_CAPTION, "PumpPortTest_CloseCaption");
            return true;
        }

        /// <summary>
        /// Prepare the open. Last chance to bail.
        /// </summary>
        /// <returns>true when the user confirms</returns>
        private bool ShowKeepClearDialogForOpen()
        {
            bool displayKeepClear = false;

            // Invoked on the dispatcher so the modal box is shown on the UI thread, as AbleToOpen
            // may be read from another thread.
            CurrentDispatcher.Invoke(() => displayKeepClear = this.DialogService.ShowWarningMessageBoxWithOKCancel(AREYOUSURE_CAPTION, "PumpPortTest_OpenCaption"));

            if (!displayKeepClear)
                return false;

            // Opening needs both this confirmation and the base keep-clear dialog.
            return this.ShowKeepClearDialog();
        }
        #endregion
    }
}
