/*
 * Runs a sequence of task groups on two cycler sides, sample 1 and sample 2, running each group's
 * two task lists on parallel tasks and waiting for both before the next group starts. A per-side
 * halt flag in ProcessingStatus lets one side stop after a fault while the other keeps going. A
 * global halt, a scope communication fault or a cancellation ends the whole run with an exception.
 * After each side's first scan completes, its measured scan time replaces the scan estimates, and
 * the completion times are recomputed and sent as estimation events. Status, warning and error
 * messages go out through CyclerRunnerUtils keyed by each side's token, and fatal faults are also
 * reported through the email sender.
 */
using System;
using Scanner.Data;
using System.Threading.Tasks;
using Mango.Data;
using FenteRia;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lego.Util;
using System.Diagnostics.CodeAnalysis;

namespace Lego.Core
{
    public partial class MultiSampleTaskRunner
    {
        /// <summary>
        /// Every use goes through ?., so a null sender just skips the emails.
        /// </summary>
        private readonly IEmailSender _emailSender;
        private readonly string _sample1Name = LegoUtil.SAMPLE_A_NAME;
        private readonly string _sample2Name = LegoUtil.SAMPLE_B_NAME;
        /// <summary>
        /// Set once a side's first scan has finished and its scan estimates have been rescaled, so
        /// the rescale happens at most once per side.
        /// </summary>
        private bool _isSample1Estimated;
        private bool _isSample2Estimated;
        private DateTime _startTime;
        private DateTime _estimaedScanCompleteSampleA;
        private DateTime _estimaedScanCompleteSampleB;

        /// <summary>
        /// Holds the task each side is currently processing, written by ProcessTasks and cleared to
        /// null at the start of each group; the error path reads it to learn which kind of task
        /// faulted.
        /// </summary>
        private Dictionary<PipetteSample, IInstrumentTask> _tasks;
        private int _maxWaitAfterCancelSec;
        private RunStatus _processingStatus;

        public MultiSampleTaskRunner(IEmailSender emailSender)
        {
            _tasks = new Dictionary<PipetteSample, IInstrumentTask>();
            _isSample1Estimated = false;
            _isSample2Estimated = false;
            // Stays at MinValue until ResetEstimate finds a positive total for that side.
            EstimatedScanCompleteSampleA = DateTime.MinValue;
            EstimatedScanCompleteSampleB = DateTime.MinValue;
            _emailSender = emailSender;
            // A value of 60 gives roughly a one-minute wait in WaitTasksToFinish, which sleeps one
            // second per count.
            MaxWaitAfterCancelSec = 60;
        }
        internal DateTime EstimatedScanCompleteSampleA
        {
            get { return _estimaedScanCompleteSampleA; }
            private set { _estimaedScanCompleteSampleA = value; }
        }
        internal DateTime EstimatedScanCompleteSampleB
        {
            get { return _estimaedScanCompleteSampleB; }
            private set { _estimaedScanCompleteSampleB = value; }
        }

        private List<IInstrumentTask> GetEmptyTaskList()
        {
            return new List<IInstrumentTask>();
        }

        public int MaxWaitAfterCancelSec
        {
            get { return _maxWaitAfterCancelSec; }
            set { _maxWaitAfterCancelSec = value; }
        }
        public RunStatus ProcessingStatus
        {
            get { return _processingStatus; }
            private set { _processingStatus = value; }
        }

