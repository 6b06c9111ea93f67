/*
 * Defines the wedge correction wizard as an ordered list of steps, each tagged with a
 * ProgressState value, running from a start step through focus and wedge calculation to
 * completion.
 */
using System.Collections.Generic;
using Lego.Widgets;
using Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
    public class WedgeCorrectionWizardModel : BaseWizardModel
    {
        public enum ProgressState { Beginning, PerformFocus, CalculateWedge, Completed };

        private static string StartText = @"This procedure will determine how much the sample site moves when changing filter wedges. The slide should have well-saturated tissue visible across the center of each field of view - these will be the 0,0 locations in each focus position.";
        private static string PlaceSlideInStageText = @"Place or Leave the tissue slide on the stage and press <Start> to start the slide stage focus";

        public override void CreateSteps()
        {
            // The start step comes from the base class; the other three are built here, and each
            // carries the ProgressState that identifies the stage it stands for.
            Step startStep = StartStep,
                focusStep = new Step("Focus", PlaceSlideInStageText, ProgressState.PerformFocus),
                wedgeStep = new Step("Calculate", "Calculatiing filter wedge offsets.", ProgressState.CalculateWedge),
                completedStep = new Step("Completed", "The wedge correction wizard has completed.", ProgressState.Completed);

            var steps = new List<Step>
            {
                startStep,
                focusStep,
                wedgeStep,
                completedStep,
            };

            OrganizeSteps(steps);
        }
    }
}
