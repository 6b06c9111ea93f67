/*
 * Builds the chain of steps for the fluidics calibration wizard for instrument layout 1 or 2. The
 * constructor passes a start step made by a static helper to the base class, which rejects layouts
 * other than 1 and 2. It then stores the layout and calls CreateSteps, which links Start, wells
 * A1, H1, A12 and H12, the waste port, the reservoir steps for that layout and Completed through
 * NextStep. Every step title and description comes from GetStringForProgressState. Each step's
 * instructions name the label of the step that follows it.
 */
using Lego.Widgets.Wizard;
using Lego.Widgets;
using System;
using System.ComponentModel.DataAnnotations;

namespace AlignmentApp.Core
{
    // A wizard model for the Fluidics Calibration wizard step of the instrument calibration wizard
    public class FluidicsCalibrationWizardModel : BaseWizardModel
    {
        /// <summary>
        /// Serves as the start step's title, as the Completed step's label and title, and as the
        /// Completed step's whole instruction text.
        /// </summary>
        private const string FLUIDICS_CALIBRATION = "Fluidics Calibration";

        /// <summary>
        /// Holds -1 only until the constructor body runs. CreateSteps reads this field, so a value
        /// other than 1 or 2 sends it to its throwing default case.
        /// </summary>
        private int instrumentLayoutVersion = -1;

        // constructor
        public FluidicsCalibrationWizardModel(int layoutVersion) : base(CreateStartStep(layoutVersion))
        {
            // Must be assigned before CreateSteps runs, because the layout switch reads this
            // field.
            instrumentLayoutVersion = layoutVersion; 
            CreateSteps();
        }

        // method to create the left right reservoir layout steps
        public override void CreateSteps()
        {
            // Instructions per well
            Step wellA1Step = CreateStepForState(
              string.Format(FluidicsCalibrationInstructions.CALIBRATE_WELL, ProgressState.A1, GetStringForProgressState(ProgressState.H1)),
              ProgressState.A1);
            // Each well step's instructions name the label of the next step. For example, the A1
            // step names "Begin Well H1", and this H1 step names "Begin Well A12".
            Step wellH1Step = CreateStepForState(
              string.Format(FluidicsCalibrationInstructions.CALIBRATE_WELL, ProgressState.H1, GetStringForProgressState(ProgressState.A12)),
              ProgressState.H1);
            Step wellA12Step = CreateStepForState(
              string.Format(FluidicsCalibrationInstructions.CALIBRATE_WELL, ProgressState.A12, GetStringForProgressState(ProgressState.H12)),
              ProgressState.A12);
            // H12 uses its own instruction template and points the user on to the waste port
            // label, "Waste Port".
            Step wellH12Step = CreateStepForState(
              string.Format(FluidicsCalibrationInstructions.CALIBRATE_WELL_H12, ProgressState.H12, GetStringForProgressState(ProgressState.WastePort)),
              ProgressState.H12);
            // The waste step's text always names "Waste Port Left Reservoir 1", because both
            // layouts continue to Reservoir1L after the waste port.
            Step wasteStep = CreateStepForState(
              string.Format(FluidicsCalibrationInstructions.CALIBRATE_WASTEPORT, GetStringForProgressState(ProgressState.Reservoir1L)),
              ProgressState.WastePort);
            Step completedStep = CreateStepForState(FLUIDICS_CALIBRATION, ProgressState.Completed);
            Step leftRes1Step;
            Step leftRes2Step;


            // Only the reservoir part of the chain depends on the layout. The well and waste steps
            // are linked the same way for both layouts after this switch.
            switch (instrumentLayoutVersion)
            {
                case 1:
                    // V1.0 instrument with left reservoirs 1 and 2
                    // Instructions for each of the left reservoir="1"
                    leftRes1Step = CreateStepForState(
                      string.Format(FluidicsCalibrationInstructions.CALIBRATE_LEFT_RESERVOIR1, GetStringForProgressState(ProgressState.Reservoir2L)),
                      ProgressState.Reservoir1L);
                    leftRes2Step = CreateStepForState(
                      string.Format(FluidicsCalibrationInstructions.CALIBRATE_LEFT_RESERVOIR2, GetStringForProgressState(ProgressState.Completed)),
                      ProgressState.Reservoir2L);
                    wasteStep.NextStep = leftRes1Step;
                    leftRes1Step.NextStep = leftRes2Step;
                    leftRes2Step.NextStep = completedStep;
                    break;

                // Layout 2 has no Reservoir2L step. Left reservoir 1 leads to left reservoir 4,
                // then to right reservoir 1, then to Completed.
                case 2:
                    // V2.0 instrument with left column of 4 reservoirs (1,2,3,4) and right column of 1 reservoir (1)
                    Step leftRes4Step;
                    Step rightRes1Step;

                    // Instructions for each of the left reservoir="1"
                    leftRes1Step = CreateStepForState(
                      string.Format(FluidicsCalibrationInstructions.CALIBRATE_LEFT_RESERVOIR1, GetStringForProgressState(ProgressState.Reservoir4L)),
                      ProgressState.Reservoir1L);
                    leftRes4Step = CreateStepForState(
                      string.Format(FluidicsCalibrationInstructions.CALIBRATE_LEFT_RESERVOIR4, GetStringForProgressState(ProgressState.Reservoir1R)),
                      ProgressState.Reservoir4L);
                    rightRes1Step = CreateStepForState(
                      string.Format(FluidicsCalibrationInstructions.CALIBRATE_RIGHT_RESERVOIR1, GetStringForProgressState(ProgressState.Completed)),
                      ProgressState.Reservoir1R);
                    wasteStep.NextStep = leftRes1Step;
                    leftRes1Step.NextStep = leftRes4Step;
                    leftRes4Step.NextStep = rightRes1Step;
                    rightRes1Step.NextStep = completedStep;
                    break;

                default:
                    // Matches the range check in CreateStartStep, so it is only reached if the
                    // field holds something other than 1 or 2 when CreateSteps runs.
                    throw new ArgumentException($"Bad layoutVersion value={instrumentLayoutVersion} in {nameof(FluidicsCalibrationWizardModel)}");
            }

            // Assemble the steps
            StartStep.NextStep = wellA1Step;
            wellA1Step.NextStep = wellH1Step;
            wellH1Step.NextStep = wellA12Step;
            wellA12Step.NextStep = wellH12Step;
            // Going back from well H12 leads to the start step, not to well A12.
            wellH12Step.PreviousStep = StartStep;
            wellH12Step.NextStep = wasteStep;
        }

