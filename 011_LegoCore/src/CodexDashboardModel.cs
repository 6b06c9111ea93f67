/*
 * Runs an instrument's maintenance wash, post-experiment clean and tissue-clear procedures, and
 * polls its leak sensor in the background. Each Run method resets the lost-steps retry count,
 * builds its experiments through a factory and passes them to a registered safety-check handler.
 * Only if that handler returns true does it initialize the instrument, run the experiments, send
 * the instrument home, unlatch the door and report completion. Progress text goes through two
 * IProgress channels and outcomes through the warning and info events. Leak polling uses a task
 * and a token source that StartPolling creates and that StopPolling or the polling error handler
 * clear.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Lego.Util;

using Prinera.Fluidics;
using CodexOperations;
using FenteRia;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Threading;
using static Prinera.Fluidics.Instrument;

namespace Lego.Core
{
    public class CodexDashboardModel : ObservableObject
    {
        CodexDirector director = new CodexDirector();
        /// <summary>
        /// Each safety check returns whether the run should go ahead; if several handlers are
        /// attached, Invoke returns only the last handler's result.
        /// </summary>
        private Func<CodexExperiment, bool> maintenanceWashSafetyCheckEvent;
        private Func<CodexExperiment, CodexExperiment, bool> postExperimentSafetyCheckEvent;
        private Func<CodexExperiment, CodexExperiment, bool> clearTissueSafetyCheckEvent;
        /// <summary>
        /// Both notification delegates take a title and a message body, in that order.
        /// </summary>
        private Action<string, string> showWarningEvent;
        private Action<string, string> showInfoEvent;

        /// <summary>
        /// All instrument access goes through GetInstrument, which returns this field.
        /// </summary>
        private readonly IInstrument fluidicsInstrument;

        /// <summary>
        /// A non-null task and token source together mean polling is active;
        /// DisposeAndNullifyCancellationToken clears both.
        /// </summary>
        private Task leakSensorPollTask = null;
        private CancellationTokenSource cancelCancellationTokenSource;

        private int leakSensorValue;
        private bool isLeakSensorDry;

        private CodexExperimentBuilder fluidicsExperimentBuilder;

        /// <summary>
        /// Set when a run starts and when it completes; exposed only through the ForTests
        /// properties.
        /// </summary>
        private DateTime lastStartTime;

        private DateTime lastCompleteTime;

        private IProgress<string> experimentProgress;

        private IProgress<string> titleProgress;

        /// <summary>
        /// Captured once in the constructor; StartPolling checks this copy rather than the
        /// instrument.
        /// </summary>
        private int layoutVersion;

        /// <summary>
        /// Read by BuildTissueClear to choose which sample positions the CLEAR experiments cover.
        /// </summary>
        private bool clearTissueSample1Checked;
        private bool clearTissueSample2Checked;

        public event Func<CodexExperiment, bool> MaintenanceWashSafetyCheckEvent
        {
            add => maintenanceWashSafetyCheckEvent += value;
            remove => maintenanceWashSafetyCheckEvent -= value;
        }
        public event Func<CodexExperiment, CodexExperiment, bool> PostExperimentSafetyCheckEvent
        {
            add => postExperimentSafetyCheckEvent += value;
            remove => postExperimentSafetyCheckEvent -= value;
        }
        public event Func<CodexExperiment, CodexExperiment, bool> ClearTissueSafetyCheckEvent
        {
            add => clearTissueSafetyCheckEvent += value;
            remove => clearTissueSafetyCheckEvent -= value;
        }

        public event Action<string, string> ShowWarningEvent
        {
            add => showWarningEvent += value;
            remove => showWarningEvent -= value;
        }
        public event Action<string, string> ShowInfoEvent
        {
            add => showInfoEvent += value;
            remove => showInfoEvent -= value;
        }

        /// <summary>
        /// The instrument field must be assigned first because GetInstrument, which the builder
        /// constructor receives, reads it.
        /// </summary>
        public CodexDashboardModel(IInstrument flInstrument)
        {
            fluidicsInstrument = flInstrument;
            LayoutVersion = flInstrument.LayoutVersion;
            fluidicsExperimentBuilder = new CodexExperimentBuilder(GetInstrument());
            director.CodexBuilder = fluidicsExperimentBuilder;
            // Progress<string> captures the synchronization context current at construction, so
            // reports are raised on that context, normally the creating UI thread.
            ExperimentProgress = new Progress<string>();
            TitleProgress = new Progress<string>();

            // selection defaults
            ClearTissueSample1Checked = false;
            ClearTissueSample2Checked = false;
        }

        private IInstrument GetInstrument()
        {
            return fluidicsInstrument;
        }

        public bool HasLeakSensorAndEnabled
        {
            get
            {
                // Layout 1 counts as having no leak sensor whatever the configuration says.
                if (GetInstrument().LayoutVersion == 1)
                    return false;

                return ConfigVariables.LeakDetectionEnabled;
            }
        }

        public bool LeakDetectionEnabled
        {
            get { return ConfigVariables.LeakDetectionEnabled; }
        }

        /// <summary>
        /// True from StartPolling until StopPolling or the polling error handler clears the task.
        /// </summary>
        public bool IsPolling
        {
            get { return this.leakSensorPollTask != null; }
        }

        public int LeakSensorValue
        {
            get { return this.leakSensorValue; }
            // SetProperty raises PropertyChanged only when the value differs, so the 250 ms poll
            // notifies only on change, and it does so from the polling thread.
            private set { this.SetProperty(ref this.leakSensorValue, value); }
        }

        public bool IsLeakSensorDry
        {
            get { return this.isLeakSensorDry; }
            private set { this.SetProperty(ref this.isLeakSensorDry, value); }
        }

        internal DateTime LastStartTimeForTests
        {
            get { return this.lastStartTime; }
        }

        internal DateTime LastCompleteTimeForTests
        {
            get { return this.lastCompleteTime; }
        }

        public IProgress<string> ExperimentProgress
        {
            get { return this.experimentProgress; }
            internal set
            {
                this.experimentProgress = value;
            }
        }

        public IProgress<string> TitleProgress
        {
            get { return this.titleProgress; }
            internal set
            {
                this.titleProgress = value;
            }
        }

        /// <summary>
        /// Unlike HasLeakSensorAndEnabled and ShowClearTissueSampleSelections, which query the
        /// instrument each time, this keeps the value read at construction.
        /// </summary>
        public int LayoutVersion
        {
            get { return this.layoutVersion; }
            private set { this.layoutVersion = value; }
        }

        public bool ShowClearTissueSampleSelections
        {
            get { return GetInstrument().LayoutVersion != 1; }
        }

        /// <summary>
        /// Plain fields with no change notification; their values count only when RunClearTissue
        /// builds its experiments.
        /// </summary>
        public bool ClearTissueSample1Checked
        {
            get { return this.clearTissueSample1Checked; }
            set { this.clearTissueSample1Checked = value; }
        }
        public bool ClearTissueSample2Checked
        {
            get { return this.clearTissueSample2Checked; }
            set { this.clearTissueSample2Checked = value; }
        }

        public void StartPolling()
        {
            // you can't start polling for leak in CODEX-1 because it does not have leak sensor. How did you even get here?
            if (LayoutVersion == 1)
            {
                throw new InvalidOperationException("Instrument does not have leak sensors.  Cannot run test.");
            }

            // The token source is assigned before the task starts because doLeakSensorPolling
            // reads its token from this field.
            cancelCancellationTokenSource = new CancellationTokenSource();
            leakSensorPollTask = Task.Run(doLeakSensorPolling);
            System.Threading.Thread.Sleep(10); // give it a chance to start.
        }

        /// <summary>
        /// Cancels the loop and waits up to 5 s; the loop notices cancellation within one 250 ms
        /// sleep plus a sensor read. On timeout the exception leaves the task and token source in
        /// place. After the polling error handler has run, the token source is null, so this throws
        /// InvalidOperationException.
        /// </summary>
        public void StopPolling()
        {
            if (cancelCancellationTokenSource == null)
            {
                throw new InvalidOperationException("Not currently polling.");
            }

            Debug.Assert(leakSensorPollTask != null);
            cancelCancellationTokenSource.Cancel();
            const int timeoutMS = 5000;
            if (!this.leakSensorPollTask.Wait(timeoutMS)) // don't wait forever.
            {
                throw new TimeoutException("Leak Sensor Polling Task Stop Timed Out");
            }
            this.DisposeAndNullifyCancellationToken();
        }

        /// <summary>
        /// Runs on the polling thread, so warning handlers are invoked off the UI thread.
        /// </summary>
        private void HandleLeakSensorPollingException(Exception e)
        {
            Log.TraceError("Error polling leak sensors, stopping polling.", e);
            this.showWarningEvent?.Invoke("Error polling leak sensors", "Check that the instrument is powered on.");
            this.DisposeAndNullifyCancellationToken();
        }

        private void DisposeAndNullifyCancellationToken()
        {
            this.cancelCancellationTokenSource.Dispose();
            this.cancelCancellationTokenSource = null;
            this.leakSensorPollTask = null;
        }

        /// <summary>
        /// Chooses the message by whether the exception indicates a flow cell leak, unlatches the
        /// door, then logs and raises the warning with the caller's text as title.
        /// </summary>
        public void HandleWashException(string errorMsg, Exception ex)
        {
            string message = ErrorUtils.IsFlowCellLeaking(ex)
                    ? "The instrument failed to run. Please check the instrument and the flow cell, then try restarting the application and resuming. Leak was detected."
                    : "The instrument failed to run. Please check the instrument and the flow cell, then try restarting the application and resuming.";
            GetInstrument().LatchDoor(false);
            Log.TraceError(errorMsg, ex);
            this.showWarningEvent?.Invoke(errorMsg, message);
        }

        public void ConnectInstrument()
        {
            LegoUtil.ConnectInstrumentIfNotConnected(GetInstrument());
        }

        /// <summary>
        /// The handler check comes after both experiments are built, so a missing handler is
        /// reported only once building has succeeded. If the handler returns false, nothing is
        /// reported or run.
        /// </summary>
        public void RunPostExperimentClean()
        {
            GetInstrument().ResetLostStepsRetryCount();
            (CodexExperiment reagent1, CodexExperiment reagent2) = BuildPostExperimentCleans();
            if (this.postExperimentSafetyCheckEvent == null)
            {
                throw new InvalidOperationException("Please register a safety check event");
            }
            bool shouldRunWash = this.postExperimentSafetyCheckEvent.Invoke(reagent1, reagent2);
            if (shouldRunWash)
            {
                TitleProgress.Report("Post-Experiment Clean");
                ExperimentProgress.Report(string.Empty);
                // The door check and initialization happen after the user confirmed and before any
                // fluid step runs.
                GetInstrument().CheckDoorAndInitInstrument();
                RunPostExperimentMultiState(reagent1, reagent2);
                // Stamped after the run returns, so the completion message reflects the actual
                // finish time.
                this.lastCompleteTime = DateTime.Now;
                string completedString = CyclerRunnerUtils.MakeCompletedTimeMessage("Post Experiment Clean", this.lastCompleteTime);
                TitleProgress.Report(completedString);
                ExperimentProgress.Report(String.Empty); // clear prior to this running, also clear "hoteling" message in progress.
                string logMsg = "Post-Experiment Clean Complete";
                Log.TraceInformation(logMsg);
                this.showInfoEvent.Invoke(logMsg, "Post-Experiment Clean has finished successfully.\nStains can be removed. Please refer to the manual for proper instructions.");
            }
        }

        /// <summary>
        /// Same sequence as RunPostExperimentClean, with a single experiment and its own
        /// safety-check handler.
        /// </summary>
        public void RunMaintenanceWash()
        {
            GetInstrument().ResetLostStepsRetryCount();
            CodexExperiment mwash = BuildMaintenanceWash();
            if (this.maintenanceWashSafetyCheckEvent == null)
            {
                throw new InvalidOperationException("Please register a safety check event");
            }
            bool shouldRunWash = this.maintenanceWashSafetyCheckEvent.Invoke(mwash);
            if (shouldRunWash)
            {
                TitleProgress.Report("Maintenance Wash");
                ExperimentProgress.Report(string.Empty);
                GetInstrument().CheckDoorAndInitInstrument();
                RunMaintenanceWashMultiState(mwash);
                this.lastCompleteTime = DateTime.Now;
                string completedString = CyclerRunnerUtils.MakeCompletedTimeMessage("Maintenance Wash", this.lastCompleteTime);
                TitleProgress.Report(completedString);
                ExperimentProgress.Report(String.Empty); // clear prior to this running, also clear "hoteling" message in progress
                string logMsg = "Maintenance Wash Complete";
                Log.TraceInformation(logMsg);
                this.showInfoEvent.Invoke(logMsg, "Maintenance Wash has finished successfully.");
            }
        }

        /// <summary>
        /// Same sequence as RunPostExperimentClean; the two experiments come from the current
        /// sample checkbox selections.
        /// </summary>
        public void RunClearTissue()
        {
            GetInstrument().ResetLostStepsRetryCount();
            (CodexExperiment clr1, CodexExperiment clr2) = BuildTissueClear();
            if (this.clearTissueSafetyCheckEvent == null)
            {
                throw new InvalidOperationException("Please register a safety check event");
            }
            bool shouldRunWash = this.clearTissueSafetyCheckEvent.Invoke(clr1, clr2);
            if (shouldRunWash)
            {
                TitleProgress.Report("Clear Tissue");
                ExperimentProgress.Report(string.Empty);
                GetInstrument().CheckDoorAndInitInstrument();
                RunTissueClearMultiState(clr1, clr2);

                // The brand-name title is used for the completion message and the log entry.
                string name = LegoUtil.CODEX_BRAND_NAME + " CLEAR";
                this.lastCompleteTime = DateTime.Now;
                string completedString = CyclerRunnerUtils.MakeCompletedTimeMessage(name, this.lastCompleteTime);
                TitleProgress.Report(completedString);
                ExperimentProgress.Report(String.Empty); // clear prior to this running, also clear "hoteling" message in progress
                string logMsg = name + " Complete";
                Log.TraceInformation(logMsg);
                this.showInfoEvent.Invoke(logMsg, "CLEAR has finished successfully.");
            }
        }

        /// <summary>
        /// Each Build method creates a fresh factory over the current instrument, so nothing is
        /// cached between runs.
        /// </summary>
        internal CodexExperiment BuildMaintenanceWash()
        {
            return new MaintenanceWashFactory(GetInstrument()).CreateMaintenanceWash();
        }

        internal (CodexExperiment post1, CodexExperiment post2) BuildPostExperimentCleans()
        {
            return new PostExperimentFactory(GetInstrument()).CreatePostExperimentClean();
        }

        internal (CodexExperiment clear1, CodexExperiment clear2) BuildTissueClear()
        {
            return new ClearTissueFactory(GetInstrument()).CreateClearTissue(this.ClearTissueSample1Checked, this.ClearTissueSample2Checked);
        }

        /// <summary>
        /// Each position runs only if its experiment is non-null; the time estimate receives the
        /// list including any null entries. The instrument goes home and the door unlatches even if
        /// neither position ran.
        /// </summary>
        private void RunTissueClearMultiState(CodexExperiment clr1, CodexExperiment clr2)
        {
            this.lastStartTime = DateTime.Now;
            string message = CyclerRunnerUtils.MakeEstimatedTimeMessage("CLEAR", this.lastStartTime, new List<CodexExperiment> { clr1, clr2 });
            this.ExperimentProgress.Report(message ?? String.Empty);
            //  Clear string
            if (clr1 != null)
            {
                this.TitleProgress.Report("CLEAR, Position 1");
                CyclerRunnerUtils.RunFluidicsExperiment(clr1);
            }
            if (clr2 != null)
            {
                this.TitleProgress.Report("CLEAR, Position 2");
                CyclerRunnerUtils.RunFluidicsExperiment(clr2);
            }
            // Reached only if both runs return normally; an exception skips moving home and
            // unlatching.
            CyclerRunnerUtils.MoveHomeAndUnlatchDoor(GetInstrument());
        }

        private void RunMaintenanceWashMultiState(CodexExperiment mwash)
        {
            this.lastStartTime = DateTime.Now;
            string message = CyclerRunnerUtils.MakeEstimatedTimeMessage("Maintenance Wash", this.lastStartTime, new List<CodexExperiment> { mwash });
            this.ExperimentProgress.Report(message ?? String.Empty);
            //  Run maintenance string
            CyclerRunnerUtils.RunFluidicsExperiment(mwash);
            CyclerRunnerUtils.MoveHomeAndUnlatchDoor(GetInstrument());
        }

        /// <summary>
        /// Position 1 always runs; position 2 runs only when present.
        /// </summary>
        private void RunPostExperimentMultiState(CodexExperiment pEx1, CodexExperiment pEx2)
        {
            this.lastStartTime = DateTime.Now;
            string message = CyclerRunnerUtils.MakeEstimatedTimeMessage("Post Experiment Clean", this.lastStartTime, new List<CodexExperiment> { pEx1, pEx2 });
            this.ExperimentProgress.Report(message ?? String.Empty);
            //  Clear string
            this.TitleProgress.Report("Post-Experiment Clean, " + LegoUtil.POSITION_1_NAME_LOWER);
            CyclerRunnerUtils.RunFluidicsExperiment(pEx1); // this *CAN'T* be null
            if (pEx2 != null)
            {
                this.TitleProgress.Report("Post-Experiment Clean, " + LegoUtil.POSITION_2_NAME_LOWER);
                CyclerRunnerUtils.RunFluidicsExperiment(pEx2);
            }
            CyclerRunnerUtils.MoveHomeAndUnlatchDoor(GetInstrument());
        }

        /// <summary>
        /// HandleLeakSensorPollingException clears the polling state, and the rethrow then leaves
        /// the task faulted.
        /// </summary>
        private void doLeakSensorPolling()
        {
            try
            {
                this.doLeakSensorPollingHelper(this.cancelCancellationTokenSource.Token);
            }
            catch (Exception ex)
            {
                HandleLeakSensorPollingException(ex);
                throw;
            }
        }

        /// <summary>
        /// Reads the value and the dry state in two separate instrument calls each cycle, then
        /// sleeps 250 ms before checking cancellation again.
        /// </summary>
        private void doLeakSensorPollingHelper(CancellationToken cancelCancellationToken)
        {
            while (!cancelCancellationToken.IsCancellationRequested)
            {
                this.LeakSensorValue = GetInstrument().LeakSensorValue;
                this.IsLeakSensorDry = GetInstrument().LeakSensorState == LeakState.Dry;
                System.Threading.Thread.Sleep(250);
            }
        }
    }
}
