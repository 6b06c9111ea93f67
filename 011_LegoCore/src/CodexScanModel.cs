/*
 * Drives a Codex run on up to two sample carriers, then an optional post-experiment clean, and
 * reports progress to the overview tab through status events while asking the user questions
 * through messenger dialogs. RunCodexScanExperiment renews the shared cancellation source, hands
 * both experiments to a MultiSampleOrchestrator, and, if the run ends without cancel or error,
 * asks whether to check the trays, waste and feeder and then clean. A cancel zeroes the pump,
 * homes the instrument, unlatches the door and parks the scanner. An error unlatches the door,
 * homes the instrument unless the error is a critical robot error, and parks the scanner. An error
 * flagged as a missing sample can instead resume cleaving for sample 2, starting at the well of
 * the previous cycle. The IsExperimentRunning flag and the one CancellationTokenSource are shared
 * by the scan, the cleaving and the clean, and a sample counts as used only when its settings
 * carry an experiment description.
 */
using Acapella;
using Prinera.Fluidics;
using System;
using Scanner.Data;
using CodexOperations;
using FenteRia;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using Lego.Data;
using Lego.Util;
using Lego.Acquisition;
using Lego.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using static Lego.Util.LegoUtil;

namespace Lego.Core
{
    public partial class CodexScanModel : ObservableObject
    {
        ILegoSlideScanner _scanner;
        IInstrument _instrument;
        AcapellaEngine _engine;
        /// <summary>
        /// Only handed on to the cleaving runner when a missing-sample error resumes cleaving.
        /// </summary>
        readonly FenteRia.ArrayPool<Byte> _arrayPool;
        /// <summary>
        /// Both experiment objects go to the orchestrator unchanged, even for a sample that is not
        /// used; the orchestrator gets empty names for unused samples.
        /// </summary>
        CodexTaskFullExperiment _Sample1FullExperiment;
        CodexTaskFullExperiment _Sample2FullExperiment;
        /// <summary>
        /// One source is shared by the orchestrator, the cleaving runner and the clean runner.
        /// ResetCancelToken replaces it at the start of each scan, and the clean that follows a
        /// scan uses that same source.
        /// </summary>
        CancellationTokenSource _cancellationToken;
        /// <summary>
        /// A null or empty address means the run gets no EmailSender. SendCancelEmail separately
        /// checks the address format before sending anything.
        /// </summary>
        string _emailAdd;

        private SampleSettings _sample1Settings;

        /// <summary>
        /// Model for running codex scans. This model primarily contains logic for dealing with running experiments on the Scope
        /// </summary>
        public CodexScanModel(ILegoSlideScanner scanner, AcapellaEngine engine, IInstrument instrument, FenteRia.ArrayPool<Byte> arrayPool,
            RunExperimentDto runExperimentDto)
        {
            _scanner = scanner;
            _instrument = instrument;
            _engine = engine;
            _arrayPool = arrayPool;
            // Experiments and settings are copied straight from the DTO. The settings can only be
            // set here, so UsingSample1 and UsingSample2 stay fixed for the life of the model.
            _Sample1FullExperiment = runExperimentDto.Sample1FullExperiment;
            _Sample2FullExperiment = runExperimentDto.Sample2FullExperiment;
            Sample1Settings = runExperimentDto.Sample1Settings;
            Sample2Settings = runExperimentDto.Sample2Settings;
            _emailAdd = runExperimentDto.EmailAddress;
        }

        private SampleSettings _sample2Settings;

        public SampleSettings Sample1Settings { get => _sample1Settings; private set => _sample1Settings = value; }
        public SampleSettings Sample2Settings { get => _sample2Settings; private set => _sample2Settings = value; }

        /// <summary>
        /// Returns the Layout Version of the instrument
        /// </summary>
        public int HWLayoutVersion
        {
            // Read from the instrument on every access. HandleLoadBlankTrays uses it to choose the
            // layout-version-1 wording.
            get => _instrument.LayoutVersion;
        }

        /// <summary>
        /// Every per-sample branch in this class is driven by this null test. A settings object
        /// without an ExpDescription is treated as an empty carrier.
        /// </summary>
        internal bool UsingSample1 { get => Sample1Settings.ExpDescription != null; }

        internal bool UsingSample2 { get => Sample2Settings.ExpDescription != null; }

        /// <summary>
        /// If an experiment is Running
        /// </summary>
        bool _isExperimentRunning = false;
        /// <summary>
        /// SetProperty raises property-change notification, so bound views see each run start and
        /// end. Each run method sets the flag true at its start and false in its finally block.
        /// </summary>
        public bool IsExperimentRunning { get => _isExperimentRunning; private set => SetProperty(ref _isExperimentRunning, value); }

        /// <summary>
        /// Method to cancel an experiment
        /// </summary>
        public void CancelRunner()
        {
            _cancellationToken.Cancel();
        }


