/*
 * Defines the camera rotation wizard as four steps: the inherited start step, then focus, rotate
 * and completion steps. Each new step pairs a title resource and a description resource with its
 * ProgressState value.
 */
using System.Collections.Generic;
using Lego.Properties;
using Lego.Widgets;
using Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
   public class CamRotateWizardModel : BaseWizardModel
   {
      public override void CreateSteps()
      {
         List<Step> steps = [
            StartStep,
            new Step(Resources.AdjustCameraOrientation, Resources.WizardStepCamRotateFocus, ProgressState.Focus),
            new Step(Resources.AdjustCameraOrientation, Resources.WizardStepCamRotateRotate, ProgressState.Rotate),
            new Step(Resources.WizardStepEnd, Resources.WizardStepCamRotateDone, ProgressState.Done),
         ];
         // The three new steps are listed in the same order as their ProgressState values.
         OrganizeSteps(steps);
      }

      public enum ProgressState
      {
         Start,        // Start of the workflow
         Focus,        // Focus until structure is visible
         Rotate,
         Done,         // Completion screen
      }
   }
}
