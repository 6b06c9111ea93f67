/*
 * Builds the condenser alignment wizard. After the inherited start step come centering and height
 * adjustment, then field stop adjustment, then a completion step, each with its title and
 * description resources.
 */
using System.Collections.Generic;
using Lego.Properties;
using Lego.Widgets;
using Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
   public class CondenserAlignmentWizardModel : BaseWizardModel
   {
      public override void CreateSteps()
      {
         List<Step> steps =
         [
            StartStep,
            new Step(Resources.AlignObjectiveCondenser, 
                     Resources.CondenserCenteringAndHeightIrisDescription,
                     ProgressState.AdjustCenteringAndHeight),

            new Step(Resources.CondenserFieldAdjustmentAperture, 
                     Resources.DescriptionCondenserFieldAdjustment, 
                     ProgressState.AdjustFieldStop),

            new Step(Resources.WizardStepEnd, Resources.CondenserWizardEndDescription, ProgressState.Done),
         ];
         // The new steps are listed in the same order as their ProgressState values.
         OrganizeSteps(steps);
      }

      public enum ProgressState
      {
         Start,                    // Start of the workflow
         AdjustCenteringAndHeight, // Adjust condenser centering and height
         AdjustFieldStop,          // Adjust Field diameter
         Done,                     // Done
      }
   }
}
