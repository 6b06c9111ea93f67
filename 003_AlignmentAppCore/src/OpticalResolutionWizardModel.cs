/*
 * Lists the optical resolution wizard steps in order: start, the 4x, 10x and 20x checks, and then
 * a final vertical check position step.
 */
using System.Collections.Generic;
using static Lego.Widgets.Wizard.state.AlignmentWizardState;
using static Lego.Data.ConfigHelper;
using Lego.Widgets;
using Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
    public class OpticalResolutionWizardModel : BaseWizardModel
    {
        public enum ProgressState
        {
            Start,
            FourX,
            TenX,
            TwentyX,
            Done
        }

        public override void CreateSteps()
        {
            // The final step, titled VerriticalCheckPositionStatus, has an empty description and
            // is the last step passed to OrganizeSteps.
            var allSteps = new List<Step> {
                StartStep,
                new Step (Obj4x, FourX4Checkin, ProgressState.FourX),
                new Step (Obj10x, TenX10Checkin, ProgressState.TenX),
                new Step (Obj20x, TwentyX20Checkin, ProgressState.TwentyX),
                new Step (VerriticalCheckPositionStatus, string.Empty, ProgressState.Done) };

            OrganizeSteps(allSteps);
        }
    }
}
