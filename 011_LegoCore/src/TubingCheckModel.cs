/*
 * Runs an interactive safety check before a run and combines five conditions into IsReady: carrier
 * on stage, scanner moved to the check point, tubing free, retaining gate closed, and a passed
 * tray check. The constructor picks messages and starting tray flags from the instrument layout
 * version. Version 1 presets the tray flags to true; version 2 needs ConfirmTrays to pass.
 * PollSafetyStatus refreshes the carrier state from the scanner, while tubing and gate state
 * arrive through public setters. ConfirmTrays reads each flow cell's QR barcode, compares the tray
 * type with whether the run uses that sample, and returns a user message on failure.
 */
using System;
using Prinera.Fluidics;
using Lego.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;

namespace Lego.Core
{
    /// <summary>
    /// Overrides IsReady and PollSafetyStatus from the base class; Scanner and SetProperty also
    /// come from the base.
    /// </summary>
    public class TubingCheckModel : BaseInteractiveSafetyCheckModel
    {
        // Help lines appended to a failed tray check.
        private const string fluidicsHelpString = "Remove the blocking tray from the flow cell, then check the fluidics.";
        /// <summary>
        /// Appended only when neither flow cell reported UnexpectedBlockingTray, so every failure
        /// in that message is a missing blocking tray.
        /// </summary>
        private const string missingBlockTrayHelpString = "Place a blocking tray in each flow cell, then run the check again.";

        /// <summary>
        /// Throws ArgumentException for any layout version other than 1 or 2, and reads the carrier
        /// type once so CarrierOnStage is correct before the first poll.
        /// </summary>
        public TubingCheckModel(ILegoSlideScanner scanner, IInstrument inst, ITubingChecker tubingChecker, RunExperimentDto runExperimentDto)
            : base(inst, scanner, runExperimentDto)
        {
            SetRunExperimentSettings(runExperimentDto);
            switch (inst.LayoutVersion)
            {
                case 1:
                    TubingFreeMsg = SafetyCheckV1Consts.TUBING_FREE_MSG;
                    IsLayoutVersion1 = true;
                    // If we are using V1 layout we need to only look for tubing is free
                    // In V1 there were no trays, and tube sensor didn't work with a tray present.
                    TrayCheckRun = true;
                    // With both tray flags preset, IsReady on a version 1 layout depends only on
                    // the other four conditions, and ConfirmTrays is not needed.
                    TraysDecodedCorrectly = true;
                    break;
                case 2:
                    TubingFreeMsg = SafetyCheckV2Consts.TUBING_FREE_MSG;
                    IsLayoutVersion1 = false;
                    // Starting both flags false keeps IsReady false until ConfirmTrays runs and
                    // both flow cells pass.
                    TrayCheckRun = false;
                    TraysDecodedCorrectly = false;
                    break;
                default:
                    throw new ArgumentException($"Unexpected layout version: " + inst.LayoutVersion);
            }
            // The retaining gate message uses the version 2 constant for both layouts.
            RetainingGateMsg = SafetyCheckV2Consts.RETAINING_GATE_MSG;
            var carrierTypeisLipSoakTrough = (Scanner.GetCarrierType() ==
                                              Data.LegoCarrierStatus.LegoCarrierType.LipSoakTrough);
            FenteRia.Log.TraceInformation(carrierTypeisLipSoakTrough ? "|SSFSafetyCheck| Carrier type is Trough" : "|SSFSafetyCheck| Carrier type is not Trough");
            // Writes the backing field directly, so no "Carrier on Stage" trace line is logged
            // during construction.
            carrierOnStage = carrierTypeisLipSoakTrough;
            this.tubingChecker = tubingChecker;
        }

        public override bool IsReady
        {
            get
            {
                // All four hardware conditions must hold before the tray flags are considered; if
                // any of them is false, the result is false whatever the tray state.
                if (CarrierOnStage && MovedToCheckPoint && TubingIsFree && RetainingGateClosed)
                {
                    // Readiness needs both that the tray check ran and that TraysDecodedCorrectly
                    // is true; a failed decode also shows up through the error message from
                    // ConfirmTrays.
                    return TrayCheckRun && TraysDecodedCorrectly;
                }
                return false;
            }
        }

