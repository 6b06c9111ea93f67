using Lego.Widgets.Wizard;
using System.Collections.Generic;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Data bound to the controls in the various wizard step display panels.
    /// </summary>
    internal class NominalFocusWizardModel : Lego.Widgets.BaseWizardModel
    {
        /// <summary>
        /// The step names are the Localizer member names themselves, not their localized text.
        /// </summary>
        private const string SummaryStepName = nameof(Localizer.PostCalibrationStep);
        private const string NominalFocusStepName = nameof(Localizer.AdjustNominalFocusStep);

        private string completedStepDescription = "";
        private static string beginCalibrationDescription = Localizer.ClickNextToBeginCalibration;
        private static string nominalFocusDescription = Localizer.ClickNextToBeginNominalFocus;

        #region ProgressState enum

        /// <summary>
        /// Values of this data type record the states of progress of the wizard.
        /// </summary>
		public enum ProgressState
        {
            /// <summary>
            /// The wizard has just launched.
            /// </summary>
            Beginning,

            /// <summary>
            /// User needs to move stage down to focus flashlight.
            /// </summary>
            NominalFocus,

            /// <summary>
            /// Post-calibration summary screen
            /// </summary>
            Completed
        }

        #endregion ProgressState enum

        #region constructors

        /// <summary>
        /// The start step is built in the base constructor call, so StartStep exists before
        /// CreateSteps runs and can head the list.
        /// </summary>
        public NominalFocusWizardModel() :
            base(new Step(Localizer.BeginCalibrationStep, beginCalibrationDescription, ProgressState.Beginning))
        {
            CreateSteps();
        }

        #endregion constructors

        #region methods

        /// <summary>
        /// Add your steps to this method which is called by the constructor.
        /// </summary>
        public override void CreateSteps()
        {
            // Order here is the order the wizard walks: Beginning, NominalFocus, then Completed.
            var allSteps = new List<Step>()
                {
                    StartStep,
                    new Step(NominalFocusStepName,
                             nominalFocusDescription,
                             ProgressState.NominalFocus),
                    new Step(SummaryStepName,
                             completedStepDescription,
                             ProgressState.Completed),
                };
            // Steps are handed to the base class only after the full list is built; adding a step
            // means inserting it in this list.
            OrganizeSteps(allSteps);
        }

        #endregion methods
    }
}
