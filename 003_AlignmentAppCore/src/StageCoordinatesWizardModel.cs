/*
 * Defines the stage-coordinates wizard. After the shared start step, it runs three steps: find the
 * fiducial at 4x, match the WFOV, then finish. Each new step is tagged with the ProgressState it
 * represents.
 */
using Lego.Widgets;
using Wizard = Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
    public class StageCoordinatesWizardModel : BaseWizardModel
    {
        public override void CreateSteps()
        {
            // StartStep comes first, followed by the 4x, WFOV and completion steps in that order.
            var steps = new System.Collections.Generic.List<Wizard.Step>
            {
                StartStep,
                new Wizard.Step("Find Fiducial at 4x", "Start live view at 4x. Find the alignment fiducial in order to align the RA1 region", ProgressState.Align4x),
                new Wizard.Step("Find WFOV", "Under WFOV, adjust the stage focus and scale to match previous settings", ProgressState.WFOV),
                new Wizard.Step("Finish", "Saved alignment values to the configuration file", ProgressState.Completed)
            };

            OrganizeSteps(steps);
        }

        public enum ProgressState
        {
            Beginning,
            Align4x,
            WFOV,
            Completed
        }
    }
}
