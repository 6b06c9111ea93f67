using System;
using System.Collections.Generic;
using Lego.Widgets;
using Lego.Widgets.Wizard;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Steps for Leveling the CX
    /// </summary>
    public class StageLevelingWizardModel : BaseWizardModel
    {
        /// <summary>
        /// message to tell user to set the EPI mirror to the desired minimum position of the beam expander
        /// </summary>
        private readonly string mSetEPIstep =
            $@"Set the beam expander to the minimum position of the desired range, and set the EPI mirror to the middle position.";

        /// <summary>
        /// message to tell user to set the EPI mirror to the desired maximum position of the beam expander
        /// </summary>
        private readonly string mFixEPIstep =
            $@"Change the beam expander to the maximum position of the desired range";

        /// <summary>
        /// message to tell user to set the field stop to the top of its desired range
        /// </summary>
        private readonly string mSetFieldStopStep =
            $@"Set the field stop to the minimum position of the desired range, and set the OBJ mirror to the middle position.";

        /// <summary>
        /// message to tell user to set the field stop to the bottom of its desired range
        /// </summary>
        private readonly string mFixFieldStopStep =
            $@"Change the field stop to the maximum position of the desired range, and set the OBJ mirror to the middle position.";

        /// <summary>
        /// message to tell user to set the OBJ mirror to the desired minimum position of the field stop 
        /// </summary>
        private readonly string mSetObjStep = $@"Set the field stop to the maximum position of the desired range.";

        /// <summary>
        /// message to tell user to set the OBJ mirror to the desired maximum position of the field stop 
        /// </summary>
        private readonly string mFixObjStep = $@"Change the field stop to the minimum position of the desired range.";

        /// <summary>
        /// message to tell user to place the mirrors parallel to the stage
        /// </summary>
        private readonly string mCoarseMirrorStep =
            $@"Move the entire optics assembly in the Y direction (towards or away from the stage) until the two red circles are at the same height on both sides of the leveling tool.";

        /// <summary>
        /// message to tell user to place the mirrors at 45 degrees
        /// </summary>
        private readonly string mFineMirrorStep =
            $@"Adjust the position of the two mirrors until the red circles (light from the OBJ mirror) and the green circles (light from the EPI mirror) are superimposed on both sides of the leveling tool.";
        /// <summary>
        /// message that indicates completion of the leveling process
        /// </summary>
        private readonly string mCompletedStep =
            $@"You are done! " +
            $@"Take the field stop back to its normal maximum position, and set the EPI mirror to its original position.";
                
        /// <summary>
        /// the states of this sequence
        /// </summary>
        public enum ProgressState
        {
            /// <summary>start state</summary>
            Start,
            /// <summary>user was told to set epi mirror to close to the center of the range to make its motions are smaller</summary>
            SetEPI,
            /// <summary>user was told to set field stop to its closest place</summary>
            SetFieldStop,
            /// <summary>user was told to set obj mirror to close to the center of the range to make its motions are smaller</summary>
            SetObj,
            /// <summary>prompt the user for a coarse alignment of the mirrors</summary>
            Mirror1,
            /// <summary>prompt the user for a fine alignment of the mirrors</summary>
            Mirror2,
            /// <summary>user was told to set epi mirror back to the other side of the range</summary>
            FixEPI,
            /// <summary>user was told to set field stop back to its other place</summary>
            FixFieldStop,
            /// <summary>user was told to set obj mirror back to the other side of the range</summary>
            FixObj,
            /// <summary>completed runs</summary>
            Completed
        };

        /// <summary>
        /// ctor that starts at start state
        /// </summary>
        public StageLevelingWizardModel() : base(new Step("1", mStartStep, ProgressState.Start))
        {
            // Runs after the base constructor has received the start step, so StartStep is already
            // available when the step list is built.
            CreateSteps();
        }

        /// <summary>
        /// This is a static field, so it is initialized before any instance constructor runs; the
        /// base constructor call above can therefore use it even though it is declared lower in the
        /// file.
        /// </summary>
        private static string mStartStep = $@"To prepare for the leveling procedure you will perform the following steps:" +
                                     $@"{Environment.NewLine}{Environment.NewLine}" +
                                     $@"{Environment.NewLine}Step 1: Set the EPI mirror halfway in its range, and set the field stop to its narrowest setting ('opened' to the minimum allowed)."+
                                     $@"{Environment.NewLine}Step 2: Turn off the incident bright field light and the EPI laser."+
                                     $@"{Environment.NewLine}Step 3: Turn off the epi-continuous wheel to all open positions. Make sure that it is not between any positions."+
                                     $@"{Environment.NewLine}Step 4: Flip in the leveling tool (with the 10x/0.4NA objective lens in the light path) at the C-mount."+
                                     $@"{Environment.NewLine}"+
                                     $@"{Environment.NewLine}When you have completed these steps, click the {GuiConstants.FORWARD_INDICATOR} button to continue.";

        /// <summary>
        /// Instantiate steps
        /// </summary>
        public override void CreateSteps()
        {
            // The list order is the order the technician sees. The Fix steps undo the Set steps in
            // reverse: OBJ first, then field stop, then EPI. They do not follow the enum order, so
            // do not reorder this list to match the enum.
            List<Step> lsSteps = new List<Step>
            {
                StartStep,
                new Step("2", mSetEPIstep, ProgressState.SetEPI),
                new Step("3", mSetFieldStopStep, ProgressState.SetFieldStop),
                new Step("4", mSetObjStep, ProgressState.SetObj),
                new Step("5", mCoarseMirrorStep, ProgressState.Mirror1),
                new Step("6", mFineMirrorStep, ProgressState.Mirror2),
                new Step("7", mFixObjStep, ProgressState.FixObj),
                new Step("8", mFixFieldStopStep, ProgressState.FixFieldStop),
                new Step("9", mFixEPIstep, ProgressState.FixEPI),
                new Step("10", mCompletedStep, ProgressState.Completed)
            };
            // Hands the ordered list to the base wizard. Step names "1" to "10" follow the list
            // position, so a step inserted here also needs the later names shifted.
            OrganizeSteps(lsSteps);
        }
    }
}
