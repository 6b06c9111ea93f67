/*
 * Defines a two-step wizard: the base class's start step, then a Calculate HSO step, handed in
 * that order to OrganizeSteps.
 */
using System.Collections.Generic;
using Lego.Widgets;
using Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
    // A wizard model for the HSO calibration
    public class HSOCalibrationWizardModel : BaseWizardModel
    {
        private const string CALCULATE_HSO = "Calculate HSO";

        public enum ProgressState
        {
            Start,
            CalculateHso
        }

        public override void CreateSteps()
        {
            var hsoConfigSteps = new List<Step>
            {
                StartStep,
                new Step(CALCULATE_HSO,  "Compute HSO offset", ProgressState.CalculateHso)
            };

            OrganizeSteps(hsoConfigSteps);
        }
    }
}
