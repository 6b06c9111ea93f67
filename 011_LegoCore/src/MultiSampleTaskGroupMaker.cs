/*
 * Turns up to two experiments, sample A and sample B, into one ordered list of paired task groups,
 * each group holding a task list for A and one for B. BuildTaskGroups fills the list in four
 * stages: two empty startup groups, the interleaved per-cycle groups, the post-experiment fluidics
 * groups and the closing log groups. In the cycle stage each group pairs one sample's reporter
 * fluidics with the other sample's imaging and post-processing for the previous or current cycle,
 * so the two samples alternate roles. The helpers read the experiments and names stored by the
 * constructor and tolerate a null experiment or null cycle parts by returning empty lists.
 */
using Prinera.Fluidics;
using Mango.Data;
using Scanner.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Lego.Util;

namespace Lego.Core
{
    /// <summary>
    /// class to build the CodexTaskGroup based on number of cycles and passed in tasks, etc....
    /// </summary>
    public class MultiSampleTaskGroupMaker
    {
        #region Private Data members

        /// <summary>
        /// Sample A experiment; may be null, which every helper treats as having no cycles and no
        /// tasks.
        /// </summary>
        private CodexTaskFullExperiment _expA;

        /// <summary>
        /// Sample B experiment; may be null, in which case no B fluidics run group is added after
        /// the cycles and every B list stays empty.
        /// </summary>
        private CodexTaskFullExperiment _expB;

        /// <summary>
        /// Instrument handed to the per-cycle robot lost-steps reset task.
        /// </summary>
        private IInstrument _instrument;

        /// <summary>
        /// User-facing name for sample A, used by emails and as the display name returned by
        /// GetSampleDisplayName.
        /// </summary>
        private string _sampleAName;

        private string _sampleBName;

        /// <summary>
        /// Shared sender passed to every EmailerTask this class creates.
        /// </summary>
        private EmailSender _emailSender;

        #endregion Private Data members

        #region Public Construction

        /// <summary>
        /// constructor for MultiSampleTaskGroupMaker
        /// </summary>
        public MultiSampleTaskGroupMaker(IInstrument instrument, CodexTaskFullExperiment expA, string sampleAName,
            CodexTaskFullExperiment expB, string sampleBName, EmailSender emailSender)
        {
            // Only stores references; no validation here, so null experiments are allowed and
            // handled later.
            _instrument = instrument;
            _expA = expA;
            _sampleAName = sampleAName;
            _expB = expB;
            _sampleBName = sampleBName;
            _emailSender = emailSender;
        }

        #endregion Public Construction

        /// <summary>
        /// Returns a new list on every call, so callers such as the final post-processing appends
        /// can AddRange onto it without touching another group's list.
        /// </summary>
        private List<IInstrumentTask> EmptyTaskList()
        {
            return new List<IInstrumentTask>();
        }

        /// <summary>
        /// builds task group
        /// </summary>
        public List<MultiSampleTaskGroup> BuildTaskGroups()
        {
            // Order matters: groups are consumed in list order, so startup, cycles,
            // post-experiment and final stages must be appended in this sequence.
            List<MultiSampleTaskGroup> tasks = new List<MultiSampleTaskGroup>();
            AddStartupTaskGroups(tasks);
            AddCycleTaskGroups(tasks);
            AddPostExperimentTaskGroups(tasks);
            AddFinalTaskGroups(tasks);
            return tasks;
        }

        private void AddStartupTaskGroups(List<MultiSampleTaskGroup> tasks)
        {
            // Both startup groups are empty for both samples.
            tasks.Add(new MultiSampleTaskGroup(EmptyTaskList(), EmptyTaskList()));
            tasks.Add(new MultiSampleTaskGroup(EmptyTaskList(), EmptyTaskList()));
        }

