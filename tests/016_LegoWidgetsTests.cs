using System.Collections.Generic;
using Lego.Widgets;
using Lego.Widgets.Wizard;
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
    }
}
