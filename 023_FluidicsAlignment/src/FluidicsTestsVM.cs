/*
 * Runs fluidics test sequences on the instrument and reports progress and results through modal OK
 * dialogs. Each test command shows an info box, then awaits the model call inside a busy overlay,
 * so later dialogs appear only after the test finishes. PrepareToShow and PrepareToHide must be
 * called in pairs: they attach and detach the model's dialog event, and hiding also sends the
 * instrument home and shuts it down. Dialogs raised by the model itself are passed straight to the
 * modal service.
 */
using AlignmentApp.Core;
using Lego.Widgets;
using CommunityToolkit.Mvvm.Input;
using Mango.WPFWidgets;
using Prinera.Fluidics;
using System;

namespace Fluidics.Alignment
{
    public class FluidicsTestsVM : BaseViewModel
    {
        readonly string PleaseWaitTitle = "PLEASE WAIT";
        readonly string FlowTestSuccessfulTitle = "FLOW TEST SUCCESSFUL";
        readonly string FlowTestFailureTitle = "FLOW TEST FAILED";
        readonly string ResevoirTestSuccessfulTitle = "RESERVOIR TEST SUCCESSFUL";
        /// <summary>
        /// The layout version is read once here, so IsLayoutVersion2 does not follow later changes
        /// on the instrument. The reservoir commands receive their volume as the command's string
        /// parameter.
        /// </summary>
        public FluidicsTestsVM(IConfigurableInstrument instr, IModalDialogService modalDialogService)
        {
            FluidicsTestsModel = new FluidicsConfTestsModel(instr);
            IsLayoutVersion2 = instr.LayoutVersion == 2;
            ModalDialogService = modalDialogService;
            WellPlateTestCommand = new RelayCommand(RunWellPlateTest);
            LeftReservoirTestCommand = new RelayCommand<string>((vol) => RunLeftResevoirTest(vol));
            RightReservoirTestCommand = new RelayCommand<string>((vol) => RunRightReservoirTest(vol));
        }

        FluidicsConfTestsModel fluidicsTestsModel;
        FluidicsConfTestsModel FluidicsTestsModel
        {
            get { return fluidicsTestsModel; }
            set { fluidicsTestsModel = value; }
        }
        IModalDialogService modalDialogService;
        IModalDialogService ModalDialogService
         {
            get { return modalDialogService; }
            set { modalDialogService = value; }
        }
        RelayCommand wellPlateTestCommand;
        public RelayCommand WellPlateTestCommand
        {
            get { return wellPlateTestCommand; }
            set { wellPlateTestCommand = value; }
        }
        bool isLayoutVersion2;
        public bool IsLayoutVersion2
        {
            get { return isLayoutVersion2; }
            set { isLayoutVersion2 = value; }
        }
        RelayCommand<string> leftReservoirTestCommand;
        public RelayCommand<string> LeftReservoirTestCommand
        {
            get { return leftReservoirTestCommand; }
            set { leftReservoirTestCommand = value; }
        }
        RelayCommand<string> rightReservoirTestCommand;
        public RelayCommand<string> RightReservoirTestCommand
        {
            get { return rightReservoirTestCommand; }
            set { rightReservoirTestCommand = value; }
        }
        /// <summary>
        /// Subscribing twice without a PrepareToHide in between would attach the handler twice, and
        /// each model dialog would then be shown twice.
        /// </summary>
        public void PrepareToShow()
        {
            FluidicsTestsModel.ShowDialogWithOKEvent += FluidicsTestsModel_ShowDialogWithOKEvent;
        }
        /// <summary>
        /// Detaching first means no dialog is forwarded while MoveToHomeAndShutdown runs.
        /// </summary>
        public void PrepareToHide()
        {
            FluidicsTestsModel.ShowDialogWithOKEvent -= FluidicsTestsModel_ShowDialogWithOKEvent;
            FluidicsTestsModel.MoveToHomeAndShutdown();
        }

        /// <summary>
        /// As async void, the command returns at the first await, so the button handler does not
        /// wait for the test to end.
        /// </summary>
        async void RunWellPlateTest()
        {
            ModalDialogService.ShowInfoMessageBoxWithOK(FlowTestFailureTitle, "Running Well Plate Test....");
            await BusyOverlayUtils.RunWithPleaseWait(RunAllSequences,PleaseWaitTitle);
        }

        async void RunLeftResevoirTest(string vol)
        {
            // The parameter must be integer text, for example "50" gives a volume of 50; int.Parse
            // throws for empty, null or non-numeric input before any dialog is shown.
            int volume = int.Parse(vol);
            ModalDialogService.ShowInfoMessageBoxWithOK(FlowTestFailureTitle, "Running Well Plate Test....");
            await BusyOverlayUtils.RunWithPleaseWait(()=>FluidicsTestsModel.RunLeftReservoirTest(volume), FlowTestSuccessfulTitle);
            // This is reached only after the awaited reservoir test has returned.
            ModalDialogService.ShowInfoMessageBoxWithOK(ResevoirTestSuccessfulTitle, "Left Resevoir Test completed");
        }

        async void RunRightReservoirTest(string vol)
        {
            int volume = int.Parse(vol);
            ModalDialogService.ShowInfoMessageBoxWithOK(FlowTestFailureTitle, "Running Well Plate Test....");
            await BusyOverlayUtils.RunWithPleaseWait(() => FluidicsTestsModel.RunRightReservoirTest(volume), FlowTestSuccessfulTitle);
            ModalDialogService.ShowInfoMessageBoxWithOK(ResevoirTestSuccessfulTitle, "Left Resevoir Test completed");
        }
        /// <summary>
        /// Shows the model's first argument as the title and its second as the message.
        /// </summary>
        void FluidicsTestsModel_ShowDialogWithOKEvent(string obj, string message)
        {
            ModalDialogService.ShowInfoMessageBoxWithOK(obj, message);
        }

        void RunAllSequences()
        {
            FluidicsTestsModel.RunWellPlateTest();
        }
    }
}