        private void AddCycleTaskGroups(List<MultiSampleTaskGroup> tasks)
        {
            // A null experiment yields an empty list here, so its side of every cycle group stays
            // empty.
            List<CodexTaskPerCycle> sampleACycleTasks = GetCycleTasks(_expA);
            List<CodexTaskPerCycle> sampleBCycleTasks = GetCycleTasks(_expB);

            // Runs max(countA, countB) + 1 times; the extra pass lets the last cycle's
            // reporters-off and final post-processing land in a group. Example with A = 2 cycles,
            // B = 1: i=0 gives A on c0 then A imaging c0 / B on c0; i=1 gives A off c0 + on c1 / B
            // imaging c0, then A imaging c1 / B off c0 plus B's email group; i=2 gives A off c1 /
            // B final post-processing, A's email group, then A final post-processing.
            for (int i = 0; i < Math.Max(sampleACycleTasks.Count, sampleBCycleTasks.Count) + 1; i++)
            {
                // logic for sample preparation tasks (cycle X-1)
                var sampleAPrepTasks = i > 0 && i <= sampleACycleTasks.Count ? GetReportersOffTasks(sampleACycleTasks[i - 1], LegoUtil.SAMPLE1_TOKEN, i-1) : EmptyTaskList();
                // Reporters-on for cycle i of A, preceded by cycle start tasks; empty once i
                // reaches A's cycle count.
                var sampleAImagingTask = i >= sampleACycleTasks.Count ? EmptyTaskList() : GetReportersOnCycleTasks(sampleACycleTasks[i], LegoUtil.SAMPLE1_TOKEN, 1, i, sampleACycleTasks.Count);
                // In this first group B images and post-processes the previous cycle, i-1, while A
                // runs its fluidics.
                var sampleBPrepTasks = i > 0 && i <= sampleBCycleTasks.Count ? GetImagingTasks(sampleBCycleTasks[i - 1], LegoUtil.SAMPLE2_TOKEN, i-1) : EmptyTaskList();
                var sampleBImagingTask = i > 0 && i <= sampleBCycleTasks.Count ? GetPostProcessingTasks(sampleBCycleTasks[i - 1], LegoUtil.SAMPLE2_TOKEN, i-1) : EmptyTaskList();

                // logic for experiments that are smaller then the total number of cycles - then extra cycles need to contain the final run tasks
                if (i == sampleBCycleTasks.Count + 1)
                {
                    // sampleBImagingTask is a fresh empty list at this index, since i exceeds B's
                    // count, so this adds only the final tasks.
                    sampleBImagingTask.AddRange(GetFinalPostProcessingTasks(_expB, LegoUtil.SAMPLE2_TOKEN));
                }
                tasks.Add(new MultiSampleTaskGroup(sampleAPrepTasks.Concat(sampleAImagingTask), sampleBPrepTasks.Concat(sampleBImagingTask)));
                // send email after the last imaging completes for sample A
                if (sampleACycleTasks.Count > 0 && i == sampleACycleTasks.Count)
                {
                    var listEmailTask = new List<IInstrumentTask>
                    {
                        new UpdateStatusTask(LegoUtil.SAMPLE1_TOKEN, CodexScanUpdateMessage.ScanEventType.RunningFinalTasks, string.Empty),
                        new EmailerTask(_emailSender, EmailTaskType.ImagingComplete, _sampleAName, 1)
                    };
                    // A separate group holding only A's status update and imaging-complete email;
                    // B's side is empty.
                    tasks.Add(new MultiSampleTaskGroup(listEmailTask, EmptyTaskList()));
                }

                // In this second group the roles swap: A images and post-processes cycle i while B
                // runs reporters-off for i-1 and reporters-on for i.
                var sampleAImagingPrep = i < sampleACycleTasks.Count ? GetImagingTasks(sampleACycleTasks[i], LegoUtil.SAMPLE1_TOKEN, i) : EmptyTaskList();
                var sampleAImagingTasks = i < sampleACycleTasks.Count ? GetPostProcessingTasks(sampleACycleTasks[i], LegoUtil.SAMPLE1_TOKEN, i) : EmptyTaskList();
                // logic for experiments that are smaller then the total number of cycles - then extra cycles need to contain the final run tasks
                if (i == sampleACycleTasks.Count)
                {
                    sampleAImagingTasks.AddRange(GetFinalPostProcessingTasks(_expA, LegoUtil.SAMPLE1_TOKEN));
                }
                var sampleBPostProcessingTasks = i > 0 && i <= sampleBCycleTasks.Count ? GetReportersOffTasks(sampleBCycleTasks[i - 1], LegoUtil.SAMPLE2_TOKEN, i-1) : EmptyTaskList();
                // Sample number 2 is passed here so B's start-cycle email names the second sample.
                var sampleBImagingTasks = i >= sampleBCycleTasks.Count ? EmptyTaskList() : GetReportersOnCycleTasks(sampleBCycleTasks[i], LegoUtil.SAMPLE2_TOKEN, 2, i, sampleBCycleTasks.Count);

                tasks.Add(new MultiSampleTaskGroup(sampleAImagingPrep.Concat(sampleAImagingTasks), sampleBPostProcessingTasks.Concat(sampleBImagingTasks)));
                // send email after the last imaging completes for sample B
                if (sampleBCycleTasks.Count > 0 && i == sampleBCycleTasks.Count)
                {
                    var listEmailTask = new List<IInstrumentTask>
                    {
                        new UpdateStatusTask(LegoUtil.SAMPLE2_TOKEN, CodexScanUpdateMessage.ScanEventType.RunningFinalTasks, string.Empty),
                        new EmailerTask(_emailSender, EmailTaskType.ImagingComplete, _sampleBName, 2)
                    };
                    tasks.Add(new MultiSampleTaskGroup(EmptyTaskList(), listEmailTask));
                }
            }
        }