        private ITubingChecker tubingChecker;

        private ITubingChecker TubingChecker => tubingChecker;
        private void SetTubingChecker(ITubingChecker ctc)
        {
            this.tubingChecker = ctc;
        }

        /// <summary>
        /// Supplies UsingSample1 and UsingSample2 and each sample's scan folder to the barcode
        /// checks.
        /// </summary>
        private RunExperimentDto runExperimentSettings;

        private RunExperimentDto RunExperimentSettings => runExperimentSettings;

        private void SetRunExperimentSettings(RunExperimentDto re)
        {
            this.runExperimentSettings = re;
        }

        public string CarrierOnStageMessage => SafetyCheckV2Consts.PLACE_CARRIER_MSG;

        public string TubingFreeMsg { get; private set; }
        public string RetainingGateMsg { get; private set; }

        private bool carrierOnStage;
        public bool CarrierOnStage
        {
            get { return carrierOnStage; }
            private set
            {
                // Logs only on an actual change, so repeated polls with the same carrier state add
                // no trace lines.
                if (carrierOnStage != value)
                {
                    FenteRia.Log.TraceInformation("|SSFSafetyCheck| Carrier on Stage : "
                                                  + (value ? "true" : "false") + " [NewEvent]");
                }
                SetProperty(ref carrierOnStage, value);
            }
        }

        private bool movedToCheckPoint;
        public bool MovedToCheckPoint
        {
            get { return movedToCheckPoint; }
            private set
            {
                SetProperty(ref movedToCheckPoint, value, nameof(MovedToCheckPoint));
            }
        }

        private bool tubingIsFree;
        public bool TubingIsFree
        {
            get { return tubingIsFree; }
            // Unlike CarrierOnStage, this setter logs on every assignment, including unchanged
            // values.
            set
            {
                SetProperty(ref tubingIsFree, value, nameof(TubingIsFree));
                FenteRia.Log.TraceInformation("|SSFSafetyCheck| Tubing is Free Set to : "
                                              + (value ? "true" : "false") + " [EventEvent]");
            }
        }

        private bool retainingGateClosed;
        public bool RetainingGateClosed
        {
            get { return retainingGateClosed; }
            set
            {
                // Logs on every assignment, as TubingIsFree does.
                SetProperty(ref retainingGateClosed, value, nameof(RetainingGateClosed));
                FenteRia.Log.TraceInformation("|SSFSafetyCheck| Retaining Gate Closed set to: "
                                              + (value ? "true" : "false") + " [EventEvent]");
            }
        }

        /// <summary>
        /// Records that a tray check has run, whatever its outcome; IsReady needs both this and
        /// TraysDecodedCorrectly.
        /// </summary>
        private bool trayCheckRun;
        public bool TrayCheckRun
        {
            get { return trayCheckRun; }
            private set
            {
                SetProperty(ref trayCheckRun, value);
            }
        }

        private bool traysDecodedCorrectly;
        public bool TraysDecodedCorrectly
        {
            get { return traysDecodedCorrectly; }
            private set
            {
                SetProperty(ref traysDecodedCorrectly, value, nameof(TraysDecodedCorrectly));
            }
        }

        // The user should not get "stuck" in case the tubing checker is failing for some reason,
        // since this doesn't actually cause a fluidics issue.  So no exception is raised; the error is returned instead.
        public void MoveToCheckPoint(out string errorMsg)
        {
            // Null on success; a non-null value means the move failed.
            errorMsg = null;
            try
            {
                this.TubingChecker.MoveToCheckLocation();
                // Set only after MoveToCheckLocation returns; if it throws, MovedToCheckPoint
                // keeps its previous value and IsReady stays false.
                MovedToCheckPoint = true;
                FenteRia.Log.TraceInformation("|SSFSafetyCheck| Moving to tubing check point.");
            }
            catch (Exception ex)
            {
                const string EX_MSG = "Error while checking flow cells. Exception: ";
                FenteRia.Log.TraceError(EX_MSG, ex);
                // The returned text has no exception details; those go only to the trace log.
                errorMsg = EX_MSG;
            }
        }

