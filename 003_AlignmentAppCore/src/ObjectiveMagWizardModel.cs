/*
 * Builds the ordered step list for a wizard that walks through objective magnifications, from an
 * introduction step to a done step. The constructor passes the start step to the base class, and
 * CreateSteps then puts the remaining steps after it and hands the whole list to OrganizeSteps.
 * Which steps appear depends on ConfigHelper.IsScantrex.
 */
namespace AlignmentApp.Core
{
    using Lego.Widgets;
    using Lego.Widgets.Wizard;
    using System.Collections.Generic;
    using AlignmentWizardState = Lego.Widgets.Wizard.state.AlignmentWizardState;

    public class ObjectiveMagWizardModel : BaseWizardModel
    {
        /// <summary>
        /// Each description fills ConfirmMagnificationDescription with the status label of the step
        /// that follows it, so the 4x text names the 10x status, the 10x text names the 20x status,
        /// and so on.
        /// </summary>
        private readonly string objective4xStep =
            string.Format(AlignmentWizardState.ConfirmMagnificationDescription, AlignmentWizardState.Objective10xStatus);

        private readonly string objective10xStep =
            string.Format(AlignmentWizardState.ConfirmMagnificationDescription, AlignmentWizardState.Objective20xStatus);

        private readonly string objective20xStep =
            string.Format(AlignmentWizardState.ConfirmMagnificationDescription, AlignmentWizardState.Objective20xLwdStatus);

        /// <summary>
        /// The last description before the done step is filled with a literal label, because it has
        /// no following status constant to name.
        /// </summary>
        private readonly string objective20xLwdStep =
            string.Format(AlignmentWizardState.ConfirmMagnificationDescription, "19.88x [36mm]");

        public ObjectiveMagWizardModel()
            : base(new Step(AlignmentWizardState.Objective, AlignmentWizardState.Introduction, ProgressState.Start))
        {
            CreateSteps();
        }

        public enum ProgressState
        {
            Start,
            Set4x,
            Set10x,
            Set20x,
            Set20xLWD,
            Done,
        }

        public override void CreateSteps()
        {
            var allSteps = new List<Step> {
                StartStep,
                new Step(AlignmentWizardState.Objective4xStatus, objective4xStep, ProgressState.Set4x),
                new Step(AlignmentWizardState.Objective10xStatus, objective10xStep, ProgressState.Set10x),
            };

            // Scantrex configurations get separate 20x and 20x LWD steps. Others get a single 20x
            // step that uses the LWD description, because the done step comes right after it.
            if (Lego.Data.ConfigHelper.IsScantrex)
            {
                allSteps.Add(new Step(AlignmentWizardState.Objective20xStatus, objective20xStep, ProgressState.Set20x));
                allSteps.Add(new Step(AlignmentWizardState.Objective20xLwdStatus, objective20xLwdStep, ProgressState.Set20xLWD));
            }
            else
            {
                allSteps.Add(new Step(AlignmentWizardState.Objective20xStatus, objective20xLwdStep, ProgressState.Set20x));
            }

            // This is added after both branches, so the done step always ends the list.
            allSteps.Add(new Step(AlignmentWizardState.Objective20xLwdStatus, AlignmentWizardState.ObjectiveMagDone, ProgressState.Done));

            OrganizeSteps(allSteps);
        }
    }
}