        private void AddPostExperimentTaskGroups(List<MultiSampleTaskGroup> tasks)
        {
            // A's post-experiment fluidics run goes beside B's final post-processing when B has at
            // least as many cycles as A.
            var samplePostProcessingTasks = GetFinalFluidicsRunTasks(_expA, LegoUtil.SAMPLE1_TOKEN);
            // Complements the check in the cycle loop; with B shorter than A its final
            // post-processing was already added there.
            var sampleBImagingTask = (GetCycleTasks(_expB).Count < GetCycleTasks(_expA).Count) ? EmptyTaskList() : GetFinalPostProcessingTasks(_expB, LegoUtil.SAMPLE2_TOKEN);
            tasks.Add(new MultiSampleTaskGroup(samplePostProcessingTasks, sampleBImagingTask));

            if (_expB != null)
            {
                // B's post-experiment fluidics run gets its own group after A's.
                tasks.Add(new MultiSampleTaskGroup(EmptyTaskList(), GetFinalFluidicsRunTasks(_expB, LegoUtil.SAMPLE2_TOKEN)));
            }
        }

        private void AddFinalTaskGroups(List<MultiSampleTaskGroup> tasks)
        {
            // A and B final log groups are added as two separate groups, A first.
            var sampleAFinalTasks = GetFinalTasks(_expA, LegoUtil.SAMPLE1_TOKEN);
            tasks.Add(new MultiSampleTaskGroup(sampleAFinalTasks, EmptyTaskList()));
            var sampleBFinalTasks = GetFinalTasks(_expB, LegoUtil.SAMPLE2_TOKEN);
            tasks.Add(new MultiSampleTaskGroup(EmptyTaskList(), sampleBFinalTasks));
        }

        private List<CodexTaskPerCycle> GetCycleTasks(CodexTaskFullExperiment experiment)
        {
            // Copies the cycles into a new list so they can be counted and indexed; a null
            // experiment gives an empty list.
            return experiment?.CycleTasks.ToList() ?? new List<CodexTaskPerCycle>();
        }

        /// <summary>
        /// Returns a log header followed by the fluidics run's tasks, or an empty list when the
        /// experiment or its final run is missing.
        /// </summary>
        private List<IInstrumentTask> GetFinalFluidicsRunTasks(CodexTaskFullExperiment experiment, Guid sampleToken)
        {
            if (experiment == null || experiment.FinalFluidicsRun == null)
            {
                return EmptyTaskList();
            }

            List<IInstrumentTask> tasks = new List<IInstrumentTask>();

            string sampleName = GetSampleName(sampleToken);
            tasks.Add(new LogTask(new List<string>{ TaskUtilities.TaskBreakLine, $"{sampleName} : PERFORMING POST EXPERIMENT FLUIDICS RUN" }));
            tasks.AddRange(experiment.FinalFluidicsRun.GetTasks().Cast<IInstrumentTask>().ToList());

            return tasks;
        }

