/*
 * Builds the step list for the objective offset wizard: a start step, then 4x, 10x and 20x
 * alignment steps, two extra LWD steps on Scantrex configurations, and a completion step. The
 * ProgressState values tag each step, and ObjectiveOffsetModel uses them as keys into its
 * objective and exposure tables.
 */
using System.Collections.Generic;

namespace AlignmentApp.Core
{
    using Lego.Widgets;
    using Lego.Widgets.Wizard;
    using static Lego.Widgets.Wizard.state.AlignmentWizardState;
    using AlignmentWizardState = Lego.Widgets.Wizard.state.AlignmentWizardState;

    public class ObjectiveOffsetWizardModel : BaseWizardModel
    {
        /// <summary>
        /// Each description names the status of the step that follows it. The LWD 20x description
        /// uses a literal label because the completion step uses that same label as its title.
        /// </summary>
        private readonly string Align4xStepDescription = string.Format(AlignObjectiveDescription, Align10xStatus);
        private readonly string Align10xStepDescription = string.Format(AlignObjectiveDescription, Align20xStatus);
        private readonly string Align4xLWDStepDescription = string.Format(AlignObjectiveDescription, Align20xLWDStatus);
        private readonly string Align20xLWDStepDescription = string.Format(AlignObjectiveDescription, "20x [36mm]");
        private readonly string AlignDoneStepDescription = AlignDone;

        public enum ProgressState
        {
            Beginning,
            Align4x,
            Align10x,
            Align20x,
            Align4xForLWD,
            Align20xLWD,
            Completed,
        }

        public ObjectiveOffsetWizardModel()
            : base(new Step(AlignmentWizardState.Objective, AlignmentWizardState.Introduction, ProgressState.Beginning))
        {
            CreateSteps();
        }

        public override void CreateSteps()
        {
            var isScantrex = Lego.Data.ConfigHelper.IsScantrex;
            // On Scantrex the 20x step's text points to the 4x LWD step that follows it. Otherwise
            // it points to the literal label used by the completion step.
            var align20xStepDescription = string.Format(AlignmentWizardState.AlignObjectiveDescription, isScantrex ? Align4xLWDStatus : "20x [36mm]");

            var allSteps = new List<Step>
            {
                StartStep,
                new Step(Align4xStatus, Align4xStepDescription, ProgressState.Align4x),
                new Step(Align10xStatus, Align10xStepDescription, ProgressState.Align10x),
                new Step(Align20xStatus, align20xStepDescription, ProgressState.Align20x)
            };

            if (isScantrex)
            {
                allSteps.Add(new Step(Align4xLWDStatus, Align4xLWDStepDescription, ProgressState.Align4xForLWD));
                allSteps.Add(new Step(Align20xLWDStatus, Align20xLWDStepDescription, ProgressState.Align20xLWD));
            }

            // This is added after the optional LWD steps, so completion is always the last step.
            allSteps.Add(new Step("20x [36mm]", AlignDoneStepDescription, ProgressState.Completed));

            OrganizeSteps(allSteps);
        }
    }
}
