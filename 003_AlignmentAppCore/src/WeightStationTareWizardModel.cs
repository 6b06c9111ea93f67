/*
 * Defines the weight station tare wizard as linked steps: start, empty weight station,
 * confirmation and completion, plus a second empty-station step that is reached by going back from
 * confirmation. The constructor passes the start step to the base class and then calls CreateSteps
 * to link the rest.
 */
using Lego.Widgets;
using Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
    public class WeightStationTareWizardModel : BaseWizardModel
    {
        private static string StartStepName = @"Start";
        private static string RemoveAllBottlesStepName = @"Empty Weight Station";
        private static string ConfirmationStepName = @"Confirmation";
        private static string RemoveAllBottlesGalileoStepName = @"Galileo Empty Weight Station";
        private static string CompletedStepName = @"Tare Done";

        /// <summary>
        /// The step texts build in the step names by concatenation, so renaming a name field
        /// changes the text the user sees. Static fields are initialized in declaration order, so
        /// the name fields must stay declared above these texts.
        /// </summary>
        public static string START_WEIGHT_STATION_TARE_TEXT = @"This procedure will tare the Weight Station and prevent the detection of bottle removal. Remove all bottles from the weight station, including supplies, then select OK to continue to " + RemoveAllBottlesStepName + @". Select Cancel to exit without further changes.";
        public static string REMOVE_ALL_BOTTLES_TEXT = @"Perform full shutdown of the Wash Station, including diagnostics, before reseating the bottles. Empty the weight station and continue to " + ConfirmationStepName + @" to proceed.";
        public static string CONFIRMATION_TEXT = @"Confirm that the probe bodies are snugly and correctly placed on the top of each supply and non-supply bottle, and reseat any bottles that are not snug (see " + RemoveAllBottlesGalileoStepName + @").  When finished press OK to validate that all bottles are detected correctly and continue to " + CompletedStepName + @".";

        public enum ProgressState { Beginning, RemoveAllBottles, Confirmation, Completed }

        public WeightStationTareWizardModel() : base(new Step(StartStepName, START_WEIGHT_STATION_TARE_TEXT, ProgressState.Beginning))
        {
            CreateSteps();
        }

        public override void CreateSteps()
        {
            var RemoveAllBottles = new Step(RemoveAllBottlesStepName, REMOVE_ALL_BOTTLES_TEXT, ProgressState.RemoveAllBottles);
            var Confirmation = new Step(ConfirmationStepName, CONFIRMATION_TEXT, ProgressState.Confirmation);
            // Shares the empty-station text and ProgressState.RemoveAllBottles with the main
            // empty-station step.
            var RemoveAllBottlesGalileo = new Step(RemoveAllBottlesGalileoStepName, REMOVE_ALL_BOTTLES_TEXT, ProgressState.RemoveAllBottles);
            var Completed = new Step(CompletedStepName, string.Empty, ProgressState.Completed);

            StartStep.NextStep = RemoveAllBottles;
            RemoveAllBottles.NextStep = Confirmation;
            // Going back from Confirmation leads to the Galileo step instead of the step that came
            // before it, and that step's NextStep leads back to Confirmation.
            Confirmation.PreviousStep = RemoveAllBottlesGalileo;
            RemoveAllBottlesGalileo.NextStep = Confirmation;
            Confirmation.NextStep = Completed;
        }
    }
}
