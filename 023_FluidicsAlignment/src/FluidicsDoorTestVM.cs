/*
 * Wraps a door-lock view model and a door test model into an editor titled "Fluidics Door Test"
 * that reports it can always open and close. Showing runs the base preparation, then initializes
 * the instrument peripherals, then prepares the door-lock view. Hiding undoes these in reverse
 * order: the door-lock view first, then the instrument shutdown.
 */
using AlignmentApp.Core;

using Mango.WPFWidgets;

namespace Fluidics.Alignment
{
    public class FluidicsDoorTestVM : PCAlignmentEditorViewModel
    {
        DoorLockVM m_doorLockVM;
        FluidicsDoorTestModel m_fluidicsDoorTestModel;

        public FluidicsDoorTestVM(IModalDialogService modalDialogService,
            DoorLockVM doorLockVM, FluidicsDoorTestModel fluidicsDoorTestModel) : base(modalDialogService, "Fluidics Door Test")
        {
            SetFluidicsDoorTestModel(fluidicsDoorTestModel);
            DoorLockVM = doorLockVM;
        }

        #region Private Methods

        FluidicsDoorTestModel GetFluidicsDoorTestModel() => m_fluidicsDoorTestModel;

        void SetFluidicsDoorTestModel(FluidicsDoorTestModel value) => m_fluidicsDoorTestModel = value;

        #endregion

        //PCAlignmentEditor
        public override bool AbleToClose { get => true; }
        public override bool AbleToOpen { get => true; }

        //FluidicsDoorTestVM
        public DoorLockVM DoorLockVM
        {
            get => m_doorLockVM;
            set => SetProperty(ref m_doorLockVM, value);
        }

        //Overridden Methods
        public override void PrepareToHide()
        {
            DoorLockVM.PrepareToHide();
            // Runs after the door-lock view has hidden, mirroring PrepareToShow, where peripherals
            // start before the door-lock view.
            GetFluidicsDoorTestModel().ShutdownInstrument();
        }

        public override void PrepareToShow()
        {
            base.PrepareToShow();
            // Peripherals come up before DoorLockVM.PrepareToShow, so the door-lock view starts
            // with the instrument already initialized.
            GetFluidicsDoorTestModel().InitializePeripherals();
            DoorLockVM.PrepareToShow();
        }
    }
}