        /// <summary>
        /// Checks flow cell 1, then flow cell 2. On failure the message has one line per failing
        /// cell and then one help line. Example: the run uses only sample 1, and both cells hold
        /// user trays. Cell 2 gives MissingBlockingTray, so the message is "Flow Cell #2 is not in
        /// use and is missing a blue blocker tray." followed by the missing-tray help line.
        /// </summary>
        public void ConfirmTrays(out string errorMessage)
        {
            errorMessage = string.Empty;
            // With fake hardware, both flags pass without scanning and the message stays empty.
            if (global::Scanner.Data.ConfigHelperBase.UseFakeHardware)
            {
                TrayCheckRun = true;
                TraysDecodedCorrectly = true;
                return;
            }

            var trayTestResults1 = ScanAndCompareBarcodes(1);
            var trayTestResults2 = ScanAndCompareBarcodes(2);
            // Set true even when decoding fails, so TraysDecodedCorrectly alone decides the tray
            // part of IsReady.
            TrayCheckRun = true;
            TraysDecodedCorrectly = trayTestResults1 == TrayTestResults.CorrectTray && trayTestResults2 == TrayTestResults.CorrectTray;
            if (!TraysDecodedCorrectly)
            {
                errorMessage = string.Empty;
                if (trayTestResults1 != TrayTestResults.CorrectTray)
                {
                    errorMessage += "Flow Cell #1 " + trayTestResults1.GetDescription() + Environment.NewLine;
                    FenteRia.Log.TraceInformation("|SSFSafetyCheck| Tray check failure Flow Cell #1" + trayTestResults1.GetDescription());
                }
                if (trayTestResults2 != TrayTestResults.CorrectTray)
                {
                    errorMessage += "Flow Cell #2 " + trayTestResults2.GetDescription() + Environment.NewLine;
                    FenteRia.Log.TraceInformation("|SSFSafetyCheck| Tray check failure Flow Cell #2" + trayTestResults2.GetDescription());
                }
                // If either cell has an unexpected blocking tray, the fluidics help line wins,
                // even when the other cell is missing its tray.
                if (trayTestResults1 == TrayTestResults.UnexpectedBlockingTray || trayTestResults2 == TrayTestResults.UnexpectedBlockingTray)
                {
                    errorMessage += fluidicsHelpString;
                }
                else
                {
                    errorMessage += missingBlockTrayHelpString;
                }
            }
        }

        public void MoveScannerToLoadPoint()
        {
            Scanner.ParkSafelyAtLoadPoint();
        }

        /// <summary>
        /// Only CarrierOnStage is refreshed here; TubingIsFree and RetainingGateClosed change only
        /// through their public setters.
        /// </summary>
        protected override void PollSafetyStatus()
        {
            // Check if a carrier is on the stage.
            CarrierOnStage = Scanner.GetCarrierType() == Data.LegoCarrierStatus.LegoCarrierType.LipSoakTrough;
        }

        /// <summary>
        /// Accepts only flow cell 1 or 2, logs the decoded tray and flow cell barcodes, and judges
        /// the tray against whether the run uses the matching sample.
        /// </summary>
        TrayTestResults ScanAndCompareBarcodes(int fcNum)
        {
            if (fcNum < 1 || fcNum > 2)
            {
                throw new ArgumentOutOfRangeException($"|SSFSafetyCheck| Flow Cell Number {fcNum} is not valid. 1 and 2 are the only valid inputs.");
            }

            var barcodeData = fcNum == 1 ? GetBarcodeDataFlowCell1() : GetBarcodeDataFlowCell2();
            FenteRia.Log.TraceInformation(TrayDescription(fcNum, barcodeData));
            FenteRia.Log.TraceInformation(FlowCellDescription(fcNum, barcodeData));

            // Flow cell 1 maps to sample 1 and flow cell 2 to sample 2.
            bool usingThisFlowCell = fcNum == 1
                ? RunExperimentSettings.UsingSample1
                : RunExperimentSettings.UsingSample2;
            return CompareToExpected(barcodeData.TrayTypeOf, usingThisFlowCell);
        }

