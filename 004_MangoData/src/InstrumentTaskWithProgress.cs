using System.Threading;
using System;

namespace Mango.Data
{
    /// <summary>
    /// Base class for instrument tasks that will provide progress events.
    /// </summary>
    public abstract partial class InstrumentTaskWithProgress : InstrumentTask<IInstrumentTaskWithProgress>, IInstrumentTaskWithProgress
    {
        //These must agree with the progress events of the subtask(s) of derived classes!
        protected int m_totalProgressSteps;
        protected int m_progressNow;

        public event Action<object, ProgressEventArgs> ProgressEvent;

        /// <summary>
        /// Running checkpoint, in units of ProgressEventArgs.Index.  Derived classes are expected to update this
        /// within FireCompletedSubTaskProgressEvent.  It represents checkpoint in the derived class that
        /// has been completely finished.  
        /// </summary>
        protected int SubTaskCompletedProgress { get; set; }

        /// <summary>
        /// The value of Total from the input Process argument, or whatever allocation was given to it.
        /// Used whenever brand new top-level ProgressEventArgs structs are instantiated.
        /// </summary>
        protected int AllottedProgress { get; set; }

        protected override void ListenToSubTask()
        {
            base.ListenToSubTask();
            if (SubTask != null)
                SubTask.ProgressEvent += OnSubTaskProgressEvent;
        }

        protected override void UnlistenToSubTask()
        {
            base.UnlistenToSubTask();
            if (SubTask != null)
                SubTask.ProgressEvent -= OnSubTaskProgressEvent;
        }

        public void Process(CancellationToken cancelToken, int allottedProgress = 0)
        {
            // Reset before the first event so progress from an earlier run does not carry over.
            SubTaskCompletedProgress = 0;
            AllottedProgress = allottedProgress;
            // The zero event is sent before work starts so listeners see the full allotted range
            // first.
            FireProgressEvent(this, new ProgressEventArgs(0, AllottedProgress, false));
            base.Process(cancelToken);
        }

        /// <summary>
        /// The final progress event should be distinguishable from one you'd get in the middle. So we send a final one
        /// with TaskDone = true. This kind of thing has to be one earliest inside the Done blocked.
        /// </summary>
        protected override void DoProcessCompletionTasks()
        {
            // This event must go out before the base completion steps, so listeners receive the
            // only event marked complete before the task reports itself done.
            FireProgressEvent(this,new ProgressEventArgs(AllottedProgress,AllottedProgress,true));
            base.DoProcessCompletionTasks();
        }

        /// <summary>
        /// Fire the event as appropriately dressed for the task's allocated progress.
        /// </summary>
        protected virtual void FireProgressEvent(object sender, ProgressEventArgs prog)
        {
            // Events with no positive total are dropped, so with an allotted progress of 0 no
            // progress event is ever raised.
            if (prog == null || prog.TotalStates <= 0) return;

            //This ensures that intermediate progress events wind up with a state index that is one less than the Total
            if (!prog.TaskComplete && prog.StateIndex >= prog.TotalStates)
            {
                // An intermediate event is capped at Total minus 1, so only the completion event
                // reaches the full total; with Total 10, an index of 12 becomes 9.
                prog = new ProgressEventArgs(Math.Max(0, prog.TotalStates-1), prog.TotalStates, false);
            }
            ProgressEvent?.Invoke(sender, prog);
        }

        /// <summary>
        /// Because this is often used as a delegate in algorithms, you must know what task is finished, and scale it into
        /// into the total steps.
        /// </summary>
        protected virtual void OnSubTaskProgressEvent(object sender, ProgressEventArgs args)
        {
            if (args == null || args.TotalStates <= 0) return;

            // Sub-task indices are offset by what earlier sub-tasks already finished, but are not
            // rescaled, so sub-task totals must add up to the allotted progress.
            int current = SubTaskCompletedProgress + args.StateIndex;
            var scaled = new ProgressEventArgs(current, AllottedProgress, false);
            // The offset grows only after the event is built, so a completing sub-task's own event
            // still uses the previous offset.
            if (args.TaskComplete)
                SubTaskCompletedProgress += args.TotalStates;
            FireProgressEvent(sender, scaled);
        }

        protected void FireCurrentProgressEvent(object sender)
        {
            FireIncrementalProgressEvent(sender, 0);
        }

        protected void FireIncrementalProgressEvent(object sender, int increment)
        {
            m_progressNow += increment;

            FireProgressEvent(sender, GetScaledProgressEventArgs(m_progressNow, m_totalProgressSteps));
        }

        protected ProgressEventArgs GetScaledProgressEventArgs(int current, int total)
        {
            // One is added so the first step already shows progress; with 4 total steps and 100
            // allotted, step 0 gives 25 and step 3 gives 100, which FireProgressEvent then caps at
            // 99.
            var tmp = (total != 0)
                ? (current + 1) * AllottedProgress / total
                : 0;
            return new ProgressEventArgs(tmp, AllottedProgress, false);
        }
    }
}