        /// <summary>
        /// Builds a step whose title is the state's label. Its description is that label with
        /// "Begin" replaced by the display name of ProgressState.A1. For example, "Begin Well H12"
        /// has its "Begin" swapped out, while "Waste Port" and reservoir labels contain no "Begin"
        /// and pass through unchanged.
        /// </summary>
        private Step CreateStepForState(string instructions, ProgressState state)
        {
            string description = GetStringForProgressState(state).Replace(GetStringForProgressState(ProgressState.Beginning), ProgressState.A1.GetDisplayName());
            return new Step(GetStringForProgressState(state), instructions, state, description);
        }

        /// <summary>
        /// Is static because it runs as the base constructor's argument, before the instance
        /// exists. It is therefore where a bad layoutVersion is first rejected.
        /// </summary>
        private static Step CreateStartStep(int layoutVersion)
        {
            if (layoutVersion <1 || layoutVersion>2) 
            {
                throw new ArgumentException($"Bad layoutVersion value={layoutVersion} in {nameof(FluidicsCalibrationWizardModel)}");
            }

            // Layout 2 gets its own start text. Both templates receive "Begin", the label of the
            // Beginning state.
            string instructions = string.Format(
                layoutVersion == 2 ? FluidicsCalibrationInstructions.START_CALIBRATION_VER2 : FluidicsCalibrationInstructions.START_CALIBRATION,
                GetStringForProgressState(ProgressState.Beginning));
            return new Step(FLUIDICS_CALIBRATION, instructions, ProgressState.Beginning);
        }

        /// <summary>
        /// Maps each state to the label used for step titles and instruction text. Well and
        /// reservoir labels reuse the Beginning and WastePort labels through one level of
        /// recursion.
        /// </summary>
        private static string GetStringForProgressState(ProgressState state)
        {
            switch (state)
            {
                case ProgressState.Beginning:
                    return "Begin";
                case ProgressState.A1:
                case ProgressState.H1:
                case ProgressState.A12:
                case ProgressState.H12:
                    // Formats the enum name after "Begin Well", so A12 gives "Begin Well A12".
                    return string.Format("{0} Well {1}", 
                        GetStringForProgressState(ProgressState.Beginning), state);
                case ProgressState.WastePort:
                    return "Waste Port";
                case ProgressState.Reservoir1L:
                case ProgressState.Reservoir2L:
                case ProgressState.Reservoir4L:
                case ProgressState.Reservoir1R:
                    // Reservoir states use their Display attribute name, so Reservoir4L gives
                    // "Waste Port Left Reservoir 4".
                    return $"{GetStringForProgressState(ProgressState.WastePort)} {state.GetDisplayName()}";
                case ProgressState.Completed:
                    return FLUIDICS_CALIBRATION;
                // Every declared member is handled above, so this only catches integers cast to
                // the enum outside its members.
                default:
                    return string.Empty;
            }
        }

        // enum for all possible steps that the user needs to take in this wizard
        public enum ProgressState
        {
            // Calibration was initiated
            Beginning,

            // Calibration to Wells
            A1,
            H1,
            A12,
            H12,
            // Dispose to waste port
            WastePort,
            /// <summary>
            /// Members keep their declared numeric order, so Completed sits numerically between
            /// Reservoir2L and Reservoir4L. The order in which steps run comes only from the
            /// NextStep links in CreateSteps.
            /// </summary>
            [Display(Name = "Left Reservoir 1")]
            Reservoir1L,
            [Display(Name = "Left Reservoir 2")]
            Reservoir2L,

            // Calibration was completed successfully
            Completed,

            // Reservoir 3 is blank for this calibration, as no calibration is needed.
            // so next reservoir state is R4

            [Display(Name = "Left Reservoir 4")]
            Reservoir4L,

            // Right Col - Res 1
            [Display(Name = "Right Reservoir 1")]
            Reservoir1R
        }
    }
}