        FlowCellBarcodes GetBarcodeDataFlowCell1()
        {
            // When sample 1 is not in use, sample 2's scan folder is passed instead, so a folder
            // path is available for either cell.
            string path = RunExperimentSettings.UsingSample1
                            ? TaskUtilities.GetScanFolder(RunExperimentSettings.Sample1Settings.PartialTaskItem)
                            : TaskUtilities.GetScanFolder(RunExperimentSettings.Sample2Settings.PartialTaskItem);
            return GetBarcodeDataForFlowCell(0, true, path);
        }

        FlowCellBarcodes GetBarcodeDataFlowCell2()
        {
            string path = RunExperimentSettings.UsingSample2
                            ? TaskUtilities.GetScanFolder(RunExperimentSettings.Sample2Settings.PartialTaskItem)
                            : TaskUtilities.GetScanFolder(RunExperimentSettings.Sample1Settings.PartialTaskItem);
            // Flow cell 2 uses field-of-view index 1, and false marks it as not flow cell 1.
            return GetBarcodeDataForFlowCell(1, false, path);
        }

        /// <summary>
        /// Builds a QR code acquirer for the given field-of-view index and folder. AcquireAndDecode
        /// receives the index plus one, so index 0 becomes cell 1 and index 1 becomes cell 2.
        /// </summary>
        private FlowCellBarcodes GetBarcodeDataForFlowCell(int fovIndex, bool sampleIsFlowCell1, string path)
        {
            var decoder = new Acquisition.FlowCellBarcodeAcquirer(Scanner,
                global::Scanner.Data.LabelTextDecoder.BarcodeFormats.QRCode,
                fovIndex, path
            );
            return decoder.AcquireAndDecode(sampleIsFlowCell1, fovIndex + 1);
        }

        private string TrayDescription(int fcNum, FlowCellBarcodes barcodes)
        {
            string trayTypeDescription = string.Empty;
            // Any tray type other than Unknown or BlockingTray is reported as a user tray.
            switch (barcodes.TrayTypeOf)
            {
                case TrayType.Unknown:
                    trayTypeDescription = "Unable to decode Tray Type,";
                    break;
                case TrayType.BlockingTray:
                    trayTypeDescription = "Blocking Tray,";
                    break;
                default:
                    trayTypeDescription = "USER TRAY,";
                    break;
            }

            // Example for cell 1 with a blocking tray: a newline and tab, then "Flow Cell: 1,
            // Tray: <tray content>, Type Blocking Tray,.".
            return String.Format("\n\tFlow Cell: {0}, Tray: {1}, Type {2}.",
                fcNum, barcodes.TrayContent, trayTypeDescription
            );
        }

        private string FlowCellDescription(int fcNum, FlowCellBarcodes barcodes)
        {
            string msgFormat = "\n\tFlow Cell: {0}, Flow Cell Barcode: {1}";

            return String.Format(
                msgFormat,
                fcNum,
                barcodes.CarrierContent
            );
        }

        /// <summary>
        /// A used cell with a blocking tray gives UnexpectedBlockingTray. An unused cell with any
        /// other type, Unknown included, gives MissingBlockingTray. Every other case, including a
        /// used cell with Unknown, gives CorrectTray.
        /// </summary>
        TrayTestResults CompareToExpected(TrayType observedType, bool isUsingFc)
        {
            if (isUsingFc && observedType == TrayType.BlockingTray)
            {
                return TrayTestResults.UnexpectedBlockingTray;
            }
            if (!isUsingFc && observedType != TrayType.BlockingTray)
            {
                return TrayTestResults.MissingBlockingTray;
            }
            return TrayTestResults.CorrectTray;
        }
    }
}