        /// <summary>
        /// Builds log header, the experiment's final post-processing tasks, then a
        /// post-processing-complete email; empty if either is null.
        /// </summary>
        private List<IInstrumentTask> GetFinalPostProcessingTasks(CodexTaskFullExperiment experiment, Guid sampleToken)
        {
            if (experiment == null || experiment.FinalPostProcessingTasks == null)
            {
                return EmptyTaskList();
            }

            List<IInstrumentTask> tasks = new List<IInstrumentTask>();

            string sampleName = GetSampleName(sampleToken);
            tasks.Add(new LogTask(new List<string> { TaskUtilities.TaskBreakLine, $"{sampleName} : FINAL POSTPROCESSING TASK GROUP" }));
            tasks.AddRange(experiment.FinalPostProcessingTasks.ToList());
            // Any token other than SAMPLE1_TOKEN is treated as sample 2.
            int sampleNumber = sampleToken == LegoUtil.SAMPLE1_TOKEN ? 1 : 2;
            tasks.Add(new EmailerTask(_emailSender, EmailTaskType.PostProcessingComplete, GetSampleDisplayName(sampleToken), sampleNumber));

            return tasks;
        }

        /// <summary>
        /// Start-of-cycle tasks come before the reporters-on tasks; nothing at all is produced when
        /// ReportersOn is null, so the start log and email are skipped too.
        /// </summary>
        private List<IInstrumentTask> GetReportersOnCycleTasks(CodexTaskPerCycle cycle, Guid sampleToken, int sampleNumber, int cycleIndex, int totalCycles)
        {
            if (cycle == null || cycle.ReportersOn == null)
            {
                return EmptyTaskList();
            }
            List<IInstrumentTask> tasks = new List<IInstrumentTask>();
            tasks.AddRange(GetCycleStartTasks(sampleToken, sampleNumber, cycleIndex, totalCycles));
            tasks.AddRange(GetReportersOnTasks(cycle));

            return tasks;
        }

        private List<IInstrumentTask> GetReportersOnTasks(CodexTaskPerCycle cycle)
        {
            if (cycle != null && cycle.ReportersOn != null)
            {
                return cycle.ReportersOn.GetTasks().Cast<IInstrumentTask>().ToList();
            }

            return EmptyTaskList();
        }

        /// <summary>
        /// Builds the per-cycle preamble: status update, log lines, memory log, robot lost-steps
        /// reset and start-cycle email.
        /// </summary>
        private List<IInstrumentTask> GetCycleStartTasks(Guid sampleToken, int sampleNumber, int cycleIndex, int totalCycles)
        {
            var tasks = new List<IInstrumentTask>();

            // cycleIndex is zero-based; users see it one-based, so index 1 of 5 cycles reads "2
            // OUT OF 5".
            int cycleToShowForUser = cycleIndex + 1;

            string cycleProgress = string.Format("{0} OUT OF {1}", cycleToShowForUser, totalCycles);
            tasks.Add(new UpdateStatusTask(sampleToken, CodexScanUpdateMessage.ScanEventType.RunningFinalTasks,
                cycleProgress));
            string sampleName = GetSampleName(sampleToken);
            tasks.Add(new LogTask(new List<string>
            {
                TaskUtilities.TaskBreakLine,
                $"{sampleName} : STARTING CYCLE {cycleProgress}"
            }));
            tasks.Add(new LogMemoryUseTask());
            tasks.Add(new ResetRobotLostStepsCountTask(_instrument));
            var sampleOutputFolder = GetSampleDisplayName(sampleToken);
            // The email receives the zero-based cycleIndex, not the one-based number shown in the
            // log.
            tasks.Add(new EmailerTask(_emailSender, EmailTaskType.StartCycle, sampleOutputFolder, sampleNumber, cycleIndex));

            tasks.Add(new LogTask(new List<string>
            {
                TaskUtilities.TaskBreakLine,
                $"{sampleName} : BEGINNING ACQUISITION OF CYCLE {cycleToShowForUser}"
            }));
            return tasks;
        }

