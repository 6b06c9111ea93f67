/*
 * Holds the on-screen text for the preflight safety-check screens, in two classes named for two
 * versions of the check, plus helpers that pick a message from the run's options. Most entries are
 * static fields, so the LegoUtil values built into them are fixed when the class is first
 * initialized. The members written with => are properties and are rebuilt on every read. The
 * second class forwards its door heading and door prompt to the first, so changing those there
 * changes both.
 */
using Prinera.Fluidics;
using System;
using Lego.Util;

namespace Lego.Core
{
    public static class SafetyCheckV1Consts
    {
        /// <summary>
        /// These are public static fields and not readonly, so any code in the program can reassign
        /// them at run time.
        /// </summary>
        public static string LOAD_BLANK_TRAY_MSG = "Put a blank tray into the cycler, if you haven't already done so.";
        public static string BLANK_FLOW_POS_MSG = "the flow cell";
        public static string CONNECT_CARRIER_MSG = $"Plug the carrier into the {LegoUtil.CODEX_BRAND_NAME} Cycler.";
        /// <summary>
        /// A property rather than a field, so the brand name is read from LegoUtil again on every
        /// access instead of once at type initialization.
        /// </summary>
        public static string CLOSE_DOOR_AND_CLICK_OK_MSG => $"Close the {LegoUtil.CODEX_BRAND_NAME} Cycler, and then click Finish to start a small fluidic exercise.";
        public static string SAMPLE_PRIME_WIDGET_HEADING = "Priming";
        public static string CLOSE_DOOR_HEADING => "Preflight Routine";
        public static string LOAD_CARRIER_MSG = "Load the sample carrier.";
        public static string BLANK_LEAKS_MSG = "Check for leaks in all tubing, especially the retaining gate caps on both your carrier and your blank tray.";
        public static string SAMPLE_LEAKS_MSG = "Check for leaks in all tubing and connections, especially the caps on your sample stage.";
        public static string TUBING_FREE_MSG = "Please check all tubing, including waste tubing, extends freely into their bottles.";

        /// <summary>
        /// Each type test is a separate if with no else, so when a bottle matches more than one
        /// type, the last matching assignment wins.
        /// </summary>
        public static string GetBottleDisplayName(Bottle bottle)
        {
            string display = null;

            if (bottle is DmsoBottle)
                display = "DMSO";
            if (bottle is WaterBottle)
                display = "Water";
            if (bottle is BufferBottle)
                display = "Buffer";

            // If no type matched, display is still null and the concatenation treats it as empty,
            // so the result is just " Bottle".
            return display + " Bottle";
        }
    }

    public static class SafetyCheckV2Consts
    {
        /// <summary>
        /// Built once when the class is initialized, so the date shown is whatever
        /// LegoUtil.DMSOEarliestMixDate held at that moment.
        /// </summary>
        public static string DMSO_FRESHNESS_MSG = $"Please ensure that the DMSO in the DMSO bottle was mixed no earlier than {LegoUtil.DMSOEarliestMixDate}.";

        public static string LOAD_WELLPLATE_MSG = $"Load the {LegoUtil.CODEX_BRAND_NAME} WGA mix, RelA, probe QC sample, and any quenched or backfilled samples into the wells of the well plate.";
        public static string LOAD_WELLPLATE_NOTE_MSG = "Remember to load both rows of the well plate.";

        public static string WATER_CHECK_MSG = $"Is there at least {LegoUtil.MILLILITER_STRING} of water in the bottle?";
        public static string REAGENT_4xSSC_CHECK_MSG = $"Is there at least {LegoUtil.MILLILITER_STRING} of 4xSSC in each well of the well plate row(s) you will use?";
        public static string ACD_CHECK_MSG = $"Is there at least {LegoUtil.MILLILITER_STRING} of ACD in each well in your wellplate row(s)?";
        public static string CLOSE_DOOR_MSG = "Close the cycler door.";
        public static string REMOVE_CARRIER_MSG = "Remove the previous sample carrier, if it is currently connected.";
        public static string CONNECT_CARRIER_MSG = $"Plug the sample carrier into the {LegoUtil.CODEX_BRAND_NAME} Cycler.";
        public static string CONNECT_CARRIER_NOTE = "Warning! If this is a pre-fixed slide, please place it into the sample carrier *before* plugging the sample carrier into the Cycler.";

        public static string BLANK_LEAKS_CONFIRM_POS1_MSG = $"Has {LegoUtil.POSITION_1_NAME_LOWER} previously been checked for leaks in the past 24 hours? Note: this check can be done with the blank tray.";
        public static string BLANK_LEAKS_CONFIRM_POS2_MSG = $"Has {LegoUtil.POSITION_2_NAME_LOWER} previously been checked for leaks in the past 24 hours? Note: this check can be done with the blank tray.";
        public static string SAMPLE_LEAKS_CONFIRM_POS1_MSG = $"Has {LegoUtil.POSITION_1_NAME_LOWER} previously been checked for leaks in the past hour?";
        public static string SAMPLE_LEAKS_CONFIRM_POS2_MSG = $"Has {LegoUtil.POSITION_2_NAME_LOWER} previously been checked for leaks in the past hour?";
        public static string TIGHTEN_CAPS_MSG = "Tighten all retaining gate caps, including those on your blank tray.";
        public static string PLACE_CARRIER_MSG = "Place your sample carrier into your sample stage, if it is not already there,  and tighten all caps.";
        public static string TUBING_FREE_MSG = "Please check all tubing, including waste tubing, extends freely into their bottles.";
        public static string RETAINING_GATE_MSG = "Please ensure that the retaining gate cords are hanging freely without any tension.";

