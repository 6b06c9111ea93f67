using AlignmentApp.Core;
using Mango.WPFWidgets;

namespace Fluidics.Alignment
{
    /// <summary>
    /// The confidence test screen: it hosts the robot stress test, the fluidics tests and the Z
    /// robot slip test. Opening it asks the user to keep the deck clear, because showing it
    /// initializes and homes the instrument.
    /// </summary>
    public class PhenoCyclerConfidenceTestVM : PCAlignmentEditorViewModel
    {
        private readonly PhenoCyclerConfidenceTestModel m_model;

        public PhenoCyclerConfidenceTestVM(IModalDialogService modalDialogService, RobotStressTestVM robotStressTestVM,
            FluidicsTestsVM fluidicsTestsVM, ZRobotSlipTestVM zRobotSlipTestVM, PhenoCyclerConfidenceTestModel model)
            : base(modalDialogService, "PhenoCycler Confidence Test")
        {
            m_model = model;
            RobotStressTestVM = robotStressTestVM;
            FluidicsTestsVM = fluidicsTestsVM;
            ZRobotSlipTestVM = zRobotSlipTestVM;
        }

        public RobotStressTestVM RobotStressTestVM { get; }

        public FluidicsTestsVM FluidicsTestsVM { get; }

        public ZRobotSlipTestVM ZRobotSlipTestVM { get; }

        public override bool AbleToOpen => ShowKeepClearDialog();

        public override void PrepareToShow()
        {
            base.PrepareToShow();
            m_model.PrepareInstrument();
            RobotStressTestVM.PrepareToShow();
            FluidicsTestsVM.PrepareToShow();
            ZRobotSlipTestVM.PrepareToShow();
        }

        public override void PrepareToHide()
        {
            RobotStressTestVM.PrepareToHide();
            ZRobotSlipTestVM.PrepareToHide();
            // Last: it sends the robot home and shuts the instrument down.
            FluidicsTestsVM.PrepareToHide();
            base.PrepareToHide();
        }
    }
}