        /// <summary>
        /// Reporters-off tasks for a finished cycle, with a blanking log line; cycleIndex is the
        /// zero-based index of that cycle.
        /// </summary>
        private List<IInstrumentTask> GetReportersOffTasks(CodexTaskPerCycle cycle, Guid sampleToken, int cycleIndex)
        {
            if (cycle == null || cycle.ReportersOff == null)
            {
                return EmptyTaskList();
            }

            int cycleToShowForUser = cycleIndex + 1;
            List<IInstrumentTask> tasks = new List<IInstrumentTask>();
            string sampleName = GetSampleName(sampleToken);
            tasks.Add(new LogTask(new List<string>
            {
                TaskUtilities.TaskBreakLine,
                $"{sampleName} : POST CYCLE {cycleToShowForUser} BLANKING FLUIDICS RUN"
            }));

            tasks.AddRange(cycle.ReportersOff.GetTasks().Cast<IInstrumentTask>().ToList());
            return tasks;
        }

        /// <summary>
        /// Adds a log line and the cycle's single imaging task, or nothing if the cycle or its
        /// imaging task is null.
        /// </summary>
        private List<IInstrumentTask> GetImagingTasks(CodexTaskPerCycle cycle, Guid sampleToken, int cycleIndex)
        {
            if (cycle == null || cycle.ImagingTask == null)
            {
                return EmptyTaskList();
            }
            List<IInstrumentTask> tasks = new List<IInstrumentTask>();
            int cycleToShowForUser = cycleIndex + 1;
            string sampleName = GetSampleName(sampleToken);
            tasks.Add(new LogTask(new List<string>
            {
                TaskUtilities.TaskBreakLine,
                $"{sampleName} : BEGINNING {cycleToShowForUser}"
            }));
            tasks.Add(cycle.ImagingTask);
            return tasks;
        }

        /// <summary>
        /// Log line followed by the cycle's post-processing tasks; nothing when either is null.
        /// </summary>
        private List<IInstrumentTask> GetPostProcessingTasks(CodexTaskPerCycle cycle, Guid sampleToken, int cycleIndex)
        {
            if (cycle == null || cycle.PostProcessingTasks == null)
            {
                return EmptyTaskList();
            }
            List<IInstrumentTask> tasks = new List<IInstrumentTask>();
            int cycleToShowForUser = cycleIndex + 1;
            string sampleName = GetSampleName(sampleToken);
            tasks.Add(new LogTask(new List<string>
            {
                TaskUtilities.TaskBreakLine,
                $"{sampleName} : STARTING POST PROCESSING TASKS FOR CYCLE {cycleToShowForUser}"
            }));
            tasks.AddRange(cycle.PostProcessingTasks.ToList());
            return tasks;
        }

        /// <summary>
        /// Produces only a log line naming the sample's display name; a null experiment yields an
        /// empty list.
        /// </summary>
        private List<IInstrumentTask> GetFinalTasks(CodexTaskFullExperiment experiment, Guid sampleToken)
        {
            if (experiment == null)
            {
                return EmptyTaskList();
            }

            List<IInstrumentTask> tasks = new List<IInstrumentTask>();
            string sampleName = GetSampleName(sampleToken);
            string sampleOutputFolder = GetSampleDisplayName(sampleToken);
            tasks.Add(new LogTask(new List<string>
            {
                TaskUtilities.TaskBreakLine,
                $"{sampleName} : STARTING FINAL TASKS {sampleOutputFolder} "
            }));
            return tasks;
        }

        /// <summary>
        /// Fixed sample label with a trailing colon, used at the start of log lines; any token
        /// other than SAMPLE1_TOKEN maps to the B label.
        /// </summary>
        private string GetSampleName(Guid sampleToken)
        {
            return sampleToken == LegoUtil.SAMPLE1_TOKEN ? LegoUtil.SAMPLE_A_NAME + ":" : LegoUtil.SAMPLE_B_NAME + ":";
        }

        /// <summary>
        /// Returns the names given to the constructor, used for emails and the final log line, with
        /// B for any other token.
        /// </summary>
        private string GetSampleDisplayName(Guid sampleToken)
        {
            return sampleToken == LegoUtil.SAMPLE1_TOKEN ? _sampleAName : _sampleBName;
        }
    }
}
