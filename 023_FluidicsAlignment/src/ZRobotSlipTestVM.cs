using System;
using System.Threading;
using System.Threading.Tasks;
using AlignmentApp.Core;
using Prinera.Fluidics;
using Lego.Widgets;
using Mango.WPFWidgets;
using CommunityToolkit.Mvvm.Input;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Z-Robot slip test view model.
    /// </summary>
    public class ZRobotSlipTestVM : BaseViewModel
    {
        private ZRobotSlipTestModel m_slipTestModel;
        private IModalDialogService m_modalDialogService;
        private AsyncRelayCommand m_runSlipTestCommand;
        /// <summary>
        /// Upper bound for the cycle count; the view rejects any typed or pasted value above it and
        /// the tooltip shows the same range.
        /// </summary>
        public readonly uint MaxCycles = 100;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instrument">Alignment application Instrument.</param>
        /// <param name="modalDialogService">Lego modal service</param>
        public ZRobotSlipTestVM(IConfigurableInstrument instrument, IModalDialogService modalDialogService)
        {
            SlipTestModel = new ZRobotSlipTestModel(instrument);
            ModalDialogService = modalDialogService;
            // Each run gets a new CancellationTokenSource, so aborting one run does not affect the
            // next.
            RunSlipTestCommand = new AsyncRelayCommand(() => RunSlipTest(new CancellationTokenSource()));
        }

        #region Properties

        /// <summary>
        /// Reference to the Z-Robot slip test model.
        /// </summary>
        private ZRobotSlipTestModel SlipTestModel
        {
            get => m_slipTestModel;
            set => m_slipTestModel = value;
        }

        private IModalDialogService ModalDialogService
        {
            get => m_modalDialogService;
            set => m_modalDialogService = value;
        }

        /// <summary>
        /// Reference to the RunSlipTestCommand
        /// </summary>
        public AsyncRelayCommand RunSlipTestCommand
        {
            get => m_runSlipTestCommand;
            set => m_runSlipTestCommand = value;
        }

        /// <summary>
        /// Displays valid input range for number of cycles.
        /// </summary>
        public string ValidCyclesMessage => $"Valid values: 1-{MaxCycles}";

        /// <summary>
        /// Gets and sets the total number of cycles. Gets the value from the model.
        /// </summary>
        public uint NumberOfCycles
        {
            get => SlipTestModel.NumberOfCycles;
            set
            {
                if (SlipTestModel.NumberOfCycles != value)
                {
                    SlipTestModel.NumberOfCycles = value;
                    OnPropertyChanged(nameof(NumberOfCycles));
                    // The estimated time comes from the model and depends on the cycle count, so
                    // it is re-announced whenever the count changes.
                    OnPropertyChanged(nameof(EstimatedTimeText));
                }
            }
        }

        /// <summary>
        /// Gets the estimated time it will complete. Gets the value is calculated by the model.
        /// </summary>
        public string EstimatedTimeText => SlipTestModel.EstimatedTimeText;

        #endregion


        #region IConditionalOpenClose

        /// <summary>
        /// Called when visual is shown
        /// </summary>
        public void PrepareToShow()
        {
            // Every time the view is shown the cycle count is reset to the model default, dropping
            // any value entered before.
            NumberOfCycles = SlipTestModel.DefaultNumberOfCycles;
        }

        /// <summary>
        /// Called when visual is hidden
        /// </summary>
        public void PrepareToHide()
        {
        }

        #endregion

        /// <summary>
        /// Runs the test by calling the method in the model.
        /// </summary>
        internal async Task RunSlipTest(CancellationTokenSource cts)
        {
            // Cancelling the confirmation returns before the overlay and before any movement.
            if (!ModalDialogService.ShowWarningMessageBoxWithOKCancel(
                    "This performs a stress test of the left/right arm. You should plan to monitor this test until it finishes.\n\nContinue?",
                    "Confirm Start Test"))
                return;

            var progress = new Progress<string>();
            await Lego.Widgets.BusyOverlayUtils.RunWithPleaseWait(() =>
            {
                // The test runs inside the busy overlay, which is given the same token source so
                // its abort can set cancellation; the token is checked afterwards to choose
                // between the aborted and completed result message.
                SlipTestModel.RunSlipTest(cts, progress, NumberOfCycles);
                if (cts.IsCancellationRequested)
                    ModalDialogService.ShowInfoMessageBoxWithOK($"Test was aborted. Test results:\n {SlipTestModel.TestResults}",
                        "Cancelled");
                else
                    ModalDialogService.ShowInfoMessageBoxWithOK($"Test Finished. Test results:\n {SlipTestModel.TestResults}",
                        "Complete");
            }, "Performing Slip Test...", string.Empty, "Aborting", cts, progress);

            // Shown after every confirmed run, whether it finished or was aborted.
            ModalDialogService.ShowInfoMessageBoxWithOK("Test Stopped.", "Z Robot Slip Test");
        }
    }
}