        /// <summary>
        /// Used for the overview status of a halted sample and, after an error, for every used
        /// sample.
        /// </summary>
        private string MakeHaltedExpMsg()
        {
            return $"Experiment halted as user responded Cancel to the {LegoUtil.CODEX_BRAND_NAME} run";
        }

        /// <summary>
        /// Method to run the codex multi sample experiment for both samples, followed by the Post Experiment Clean if the user confirms.
        /// </summary>
        public void RunCodexScanExperiment()
        {
            // canceled is set on both the cancel path and the error path, so the "Experiment is
            // done" question and the clean are offered only after a run that ended normally.
            // emailSender stays null when there is no address, and the null-conditional call in
            // the error handler then skips the email.
            bool canceled = false;
            // set up email notification
            EmailSender emailSender = string.IsNullOrEmpty(_emailAdd) ? null : new EmailSender(new List<string> { _emailAdd }, LegoUtil.FUSION_BRAND_NAME, string.Empty);
            string errorMsg;
            RequestResponseFromUserMessage experimentOverMessage;

            try
            {
                // The token source is renewed before the run is marked as running, so a cancel from
                // a previous run cannot stop this one and a cancel during init stops this run.
                // CancelRunner needs this token source to exist, so calling it before the first
                // run would fail.
                ResetCancelToken();
                // set that an experment is running
                IsExperimentRunning = true;
                InitPrototypeMsgsForCoords();
                _instrument.CheckDoorAndInitInstrument();
                // An unused sample passes an empty name, which matches the empty name shown for a
                // missing carrier.
                string sampleAName = UsingSample1 ? Sample1Settings.SampleName : string.Empty;
                string sampleBName = UsingSample2 ? Sample2Settings.SampleName : string.Empty;
                // The orchestrator gets the shared token source, so CancelRunner during the run
                // surfaces here as OperationCanceledException.
                MultiSampleOrchestrator multiSampleOrch = new(_instrument, sampleAName, sampleBName, emailSender, _cancellationToken);
                // Run the Codex sample once
                RunStatus expResults = multiSampleOrch.RunExperiments(_Sample1FullExperiment, _Sample2FullExperiment);

                // move the scanner to a safe position
                MoveScannerToLoadPoint();

                // tell user scan is done
                UpdateLastExperimentCompletedTimeMessage(expResults);
                // For a single-sample run that did not finish Healthy, this method throws
                // ApplicationException. That exception is caught by the general handler below and
                // treated as an error: an email is sent and the wrap-up runs.
                ShowUserDialogAfterExpComplete(expResults);

            }
            catch (OperationCanceledException) // this occurs when the user cancels the run
            {
                // Marking the run canceled keeps the completion question and the clean from
                // running after the halt dialog.
                canceled = true;
                OnUserCanceledOperation(CancelSourceType.CodexScan);
                // The message is built after OnUserCanceledOperation has already zeroed the pump,
                // homed the instrument and parked the scanner.
                string msg = MakeResetScopeMsg();
                Log.TraceInformation(msg);
                ShowErrorDialog(DialogType.Info, msg, "Experiment Halted");
            }
            catch (Exception ex)
            {

                canceled = true;
                // A flow-cell leak replaces the normal subject with the leak instructions.
                // Otherwise the text names whichever samples were used.
                errorMsg = MakeExpFailureEmailSubject(ex);

                emailSender?.SendError(errorMsg);

                Log.TraceError(errorMsg, ex);

                // hw issue so show the detected error msg immediately
                if (ErrorUtils.IsScopeCommException(ex))
                {
                    // Only the home move and door unlatch are tried. The process then exits with
                    // code 1, so OnErrorDuringProgram, the overview update and the failure dialog
                    // never run for a comms error.
                    CyclerRunnerUtils.MoveHomeAndUnlatchDoor(_instrument); // can't do anything else b/c scope is bad
                    ShowErrorDialog(DialogType.Error, ErrorUtils.SCOPE_COMM_ERROR_MSG, ErrorUtils.SCOPE_COMM_ERROR_TITLE);
                    System.Environment.Exit(1);
                }

                // This either wraps up the hardware or resumes cleaving. It runs before the
                // overview is marked halted and before the failure dialog is shown.
                OnErrorDuringProgram(ex);

                // update overview tab
                CodexScanCleanup();

                // show the error dialog
                FailureTOA();

            }
            finally
            {
                // The flag clears before the completion question, so the UI shows idle while the
                // user decides. RunPostExperimentClean sets it again if the clean starts.
                IsExperimentRunning = false;
            }

            // show user scan is done
            if (!canceled)
            {
                string experimentOverStr = "Experiment is done.";

                // Shown as a Question dialog. Only an OK response leads on to the clean checks;
                // any other response homes the instrument and unlatches the door.
                experimentOverMessage = ShowErrorDialog(DialogType.Question, experimentOverStr, "Experiment Complete");
                Log.TraceInformation($"User responded {experimentOverMessage.Response} to message: {experimentOverStr}");

                if (experimentOverMessage.Response == ResponseFromUser.OK)
                {
                    // If the user cancels any of the tray, waste or feeder prompts, this returns
                    // false and the clean is skipped without a further home move.
                    bool ok = PrepareForPostExperimentClean();
                    if (ok)
                    {
                        RunPostExperimentClean();
                    }
                }
                else
                {
                    // move the UV back and restart wait screen
                    CyclerRunnerUtils.MoveHomeAndUnlatchDoor(_instrument);
                }

            }
        }