        public static string SAMPLE_VALIDATION_MSG = "Is your sample fully enclosed underneath the wall of the flow cell?";

        public static string DRAW_ROI_INSTRUCTIONS = "Use mouse to draw rectangles in the image to define ROIs";
        public static string ROI_WARNING = "Draw focus ROIs that bound areas of tissue elsewhere on the slide";

        /// <summary>
        /// The message is split over two interpolated literals joined with +, so the second half
        /// starts with the brand name directly after "connected to the ".
        /// </summary>
        public static string AC1_RING_CHECK_MSG = $"Check the plumbing to the ACF ring of Cycler chamber 1 to ensure it is the inner ring connected to the {LegoUtil.CODEX_BRAND_NAME} Cycler and the outer ring connected to the " +
                                      $"{LegoUtil.CODEX_BRAND_NAME} wastewater collection container. Click OK to trigger a quick three-pass wash cycle.";

        /// <summary>
        /// Forwarding to the first class keeps a single source for the door prompt and the heading
        /// on the next line.
        /// </summary>
        public static string CLOSE_DOOR_AND_CLICK_OK_MSG => SafetyCheckV1Consts.CLOSE_DOOR_AND_CLICK_OK_MSG;
        public static string CLOSE_DOOR_HEADING => SafetyCheckV1Consts.CLOSE_DOOR_HEADING;

        /// <summary>
        /// Only the two one-sided cases name a position: with position 1 used, position 2 is
        /// sealed, and the reverse. Example: (true, false) asks to seal position 2.
        /// </summary>
        public static string GetLoadBlankTrayMsg(bool hasExp1, bool hasExp2)
        {
            if (hasExp1 && !hasExp2)
                return $"Seal {LegoUtil.POSITION_2_NAME_LOWER} with a blank tray, leaving {LegoUtil.POSITION_1_NAME_LOWER} for your sample.";
            if (!hasExp1 && hasExp2)
                return $"Seal {LegoUtil.POSITION_1_NAME_LOWER} with a blank tray, leaving {LegoUtil.POSITION_2_NAME_LOWER} for your sample.";
            // Reached when both flags are true and also when both are false, so both positions get
            // the same generic sealing prompt.
            return $"Please seal {LegoUtil.POSITION_1_NAME_LOWER} and {LegoUtil.POSITION_2_NAME_LOWER} using one or two blank trays.";
        }

        /// <summary>
        /// Mirrors GetLoadBlankTrayMsg: one flag set gives a position-specific message telling the
        /// user to leave the other position empty.
        /// </summary>
        public static string GetLoadSampleMsg(bool usingSample1, bool usingSample2)
        {
            if (usingSample1 && !usingSample2)
                return $"Connect a sample carrier into {LegoUtil.POSITION_1_NAME_LOWER} and leave {LegoUtil.POSITION_2_NAME_LOWER} empty.";
            if (!usingSample1 && usingSample2)
                return $"Leave {LegoUtil.POSITION_1_NAME_LOWER} empty and connect a sample carrier into {LegoUtil.POSITION_2_NAME_LOWER}.";
            // Both or neither position in use falls through to this generic wording.
            return "Connect the sample carriers.";
        }

        public static string GetDiskSpaceMsg(ulong estimatedDiskSpaceMB, ulong availableDiskSpaceMB)
        {
            // The cast to double comes before the division so it is not integer division; 1000 MB
            // gives 0.9765625, rounded to 0.98 GB, where integer division would give 0.
            double estimatedDiskSpaceGB = Math.Round((double)estimatedDiskSpaceMB / 1024, 2);
            double availableDiskSpaceGB = Math.Round((double)availableDiskSpaceMB / 1024, 2);

            return $"You need an estimated {estimatedDiskSpaceGB} GB per experiment and there is currently {availableDiskSpaceGB} GB of free space available.";
        }

        public static string GetInitializeInstrumentMsg(bool initialized)
        {
            return "Pushing initialization on Run button was: " + (initialized ? "Successful" : "Not Successful");
        }

        /// <summary>
        /// Differs from the first version: BufferBottle is tested last, so any bottle that is also
        /// a BufferBottle ends up labelled with the brand buffer name.
        /// </summary>
        public static string GetBottleDisplayName(Bottle bottle)
        {
            string display = null;

            if (bottle is VacuumWasteBottle)
                display = "Waste";
            if (bottle is Cab1BufferBottle)
                display = "Wash 1";
            if (bottle is Cab2BufferBottle)
                display = "Wash 2";
            if (bottle is BufferBottle)
                display = $"{LegoUtil.CODEX_BRAND_NAME} Buffer";

            return display + " Bottle";
        }
    }
}
