using FenteRia;
using Lego.Widgets;
using Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
    /// <summary>
    /// A two-step wizard: the start step shows the pressure limits, then a completion step follows.
    /// </summary>
    public class PressureCheckWizardModel : BaseWizardModel
    {
        #region Constructors

        public PressureCheckWizardModel() : base(CreateStartingStep())
        {
            CreateSteps();
        }

        /// <summary>
        /// Progress state which describes each step
        /// </summary>
        public enum ProgressState
        {
            /// <summary>
            /// Beginning stage, user has yet
            /// to click the Start button
            /// </summary>
            Beginning,
            /// <summary>
            /// Process is completed, user is notified.
            /// </summary>
            Completed
        }


        #endregion

        #region Public Methods
        /// <summary>
        /// Step 1 - Instructions & Connect
        /// </summary>
        public static string START_PRESSURE_CHECK = string.Format("Click Start to begin Pressure Check. This check is used to determine if the pump system is pulling vacuum to the desired level." +
            "\n" + "Values should read between {0} and {1}.", "{0}", "{1}");

        /// <summary>
        /// Creates the followup steps for the wizard. This wizard is still a simple version
        /// so the next step after the start step is a completion step
        /// </summary>
        public override void CreateSteps()
        {
            Step completeStep = new Step("Complete", string.Empty, ProgressState.Completed);
            StartStep.NextStep = completeStep;
        }

        /// <summary>
        /// Creates the start step that is used when the user wishes to start the wizard.
        /// </summary>
        private static Step CreateStartingStep()
        {
            // Reads the same config keys and defaults as PressureCheckModel, so the displayed
            // range matches the pass test only while both stay in step.
            return new Step("Step 1", string.Format(START_PRESSURE_CHECK, ConfigUtils.Get("ui.pressurecheck.goodpressurelowerlimit", -55), ConfigUtils.Get("ui.pressurecheck.goodpressureupperlimit", -75)), ProgressState.Beginning);
        }
        #endregion
    }
}