        /// <summary>
        /// Resets the status of both samples and sets the unused samples as Not Available
        /// </summary>
        private void InitPrototypeMsgsForCoords()
        {
            // Both statuses are cleared first, so stale text from a previous run never remains.
            // Only then are the unused carriers labelled.
            ClearSampleStatus(SAMPLE1_TOKEN);
            ClearSampleStatus(SAMPLE2_TOKEN);

            if (!UsingSample1)
                CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwSampleNameUpdate, "Not Available In Carrier 1", SAMPLE1_TOKEN);

            if (!UsingSample2)
                CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwSampleNameUpdate, "Not Available In Carrier 2", SAMPLE2_TOKEN);
        }

        /// <summary>
        /// Internal so other code can renew the source. The old source is disposed before being
        /// replaced, so tokens taken from it before this call are not cancelled by later
        /// CancelRunner calls.
        /// </summary>
        internal void ResetCancelToken()
        {
            if (_cancellationToken != null)
            {
                _cancellationToken.Dispose();
            }

            _cancellationToken = new CancellationTokenSource();
        }

        /// <summary>
        /// Sets a message for cancel state
        /// </summary>
        /// <returns>Codex Canceled string</returns>
        private string MakeResetScopeMsg()
        {
            // The three branches cover both samples, sample 1 only and sample 2 only. If neither
            // sample is used, this throws while the cancel handler is running.
            if (UsingSample1 && UsingSample2)
                return $"The {LegoUtil.CODEX_BRAND_NAME} run was canceled. Please bring the instrument to an idle state and load the slide in the sample slide carrier for " +
                    $"{Sample1Settings.SampleName} and {Sample2Settings.SampleName}.";
            else if (UsingSample1)
                return $"The {LegoUtil.CODEX_BRAND_NAME} run was canceled. Please bring the instrument to an idle state and load the slide in the sample slide carrier for " +
                       $"{Sample1Settings.SampleName}.";
            else if (UsingSample2)
                return $"The {LegoUtil.CODEX_BRAND_NAME} run was canceled. Please bring the instrument to an idle state and load the slide in the sample slide carrier for " +
                       $"{Sample2Settings.SampleName}.";
            else
                throw new System.ApplicationException("Why has this program run without running either sample?");
        }

        private string MakeExpFailureEmailSubject(Exception e)
        {
            // The leak check runs before the sample checks, so a leak gives the away instructions
            // even when both samples were used.
            if (ErrorUtils.IsFlowCellLeaking(e))
            {
                return ErrorUtils.LEAK_DETECTED_AWAY_INSTRUCTIONS;
            }

            if (UsingSample1 && UsingSample2)
                return $"An error has occurred and {LegoUtil.CODEX_BRAND_NAME} has stopped running on samples {Sample1Settings.SampleName} and {Sample2Settings.SampleName}.";
            else if (UsingSample1)
                return $"An error has occurred. {LegoUtil.CODEX_BRAND_NAME} has stopped running on {Sample1Settings.SampleName}.";
            else if (UsingSample2)
                return $"An error has occurred. {LegoUtil.CODEX_BRAND_NAME} has stopped running on {Sample2Settings.SampleName}.";
            else
                throw new System.ApplicationException("Why has this program run without running either sample?");

        }

        /// <summary>
        /// Updates the overview tab of each used sample once the experiment has finished
        /// </summary>
        private void UpdateLastExperimentCompletedTimeMessage(RunStatus runStatus)
        {
            // The halted status applies only to the sample named by the RunStatus. For example,
            // HaltedSampleA with both samples used gives sample 1 the halted text and sample 2 a
            // completion time.
            if (UsingSample1)
            {
                if (runStatus == RunStatus.HaltedSampleA)
                {
                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, MakeHaltedExpMsg(), SAMPLE1_TOKEN);
                }
                else
                {
                    ClearSampleStatus(SAMPLE1_TOKEN);

                    string msg = CyclerRunnerUtils.MakeCompletedTimeMessage($"{LegoUtil.CODEX_BRAND_NAME} run", DateTime.Now);
                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, msg, SAMPLE1_TOKEN);
                }
            }

            if (UsingSample2)
            {
                if (runStatus == RunStatus.HaltedSampleB)
                {
                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, MakeHaltedExpMsg(), SAMPLE2_TOKEN);
                }
                else
                {
                    ClearSampleStatus(SAMPLE2_TOKEN);

                    string msg = CyclerRunnerUtils.MakeCompletedTimeMessage($"{LegoUtil.CODEX_BRAND_NAME} run", DateTime.Now);
                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, msg, SAMPLE2_TOKEN);
                }
            }
        }

        /// <summary>
        /// Shows a dialog box based on the result of the experiment
        /// </summary>
        /// <param name="expResults">Result of the experiment</param>
        private void ShowUserDialogAfterExpComplete(RunStatus expResults)
        {
            bool bothSamplesUsed = UsingSample1 && UsingSample2;
            string experimentCompleteTitle;
            string resultsMessage;

            // Healthy only changes the wording by sample count. Any other status is valid only
            // when both samples ran, since one sample halted and the other completed.
            if (expResults == RunStatus.Healthy)
            {

                experimentCompleteTitle = bothSamplesUsed ? "Experiments Complete" : "Experiment Complete";
                resultsMessage = bothSamplesUsed ? 
                    $"The {LegoUtil.CODEX_BRAND_NAME} experiments ran successfully on both samples." : 
                    $"The {LegoUtil.CODEX_BRAND_NAME} experiment ran successfully.";

            }
            else if (bothSamplesUsed)
            {
                experimentCompleteTitle = "One Experiment Complete";

                if (expResults == RunStatus.HaltedSampleA)
                {
                    resultsMessage = $"The {LegoUtil.CODEX_BRAND_NAME} experiment of sample 1 was canceled. The experiment of sample 2 has completed.";
                }
                else if (expResults == RunStatus.HaltedSampleB)
                {
                    resultsMessage = $"The {LegoUtil.CODEX_BRAND_NAME} experiment of sample 2 was canceled. The experiment of sample 1 has completed.";
                }
                else
                {
                    // Both samples were used but the status is neither Healthy nor a single halt;
                    // this throws into the caller's general error handler.
                    throw new System.ApplicationException($"Why is this false : {expResults}?"); 
                }
            }
            else
            {
                // A single-sample run that did not finish Healthy reaches here and throws.
                throw new System.ApplicationException("If this is a single sample experiment, we should have ended the experiment before we got to this op."); 
            }

            ShowErrorDialog(DialogType.Info, resultsMessage, experimentCompleteTitle);
        }

        /// <summary>
        /// Runs only on the error path. Each used sample's overview shows the halted text, whatever
        /// the actual cause.
        /// </summary>
        private void CodexScanCleanup()
        {
            if (UsingSample1)
            {
                CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, MakeHaltedExpMsg(), SAMPLE1_TOKEN);
            }

            if (UsingSample2)
            {
                CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, MakeHaltedExpMsg(), SAMPLE2_TOKEN);
            }
        }

        private void FailureTOA()
        {
            // The wording switches only on whether both samples were used. The dialog points the
            // user to the log or email for details.
            string message = (UsingSample1 && UsingSample2) ? $"The {LegoUtil.FUSION_BRAND_NAME} run has stopped for both samples. Check the activity log or email for additional information." :
                $"The {LegoUtil.FUSION_BRAND_NAME} run has stopped. Check the activity log or email for additional information.";

            ShowErrorDialog(DialogType.Error, message, "An Error Has Occurred");
        }

        /// <summary>
        /// Returns true only for an image acquisition failure on a middle cycle of an AcdRna
        /// experiment. In that case lastSourceWell holds the cleaving well of the previous cycle;
        /// otherwise it stays empty.
        /// </summary>
        private bool HasMissingSampleFlag(Exception e, out string lastSourceWell)
        {
            lastSourceWell = string.Empty;

            Exception innerEx = null;

            // Checks run in this order: an aggregate's first matching inner exception, then a
            // direct inner exception, then the exception itself. Only the first match is used.
            if (e is AggregateException aggregateEx)
            {
                // might have many errors but take the 1st one
                innerEx = aggregateEx.InnerExceptions.FirstOrDefault(ex => ex is ImageAcquisitionException);
            }
            else if (e.InnerException is ImageAcquisitionException)
            {
                innerEx = e.InnerException;
            }
            else if (e is ImageAcquisitionException)
            {
                innerEx = e;
            }

            if (innerEx != null)
            {
                ImageAcquisitionException inAcqEx = (ImageAcquisitionException)innerEx;

                // The first and last cycles are excluded. For example, with TotalCycleCount 10,
                // cycles 0 and 9 return false, while cycle 3 goes on to look up a well.
                if (inAcqEx.CycleNumber == 0 || inAcqEx.CycleNumber == inAcqEx.ExpDescription.TotalCycleCount - 1)
                {
                    return false;
                }

                if (inAcqEx.ExpDescription is AcdRnaExperimentDescription microdissectExpDescription)
                {
                     // The well comes from the cycle before the failure. Cycle 3 reads
                     // CleavingWells[2]; the exclusion of cycle 0 above keeps the index at zero or
                     // more.
                     lastSourceWell = microdissectExpDescription.CleavingWells[inAcqEx.CycleNumber-1].WellName;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Resumes cleaving from the given well with sample 2 settings and the current token
        /// source. The finally block performs the hardware wrap-up on success, cancel and error
        /// alike.
        /// </summary>
        private void RunMicrodissectionScrape(string wellName)
        {
            IsExperimentRunning = true;
            bool isCriticalRobotError = false;
            bool haveFlowCellLeaking = false;

            try
            {

                // The runner always gets Sample2Settings. The failure status below is also posted
                // to sample 2.
                AcdRnaCleavingRunner microdissectionRunner = new(_scanner, _engine, _instrument, _arrayPool, _cancellationToken, Sample2Settings);

                CodexExperiment experiment = microdissectionRunner.BuildCleavingExperiment(wellName);

                microdissectionRunner.RunCleavingExperiment(experiment);

                // Returning here still runs the finally block, so a successful cleave also
                // unlatches the door, homes the instrument and parks the scanner.
                return;
            }
            catch (OperationCanceledException) // this occurs when the user cancels the run
            {
                OnUserCanceledOperation(CancelSourceType.Cleaving);
                string message= "Partial cleaving halted by user.";
                Log.TraceInformation(message);
                ShowErrorDialog(DialogType.Info, message, "Experiment Halted");
                return;
            }
            catch (Exception e)
            {
                // These flags are kept for the finally block, so a critical robot error skips the
                // home move and a leak shows the leak dialog. The exception itself is not
                // rethrown.
                isCriticalRobotError = ErrorUtils.IsCriticalRobotError(e);
                haveFlowCellLeaking = ErrorUtils.IsFlowCellLeaking(e);

                CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.StatusUpdate, "A microdissection error has occurred during cleaving cycles. Please see message. Experiment has now stopped.", SAMPLE2_TOKEN);

                return;
            }
            finally
            {
                // On the success and cancel paths both flags are still false, so the full home and
                // park wrap-up runs.
                WrapUpCodexScanBasedOnError(isCriticalRobotError, haveFlowCellLeaking);
                IsExperimentRunning = false;
            }
        }

        /// <summary>
        /// This checks for the amount of waste and then prompting the user for confirmation for loading blank trays
        /// </summary>
        /// <returns>Flag to know if we are ready to run post experiment clean </returns>
        internal bool PrepareForPostExperimentClean()
        {
            // The tray confirmation comes first. Any response other than Continue skips the waste
            // and feeder checks.
            if (!HandleLoadBlankTrays())
                return false;// bail from cleaning right away

            bool hasEnoughWaste = HasEnoughSystemWaterAndEmptyWasteBottle();
            // The waste bottle is checked again after each dialog answer. Only Cancel stops the
            // loop; any other response re-measures.
            while (!hasEnoughWaste)
            {
                string wasteMessage = "Please empty " + _instrument.WasteBottle.DisplayName;
                string storeMessage = $"Please make sure that {string.Format("{0:0.00}", 45.0)}" +
                    $"{LegoUtil.MILLILITER_STRING} of space is free in {_instrument.WasteBottle.DisplayName}. Click OK after emptying " +
                    $"{_instrument.WasteBottle.DisplayName}.";

                // User has clicked cancel and wants to stop the experiment
                if (ShowErrorDialog(DialogType.Warning, storeMessage, wasteMessage).Response == ResponseFromUser.Cancel)
                {
                    return false;
                }
                hasEnoughWaste = HasEnoughSystemWaterAndEmptyWasteBottle();
            }

            // Checks for the Feeder to be empty
            bool isFeederEmpty = IsFeederEmpty();

            // Same pattern as the waste loop: the prompt repeats until the feeder reports no
            // carrier or the user cancels.
            while (!isFeederEmpty)
            {
                if (ShowErrorDialog(DialogType.Warning, "Please remove any remaining assembly trays in the Feeder.",
                    "Experiment has stopped running").Response == ResponseFromUser.Cancel)
                {
                    return false;
                }

                isFeederEmpty = IsFeederEmpty();
            }

            // Always true when reached, because the loop only exits when the feeder is empty.
            return isFeederEmpty;
        }

        /// <summary>
        /// Free space is the bottle's maximum volume minus its current net reading. For example, a
        /// maximum of 500 and a reading of 460 leave 40, which does not exceed 45, so the user is
        /// prompted to empty the bottle.
        /// </summary>
        private bool HasEnoughSystemWaterAndEmptyWasteBottle()
        {
            // The free waste volume must be more than 45 ml
            return _instrument.WasteBottle.MaxWasteVolumeMl - _instrument.NetWeight(_instrument.WasteBottle) > 45.0;
        }

        /// <summary>
        /// This promps user with instructions on loading/unloading blank trays. 
        /// Continues if user confirms they replaced /removed trays correctly. Otherwise stops experiment run. 
        /// </summary>
        /// <returns>bool for continue or stop repeating this dialog </returns>
        private bool HandleLoadBlankTrays()
        {
            string loadMessage;

            // The default text depends on which carriers are used. Layout version 1 replaces it,
            // and both versions get the autoloader sentence appended.
            loadMessage = SafetyCheckV2Consts.GetLoadBlankTrayMsg(UsingSample1, UsingSample2);
 
            string autoLoadErrorMessage = " Please return the Autoloader to Load Position (upper right option listed above).";

            if (HWLayoutVersion == 1)
            {
                loadMessage = "Please return the feeder carriage to Load position (upper right option listed above) " +
                    "and reload blank trays into respective settling baths.";
            }

            loadMessage += autoLoadErrorMessage;

            // Only Continue counts as confirmation.
            if (ShowErrorDialog(DialogType.Confirmation, loadMessage ,
                $"Ready for Post-Experiment Clean").Response != ResponseFromUser.Continue)
            {
                return false;
            }

            return true;
        }

        private bool IsFeederEmpty()
        {
            // The feeder counts as empty only when the scanner reports the carrier type as
            // Missing.
            return _scanner.GetCarrierType() == LegoCarrierStatus.LegoCarrierType.Missing;
        }

        /// <summary>
        /// Runs the Post Experiment Clean Cycle
        /// </summary>
        internal void RunPostExperimentClean()
        {
            PostExperimentCleanRunner cleanRunner = default;
            
            try
            {
                // set that an experment is running
                IsExperimentRunning = true;
                Log.TraceInformation("Starting Post-Experiment Clean Cycle");

                // The experiments must be built before the run-time estimates are read and before
                // either clean runs.
                cleanRunner = new PostExperimentCleanRunner(_instrument);

                // create the experiments based on the sample base properties
                cleanRunner.BuidCleanExperiments();

                UpdateQueueTimesForPostExperimentClean(cleanRunner);

                // Sample A's clean always runs before sample B's. Each completion time is posted
                // as soon as that sample's clean finishes.
                if (UsingSample1)
                {
                    cleanRunner.RunSampleAClean(_cancellationToken.Token);
                    fireStatusMsg(SAMPLE1_TOKEN);
                }

                if (UsingSample2)
                {
                    cleanRunner.RunSampleBClean(_cancellationToken.Token);
                    fireStatusMsg(SAMPLE2_TOKEN);
                }

                // The instrument is homed and the door unlatched only after every clean has
                // finished. A cancel does this through OnUserCanceledOperation instead.
                CyclerRunnerUtils.MoveHomeAndUnlatchDoor(_instrument);
                string completeString = string.Empty;

                if (UsingSample1 && UsingSample2)
                {
                    completeString = "Both sample post-experiment cleans are completed. Check overview tab for details.";
                }
                else
                {
                    completeString = "Sample post-experiment clean completed.";
                }

                ShowErrorDialog(DialogType.Info, completeString, "Post-Experiment Clean Completed");
            }
            // This occurs when the user cancels the run
            catch (OperationCanceledException)
            {
                OnUserCanceledOperation(CancelSourceType.PostExpClean);
                string canceledMessage = $"Post-Experiment Clean to leave {LegoUtil.CODEX_BRAND_NAME} in neutral conditions cancelled by user on {DateTime.Now}.";
                Log.TraceInformation(canceledMessage);
                ShowErrorDialog(DialogType.Info, canceledMessage, "Experiment Stopped");

                return;
            }
            catch (System.Exception err)
            {
                // show TOA if something goes wrong, log the error message
                var loadMessage = "An error has occurred. Post-Experiment Clean has stopped running."; 
                // On error only the door is unlatched; no home move or scanner park happens on
                // this path.
                _instrument.LatchDoor(false);
                Log.TraceError(loadMessage, err);

                // update overview tab and show the error
                OnErrorPostExperimentClean(err);
                return;
            }
            finally
            {
                IsExperimentRunning = false;
            }
        }

         /// <summary>
         /// Replaces the sample's overview status with the completion time of its clean.
         /// </summary>
         private void fireStatusMsg(Guid sampleToken)
         {
            ClearSampleStatus(sampleToken);

            string msg = CyclerRunnerUtils.MakeCompletedTimeMessage("Post-Experiment Clean", DateTime.Now);

            CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, msg, sampleToken);

         }

        /// <summary>
        /// Method to write to the Overview Tab the Estimated time for the next run
        /// </summary>
        /// <param name="expService">Service to fetch the exp needed to get estimated time</param>
        private void UpdateQueueTimesForPostExperimentClean(PostExperimentCleanRunner expService)
        {
            // One timestamp is taken, so both estimates count from the same moment.
            DateTime now = DateTime.Now;
            int secondsRemaining = 0;
            string msg;

            if (UsingSample1)
            {
                // This value is in seconds and is passed into the estimated-time message.
                secondsRemaining = expService.GetEstRunTimeSampleA();
                msg = CyclerRunnerUtils.MakeEstimatedTimeMessage("Post-Experiment Clean", now, secondsRemaining, false);
                QueueTimeMsg(SAMPLE1_TOKEN, msg);
            }

            if (UsingSample2)
            {
                // The value is added because sample B's clean runs after sample A's. For example,
                // 600 s for A and 900 s for B give sample B an estimate of 1500 s from now. When
                // sample 1 is unused, the estimate is B's time alone.
                secondsRemaining += expService.GetEstRunTimeSampleB();
                msg = CyclerRunnerUtils.MakeEstimatedTimeMessage("Post-Experiment Clean", now, secondsRemaining, false);
                QueueTimeMsg(SAMPLE2_TOKEN, msg);

                // set status msg to the idle state so we can introduce a new prompt if someone puts a slide in the autoloader by mistake.
                CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.StatusUpdate, $"{CARRIER_POSITION_2_NAME} feeder at {POSITION_1_NAME_LOWER}", SAMPLE2_TOKEN);
            }
        }

        /// <summary>
        /// Clears the sample's overview status, posts the estimate and writes the same text to the
        /// log.
        /// </summary>
        private void QueueTimeMsg(Guid sampleId, string msg)
        {
            ClearSampleStatus(sampleId);

            CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, msg, sampleId);

            Log.TraceInformation(msg);
        }

        private void OnErrorPostExperimentClean(Exception ex)
        {
            string overviewMsg = "An error has occurred during Post-experiment Clean.";
            // When both samples are used, the later assignment wins, so only sample 2's overview
            // gets the error text.
            Guid sampleNameToken = Guid.Empty;
            if (UsingSample1)
                sampleNameToken = SAMPLE1_TOKEN;
            if (UsingSample2)
                sampleNameToken = SAMPLE2_TOKEN;

            if (sampleNameToken == Guid.Empty)
                throw new System.ApplicationException("Both sample1 and sample2 unused. Why would this exception happen?");

            // update overview tab
            CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, overviewMsg, sampleNameToken);

            // A leak gives the leak instructions. Any other error gives the support contact
            // message.
            bool leaked = ErrorUtils.IsFlowCellLeaking(ex);
            string message = leaked ? ErrorUtils.LEAK_DETECTED_INSTRUCTIONS : $"Please contact Prinera Technical Support.";
            string caption = leaked ? $"Something unexpected has occurred" : 
                "An Error Has Occurred.";

            ShowErrorDialog(DialogType.Error, message, caption);
        }

        private void OnUserCanceledOperation(CancelSourceType cancelSource)
        {
            DateTime now = DateTime.Now;

            // The pump is zeroed before any motion, and then the instrument is homed and the
            // scanner parked, for every cancel source.
            _instrument.ZeroPump(_instrument.WastePort, _instrument.WaterBottle.ID);

            CyclerRunnerUtils.MoveHomeAndUnlatchDoor(_instrument); // stop movement and unlatch door
            MoveScannerToLoadPoint(); // park the scanner

            // A cancel email goes out only for a scan cancel, not for a cleaving or clean cancel.
            if (cancelSource == CancelSourceType.CodexScan)
            {
                SendCancelEmail(now);
            }

            if (cancelSource == CancelSourceType.CodexScan)
            {
                string overviewCancelMsg = $"{LegoUtil.CODEX_BRAND_NAME} was canceled by user on {now}.";
                if (UsingSample1)
                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, overviewCancelMsg, SAMPLE1_TOKEN);
                if (UsingSample2)
                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, overviewCancelMsg, SAMPLE2_TOKEN);
            }
            else if (cancelSource == CancelSourceType.PostExpClean)
            {
                if (UsingSample1)
                {
                    ClearSampleStatus(SAMPLE1_TOKEN);

                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, $"Post-Experiment Clean was halted by user on {now}.", SAMPLE1_TOKEN);
                }
                if (UsingSample2)
                {
                    ClearSampleStatus(SAMPLE2_TOKEN);

                    CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, $"Post-Experiment Clean was halted by user on {now}.", SAMPLE2_TOKEN);
                }
            }
            else if (cancelSource == CancelSourceType.Cleaving)
            {
                // Cleaving only ever runs for sample 2, so only sample 2's overview is updated.
                ClearSampleStatus(SAMPLE2_TOKEN);

                CyclerRunnerUtils.FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.OvwStatusUpdate, $"Cleaving was halted by user on {now}.", SAMPLE2_TOKEN);
            }
            else
            {
                // Any other cancel source throws after the hardware has already been stopped and
                // parked.
                throw new System.ApplicationException("Cannot have this cancel option in the Cycler Runner algo as of now.");
            }
        }

        /// <summary>
        /// Handles a Codex Scan error based on its type
        /// </summary>
        /// <param name="ex">Exception to check for types of exception</param>
        private void OnErrorDuringProgram(Exception ex)
        {
            // A critical robot error or a leak goes straight to wrap-up; the missing-sample check
            // and its question are skipped.
            bool haveCriticalError = ErrorUtils.IsCriticalRobotError(ex);
            bool haveFlowCellLeaking = ErrorUtils.IsFlowCellLeaking(ex);

            if (haveCriticalError || haveFlowCellLeaking)
            {
                // The hardware wrap-up runs once here, or once inside RunMicrodissectionScrape's
                // finally block when cleaving resumes.
                WrapUpCodexScanBasedOnError(haveCriticalError, haveFlowCellLeaking);
            }
            else if (HasMissingSampleFlag(ex, out string lastSourceWell) &&
                    ShowErrorDialog(DialogType.Question, "A sample has been identified as missing prior to completion of a successful run.",
                   "Potential missing slide").Response == ResponseFromUser.OK)
            {
                // resume the cleaving portion of the program
                RunMicrodissectionScrape(lastSourceWell);
            }
            else
            {
                // Also reached when a missing sample is flagged but the user declines to resume.
                WrapUpCodexScanBasedOnError(false, false);
            }
        }

        /// <summary>
        /// Moves the scanner Z up and parks it safely at the load point
        /// </summary>
        private void MoveScannerToLoadPoint()
        {
            // The Z move runs before the park. This sequence follows a finished run, every cancel
            // and every wrap-up.
            _scanner.MoveToZ(0);
            _scanner.ParkSafelyAtLoadPoint();
        }

        /// <summary>
        /// Method to finish overall Run based on the error
        /// Moves the Codex to idle state
        /// </summary>
        /// <param name="critError">Critical error from a scope</param>
        /// <param name="flowCellLeaking">flow cell leak</param>
        private void WrapUpCodexScanBasedOnError(bool critError, bool flowCellLeaking)
        {
            // The leak dialog is shown before any hardware step, so the user sees the instructions
            // before the door unlatches.
            if (flowCellLeaking)
            {
                ShowErrorDialog(DialogType.Error, ErrorUtils.LEAK_DETECTED_AWAY_INSTRUCTIONS, "Something unexpected has occurred");
            }

            // unlatch door of the cycler
            _instrument.LatchDoor(false);

            // if we have crit error we do not have the ability to move the scope or anything, lets message instead
            if (critError)
                Log.TraceWarning("The codex scan had a critical robot error. The code cannot perform any instrument navs. The user need to reset the scope and run safety check");
            else
                _instrument.MoveToHome();

            // The scanner is parked even after a critical robot error, when the instrument home
            // move was skipped.
            MoveScannerToLoadPoint();
        }

        /// <summary>
        /// Sends the email when a cancelled occurs
        /// </summary>
        /// <param name="now">Current time, to stamp it in the email</param>
        private void SendCancelEmail(DateTime now)
        {
            // Any failure while building or sending the emails is logged and swallowed, so it
            // never interrupts the cancel handling.
            try
            {
                // before sending an email first check if the recipient email provided is in a valid format, if it is not in a valid format, we will not attempt to send an email
                if (!LegoUtil.EmailHasValidFormat(_emailAdd))
                {
                    Log.TraceInformation("All emails are being skipped because the provided email is not of a valid format");
                    return;
                }

                // One line is built for each used sample, with its experiment name, sample name
                // and the cancel time.
                List<string> messageKeyValues = new();

                if (UsingSample1)
                {
                    var sample1 = Sample1Settings.ExperimentName;
                    var sampleName1 = Sample1Settings.SampleName;
                    messageKeyValues.Add($"Exp Name: {sample1}, SampleName: {sampleName1}, status: Canceled, Date: {now}");
                }

                if (UsingSample2)
                {
                    var sample2 = Sample2Settings.ExperimentName;
                    var sampleName2 = Sample2Settings.SampleName;
                    messageKeyValues.Add($"Exp Name: {sample2}, SampleName: {sampleName2}, status: Canceled, Date: {now}");
                }

                foreach (var message in messageKeyValues)
                {
                    // A separate EmailSender is created for each line, so a two-sample run sends
                    // two cancel emails.
                    var emailSender = new EmailSender(new List<string>() { _emailAdd }, LegoUtil.FUSION_BRAND_NAME, string.Empty);
                    emailSender.SendCancel(message);
                }
            }
            catch (Exception e)
            {
                Log.TraceError("Unable to send Cancel email", e);
            }
        }

        #region Show error dialog messages
        private RequestResponseFromUserMessage ShowErrorDialog(DialogType type, string message, string caption)
        {
            // Send delivers the request on the status-panel channel and returns the same message
            // object. Callers read its Response property after Send returns.
            return WeakReferenceMessenger.Default.Send(new RequestResponseFromUserMessage(type, message, caption), LegoUtil.STATUS_PANEL_CHANNEL);
        }
        #endregion
    }

}
