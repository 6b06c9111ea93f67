using AlignmentApp.Core;
using Prinera.Fluidics;
using CommunityToolkit.Mvvm.Input;
using Mango.WPFWidgets;
using System;
using System.Threading;
using Lego.Widgets;
using Lego.Util;
using System.Threading.Tasks;

namespace Fluidics.Alignment
{
    /// <summary>
    /// ViewModel for the stress test widget.
    /// </summary>
    public class RobotStressTestVM : BaseViewModel
    {
        #region Members

        private RobotStressTestModel m_stressTestModel;
        private IModalDialogService m_modalDialogService;

        private AsyncRelayCommand m_runStressTestCommand;

        #endregion

        #region  Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instrument">Needed to determine the max cycles.</param>
        /// <param name="modalDialogService">Dialog service.</param>
        public RobotStressTestVM(IConfigurableInstrument instrument, IModalDialogService modalDialogService)
        {
            // The model is built from the instrument, which supplies MaxCycles and the default
            // cycle count.
            this.StressTestModel = new RobotStressTestModel(instrument);
            this.ModalDialogService = modalDialogService;

            // AsyncRelayCommand reports as running while the task is pending, which can be used to
            // keep a second run from starting.
            RunStressTestCommand = new AsyncRelayCommand(() => DoRunStressTest());
        }
        #endregion

        #region Properties

        /// <summary>
        /// The model to use to execute the stress test.
        /// </summary>
        private RobotStressTestModel StressTestModel
        {
            get { return m_stressTestModel; }
            set
            {
                m_stressTestModel = value;
            }
        }

        /// <summary>
        /// The dialog service for ok/cancel questions.
        /// </summary>
        private IModalDialogService ModalDialogService
        {
            get { return m_modalDialogService; }
            set
            {
                m_modalDialogService = value;
            }
        }

        /// <summary>
        /// The command for running the stress test.
        /// </summary>
        public AsyncRelayCommand RunStressTestCommand
        {
            get { return m_runStressTestCommand; }
            set
            {
                m_runStressTestCommand = value;
            }
        }

        /// <summary>
        /// Message that states the valid number of cycles.
        /// </summary>
        public string ValidCyclesMessage
        {
            get
            {
                string unformatted = Properties.Resources.RobotStress_NumberOfCyclesValid;
                // MaxCycles fills the {0} placeholder of the resource text.
                string returnString = string.Format(unformatted, this.MaxCycles);

                return returnString;
            }
        }

        /// <summary>
        /// Delegate property. The maximum number of cycles that one can do.
        /// </summary>
        public uint MaxCycles
        {
            get { return this.StressTestModel.MaxCycles; }
        }

        /// <summary>
        /// Delegate property. The default number of cycles.
        /// </summary>
        public uint NumberOfCycles
        {
            get { return this.StressTestModel.NumberOfCycles; }
            set
            {
                // Zero is ignored, so the model always keeps at least one cycle; unchanged values
                // raise no notifications.
                if (this.StressTestModel.NumberOfCycles != value && value > 0)
                {
                    this.StressTestModel.NumberOfCycles = value;

                    OnPropertyChanged(nameof(NumberOfCycles));
                    // The estimated time depends on the cycle count, so it is re-raised together
                    // with it.
                    OnPropertyChanged(nameof(EstimatedTimeText));
                }
            }
        }

        /// <summary>
        /// Delegate property. The estimated amount of time the test will be running.
        /// </summary>
        public string EstimatedTimeText
        {
            get { return this.StressTestModel.EstimatedRunTimeText; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Prepare the flow when stress test is just shown.
        /// </summary>
        public void PrepareToShow()
        {
            // Resets to the model default each time the view is shown, discarding the last entered
            // count.
            this.NumberOfCycles = this.StressTestModel.DefaultNumberOfCycles;
        }

        /// <summary>
        /// Optional hide function. Nothing to do for the stress test.
        /// </summary>
        public void PrepareToHide()
        {
        }

        #endregion

        #region Private Methods

        private async Task DoRunStressTest()
        {
            // The technician must confirm the cycle count before anything runs.
            if (!this.ModalDialogService.ShowWarningMessageBoxWithOKCancel("RobotStress_IsCorrectNumberOfCycles", "General_AreYouSure"))
            {
                return;
            }

            // The same token source is passed to the overlay, so its cancel button stops
            // RunStressTest.
            var cancellation = new CancellationTokenSource();
            var progress = new Progress<string>();

            await BusyOverlayUtils.RunWithPleaseWait(() =>
            {
                this.StressTestModel.RunStressTest(cancellation, progress, this.NumberOfCycles);

                // cool.  double check now
                string progressMessage = cancellation.IsCancellationRequested ? "RobotStress_DidntPassTest" : "RobotStress_DidPassTest";

                this.ModalDialogService.ShowInfoMessageBoxWithOK(progressMessage, "RobotStress_Complete");
                // This follow-up message is shown after every run, whether it passed or was
                // cancelled.
                this.ModalDialogService.ShowInfoMessageBoxWithOK("RobotStress_BuildMix", "RobotStress_RemovePeAndFlw");
            }, "RobotStress_WaitMessage", string.Empty, "General_Cancelling", cancellationTokenSource: cancellation, progressStatus: progress);
        }
        #endregion
    }
}