        /// <summary>
        /// Groups run strictly one after another, and within a group the two sides run at the same
        /// time. The method returns normally when all groups finish, even if one side was halted
        /// along the way. It throws when the run is halted globally, cancelled or hits a scope
        /// communication fault.
        /// </summary>
        public void RunTasksInParallel(IEnumerable<MultiSampleTaskGroup> taskGroups, CancellationTokenSource cancelSource)
        {
            _startTime = DateTime.Now;
            // A side counts as enabled if any group has at least one task for it; this decides
            // whether a fault on the other side can be confined to that side.
            bool sample2Enabled = taskGroups.Count(e => e.Sample2Tasks.Any()) > 0;
            bool sample1Enabled = taskGroups.Count(e => e.Sample1Tasks.Any()) > 0;
            ProcessingStatus = RunStatus.Healthy;
            // Before any scan has run, estimates come only from the tasks' own EstimatedRunTimeSec
            // values.
            ResetEstimate(taskGroups, EstimateType.NoScanInfo);

            foreach (var sample in taskGroups)
            {
                CancellationToken cancelToken = cancelSource.Token;
                // Clearing the slots lets AssignTask tell that a faulted side never started a task
                // in this group.
                ResetTaskList();

                var t1 = new Task(() => 
                { 
                    // The halt flag is read when the task starts, so a side halted in an earlier
                    // group runs an empty list for every later group.
                    IEnumerable<IInstrumentTask> tasks1 = ProcessingStatus.HasFlag(RunStatus.HaltedSampleA) ? GetEmptyTaskList() : sample.Sample1Tasks;
                    ProcessTasks(tasks1, PipetteSample.SAMPLE1, cancelSource, e => FireStatusUpdateEvent(e, LegoUtil.SAMPLE1_TOKEN),  e => FireStatusDetailsEvent(e, LegoUtil.SAMPLE1_TOKEN)); 
                });
                var t2 = new Task(() => 
                { 
                    IEnumerable<IInstrumentTask> tasks2 = ProcessingStatus.HasFlag(RunStatus.HaltedSampleB)? GetEmptyTaskList() : sample.Sample2Tasks;
                    ProcessTasks(tasks2, PipetteSample.SAMPLE2, cancelSource, e => FireStatusUpdateEvent(e, LegoUtil.SAMPLE2_TOKEN), e => FireStatusDetailsEvent(e, LegoUtil.SAMPLE2_TOKEN)); 
                });

                var tasks = new[] { t1, t2 };

                bool anySample1Tasks = taskGroups.Any(e => e.Sample1Tasks.Any());
                bool anySample2Tasks = taskGroups.Any(e => e.Sample2Tasks.Any());
                // When both sides have work somewhere in the run but this group has none for side
                // 2, a warning is sent on the side 2 token, unless that side is already halted.
                if (anySample1Tasks && anySample2Tasks && !ProcessingStatus.HasFlag(RunStatus.HaltedSampleB) && !sample.Sample2Tasks.Any()) 
                {
                    FireStatusDetailsEvent(LegoUtil.SAMPLEA_NO_TASKS, LegoUtil.SAMPLE2_TOKEN);
                }
                
                try
                {
                    t1.Start();
                    t2.Start();

                    // WaitAll returns only after both tasks finish, and throws one
                    // AggregateException holding the faults of either or both.
                    Task.WaitAll(tasks);

                    // The check looks only at this group's tasks, so the first group that holds a
                    // scan for a side triggers the rescale; it also ensures UpdateEstimatedRunTime
                    // gets at least one scan.
                    if (!_isSample1Estimated && GetScanTasks(sample.Sample1Tasks).Any())
                    { 
                        _isSample1Estimated = true;
                        UpdateEstimatedRunTime(taskGroups.Select(e => e.Sample1Tasks));
                        // If side 2 has work, its scan time is still unknown, so the estimate is
                        // marked partial; otherwise side 1's information completes it.
                        ResetEstimate(taskGroups, sample2Enabled ? EstimateType.PartialScanInfo : EstimateType.CompleteScanInfo);
                    }
                    if (!_isSample2Estimated && GetScanTasks(sample.Sample2Tasks).Any()) 
                    {
                        _isSample2Estimated = true;
                        UpdateEstimatedRunTime(taskGroups.Select(e => e.Sample2Tasks));
                        ResetEstimate(taskGroups, EstimateType.CompleteScanInfo);
                    }
                }
                catch (AggregateException ex)
                {
                    // A scope communication fault has already cancelled the shared source in
                    // ProcessTasks, so the other side is given time to stop before the original
                    // exception is rethrown.
                    if (ErrorUtils.IsScopeCommException(ex))
                    {
                        WaitTasksToFinish(t1, t2, MaxWaitAfterCancelSec);
                        string errorMsg = "Global error. Cycler stopping.";
                        _emailSender?.SendError(errorMsg);
                        ProcessingStatus = RunStatus.HaltedGlobally;
                        throw;
                    }
                    else if (cancelToken.IsCancellationRequested)
                    {
                        WaitTasksToFinish(t1, t2, MaxWaitAfterCancelSec);
                        // Cancellation replaces the aggregate with a plain
                        // OperationCanceledException once the tasks have had time to stop.
                        throw new OperationCanceledException();
                    }

                    // get all exceptions that are not cancellation
                    var errors = ex.InnerExceptions.Where(e => !(e is OperationCanceledException));
                    foreach (var er in errors)
                    {
                        Log.TraceError("Runner Error: " + er.Message + "\n", er);
                    }

                    // generate the email
                    string emailText1 = string.Empty;
                    string emailText2 = string.Empty;

                    // Set when a faulted side was running an instrument controller task.
                    bool instrumentTaskIsNotRunning = false;
                    if (t1.Status == TaskStatus.Faulted)
                    {
                        // Throws out of this handler, ending the run, if the faulted side has no
                        // recorded task.
                        AssignTask(PipetteSample.SAMPLE1, errors);

                        IInstrumentTask task = _tasks[PipetteSample.SAMPLE1];
                        emailText1 = GenerateEmailText(_sample1Name, task.TaskType);
                        _emailSender?.SendError(emailText1);

                        if(task.TaskType == InstrumentTaskType.InstrumentController)
                        {
                            instrumentTaskIsNotRunning = true;
                        }
                        

                        // A controller fault, or a fault while side 2 has no work anywhere, stops
                        // everything. The assignment replaces the whole status, while the else
                        // branch adds side A's halt flag to any flags already set, so side 2 can
                        // continue in later groups.
                        if (task.TaskType == InstrumentTaskType.InstrumentController || !sample2Enabled)
                        {
                            ProcessingStatus = RunStatus.HaltedGlobally;
                        }
                        else
                        {
                            ProcessingStatus |= RunStatus.HaltedSampleA;
                        }
                    }
                    if (t2.Status == TaskStatus.Faulted)
                    {
                        AssignTask(PipetteSample.SAMPLE2, errors);

                        IInstrumentTask task = _tasks[PipetteSample.SAMPLE2];
                        emailText2 = GenerateEmailText(_sample2Name, task.TaskType);
                        _emailSender?.SendError(emailText2);

                        if (task.TaskType == InstrumentTaskType.InstrumentController)
                        {
                            instrumentTaskIsNotRunning = true;
                        }

                        if (task.TaskType == InstrumentTaskType.InstrumentController || !sample1Enabled)
                        {
                            ProcessingStatus = RunStatus.HaltedGlobally;
                        }
                        else
                        {
                            ProcessingStatus |= RunStatus.HaltedSampleB;
                        }
                    }

                    // update the view
                    if (instrumentTaskIsNotRunning)
                    {
                        // For a controller fault, every enabled side shows the pipette failure
                        // message instead of its own email text.
                        if (sample1Enabled)
                        {
                            FireStatusUpdateEvent(LegoUtil.PIPETTE_FAILURE, LegoUtil.SAMPLE1_TOKEN);
                        }
                        if (sample2Enabled)
                        {
                            FireStatusUpdateEvent(LegoUtil.PIPETTE_FAILURE, LegoUtil.SAMPLE2_TOKEN);
                        }
                    }
                    else
                    {
                        // update the view
                        if ((ProcessingStatus & RunStatus.HaltedSampleA) == RunStatus.HaltedSampleA && !string.IsNullOrEmpty(emailText1))
                        {
                            // Otherwise a side shows its email text as an error only if it now
                            // carries its halt flag and the text was generated in this handler.
                            FireStatusUpdateEvent(emailText1, LegoUtil.SAMPLE1_TOKEN);
                        }
                        if ((ProcessingStatus & RunStatus.HaltedSampleB) == RunStatus.HaltedSampleB && !string.IsNullOrEmpty(emailText2))
                        {
                            FireStatusUpdateEvent(emailText2, LegoUtil.SAMPLE2_TOKEN);
                        }
                    }
                    // Only a status equal to HaltedGlobally throws the collected non-cancellation
                    // errors; with only per-side halts the loop moves on to the next group.
                    if (ProcessingStatus == RunStatus.HaltedGlobally)
                    {
                        throw new AggregateException(errors);
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites rather than removes, so both keys stay present with null values.
        /// </summary>
        private void ResetTaskList()
        {
            _tasks[PipetteSample.SAMPLE1] = null;
            _tasks[PipetteSample.SAMPLE2] = null;
        }
        /// <summary>
        /// Only checks that a task was recorded for the faulted side. If none was, it shows a
        /// global stop message on that side and throws the given errors as a new
        /// AggregateException; the default case throws for any other PipetteSample value.
        /// </summary>
        private void AssignTask(PipetteSample sample, IEnumerable<Exception> e)
        {
            if (!_tasks.ContainsKey(sample) || _tasks[sample] == null)
            {
                Log.TraceError("The faulted task is null or task list doesn't contain the expected task.");
                Log.TraceError("There should only be one side of the cycler faulted");
                switch(sample)
                {
                    case PipetteSample.SAMPLE1:
                        string errorMsg0 = "Global error. Cycler stopping.";
                        FireStatusUpdateEvent(errorMsg0, LegoUtil.SAMPLE1_TOKEN);

                        throw new AggregateException(e);

                    case PipetteSample.SAMPLE2:
                        string errorMsg1 = "Global error. Cycler stopping.";
                        FireStatusUpdateEvent(errorMsg1, LegoUtil.SAMPLE2_TOKEN);

                        throw new AggregateException(e);
                    default:
                        throw new InvalidOperationException("Unsupported pipette sample - this should never be the case");
                }
            }
        }
        /// <summary>
        /// Maps the faulted task's type to the device named in the message: controller to sampler,
        /// scan to scanner, and every other type to fluidics.
        /// </summary>
        private string GenerateEmailText(string sampleName, InstrumentTaskType taskType)
        {
            switch (taskType)
            {
                case InstrumentTaskType.InstrumentController:
                    return $"Ending {sampleName} run. Sampler unavailable.";

                case InstrumentTaskType.Scan:
                    return $"Ending {sampleName} run. Scanner unavailable.";

                default:
                    return $"Ending {sampleName} run. Fluidics unavailable.";
            }
        }
        /// <summary>
        /// Runs one side's tasks in order on the calling thread. A cancellation check before each
        /// task stops the side between tasks. The handlers forward a task's news and status-details
        /// events only while its Process call runs.
        /// </summary>
        private void ProcessTasks(IEnumerable<IInstrumentTask> tasks, PipetteSample pipetteState, CancellationTokenSource cancelSource, Action<string> msgFxn, Action<string> statusFxn)
        {
            IInstrumentTask currentTask;
            CancellationToken cancelToken = cancelSource.Token;
            foreach (var task in tasks)
            {
                if (cancelToken.IsCancellationRequested) throw new OperationCanceledException();
                currentTask = task;
                // Recorded before Process so that, if it throws, the error handler sees the task
                // that failed.
                _tasks[pipetteState] = currentTask;
                try
                {
                    currentTask.NewsEvent += msgFxn;
                    currentTask.StatusDetailsEvent += statusFxn;
                    task.Process(cancelToken);
                }
                catch (Exception e)
                {
                    // A scope communication fault cancels the shared source so the other side
                    // stops at its next check. The exception is then rethrown to fault this side's
                    // task.
                    if (ErrorUtils.IsScopeCommException(e))
                    {
                        cancelSource.Cancel();
                    }
                    throw;
                }
                finally
                {
                    // Runs whether Process succeeds or throws, so the handlers never stay attached
                    // after the task ends.
                    currentTask.NewsEvent -= msgFxn;
                    currentTask.StatusDetailsEvent -= statusFxn;
                }
            }
        }
        /// <summary>
        /// News events arrive here and are published as errors for the given side.
        /// </summary>
        private void FireStatusUpdateEvent(string msg, Guid sampleToken) 
        {
            FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.Error, msg, sampleToken);
        }
        /// <summary>
        /// Status-details events are published as warnings.
        /// </summary>
        private void FireStatusDetailsEvent(string msg, Guid sampleToken)
        {
            FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.Warning, msg, sampleToken);
        } 
        private void FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType type, string msg, Guid sampleToken)
        {
            CyclerRunnerUtils.FireStatusUpdateEvent(type, msg, sampleToken);
        }

        /// <summary>
        /// Polls once per second while either task is still Running, and returns true as soon as
        /// neither is. It returns false after timeout sleeps: with 60, the counter reaches 60 on
        /// the 61st check, after roughly 60 seconds.
        /// </summary>
        private bool WaitTasksToFinish(Task t1, Task t2, int timeout)
        {
            int iterationCount = 0;
            while (t1.Status == TaskStatus.Running || t2.Status == TaskStatus.Running)
            {
                if (iterationCount++ == timeout) return false;
                Thread.Sleep(1000);
            }

            return true;
        }

        /// <summary>
        /// Takes one side's tasks from all groups, in group order. The first scan's
        /// ActualRunTimeSec becomes the estimate for every scan on that side, the first one
        /// included. First() throws when there are no scans, which the caller's guard prevents.
        /// </summary>
        private void UpdateEstimatedRunTime(IEnumerable<IEnumerable<IInstrumentTask>> taskGroups)
        {
            // Use the first scan's actual run time to update the estimated run time of all scans
            IScanTask leadScanTask = GetScanTasks(taskGroups.SelectMany(e => e)).ToList().First();
            foreach(IScanTask scanTask in GetScanTasks(taskGroups.SelectMany(e => e)).ToList())
            {
                scanTask.UpdateEstimatedRunTime(leadScanTask.ActualRunTimeSec);
            }
        }
        private void ResetEstimate(IEnumerable<MultiSampleTaskGroup> taskGroups, EstimateType estimateType) 
        {
            var allTaskGroups = taskGroups.ToList();
            // The index of the last group with a Stain task on the side, plus one, gives how many
            // leading groups that side needs. With no Stain task, FindLastIndex returns -1, the
            // count is 0, and no estimate is sent for that side.
            var sample1CompletedIndex = allTaskGroups.FindLastIndex(e => e.Sample1Tasks.Any(f => f.TaskType == InstrumentTaskType.Stain)) + 1;
            var sample2CompletedIndex = allTaskGroups.FindLastIndex(e => e.Sample2Tasks.Any(f => f.TaskType == InstrumentTaskType.Stain)) + 1;

            // These totals are in seconds, as ConvertToTimeSpan treats them.
            List<double> sampleEstimates = taskGroups.Select(e => GetSampleEstimate(e)).ToList();
            var totalRunMinSample1 = sampleEstimates.Take(sample1CompletedIndex).Sum();
            var totalRunMinSample2 = sampleEstimates.Take(sample2CompletedIndex).Sum();
            var totalRunMin = sampleEstimates.Sum();

            if (totalRunMinSample1 > 0)
            {
                // With complete scan info, the side whose groups end later is given the whole-run
                // total. Example: group estimates 100, 200 and 50, with side 1 staining through
                // the second group and side 2 only in the first, give totals of 300 and 100; side
                // 1 gets 350 and side 2 keeps 100. When the totals are equal, each side keeps its
                // own.
                int estimatedTime = (int)(estimateType == EstimateType.CompleteScanInfo && totalRunMinSample1 > totalRunMinSample2 ? totalRunMin : totalRunMinSample1);
                EstimatedScanCompleteSampleA = _startTime + ConvertToTimeSpan(estimatedTime); 
                string message1 = CyclerRunnerUtils.MakeEstimatedTimeMessage("Estimated", _startTime, estimatedTime, estimateType == EstimateType.NoScanInfo);
                Log.TraceInformation(_sample1Name + " " + message1);
                FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.Estimation, message1, LegoUtil.SAMPLE1_TOKEN);
            }

            if (totalRunMinSample2 > 0)
            {
                // Mirrors the side A rule with the comparison reversed, so at most one side is
                // given the whole-run total.
                int estimatedTime = (int)(estimateType == EstimateType.CompleteScanInfo && totalRunMinSample1 < totalRunMinSample2 ? totalRunMin : totalRunMinSample2);
                EstimatedScanCompleteSampleB = _startTime + ConvertToTimeSpan(estimatedTime);
                string message2 = CyclerRunnerUtils.MakeEstimatedTimeMessage("Estimated", _startTime, estimatedTime, estimateType == EstimateType.NoScanInfo);
                Log.TraceInformation(_sample2Name + " " + message2);
                FireStatusUpdateEvent(CodexScanUpdateMessage.ScanEventType.Estimation, message2, LegoUtil.SAMPLE2_TOKEN);
            }
        }
        /// <summary>
        /// An empty side sums to 0, so a one-sided group takes the other side's total.
        /// </summary>
        private double GetSampleEstimate(MultiSampleTaskGroup taskGroup)
        {
            return Math.Max(taskGroup.Sample1Tasks.Sum(e => e.EstimatedRunTimeSec), taskGroup.Sample2Tasks.Sum(e => e.EstimatedRunTimeSec));
        } // return the estimated time it takes for each side of the cycler to complete the task group
        /// <summary>
        /// Splits whole seconds into days, hours, minutes and seconds, e.g. 90061 gives 1 day, 1
        /// hour, 1 minute and 1 second.
        /// </summary>
        private TimeSpan ConvertToTimeSpan(int time)
        {
            int nonNegativeTime = time;
            return new TimeSpan(nonNegativeTime / 86400, (time % 86400) / 3600, (time % 3600) / 60, (time % 60));
        }
        /// <summary>
        /// Filters by TaskType and then casts, so a task marked Scan that does not implement
        /// IScanTask throws InvalidCastException when the result is enumerated.
        /// </summary>
        private IEnumerable<IScanTask> GetScanTasks(IEnumerable<IInstrumentTask> tasks)
        {
            return tasks.Where(e => e.TaskType == InstrumentTaskType.Scan).Cast<IScanTask>();
        }

        public enum EstimateType 
        {
            NoScanInfo,
            PartialScanInfo,
            CompleteScanInfo
        }
    }
}
