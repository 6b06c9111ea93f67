using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Prinera.Fluidics
{
    /// <summary>
    /// Utility for working with action on threads.
    /// </summary>
    public static class ParallelTaskRunner
    {
        /// <summary>
        /// Run a list of actions in parallel, rethrowing exceptions from any thread.
        /// Waits until all tasks are done.
        /// </summary>
        /// <param name="actions">a collection of actions, typically a lambda.</param>
        /// <throws>The inner exception if one of the tasks throws, if throwInner is true.</throws>
        public static void RunAsParallelTasks(this IEnumerable<Action> actions, bool throwInner = true)
        {
            // Every task starts immediately here, before any waiting; an empty collection gives an
            // empty array and WaitAll returns at once.
            Task[] threads = actions.Select(a => Task.Run(a)).ToArray();
            try
            {
                // The 100 ms timeout only loops; it does not limit total wait, which lasts until
                // every task finishes.
                while (!Task.WaitAll(threads, 100))
                {
                }
            }
            catch (AggregateException ex)
            {
                // Only the first inner exception is rethrown when throwInner is true, and its
                // stack trace is reset by throw; others are dropped.
                if (throwInner)
                    throw ex.InnerException;
                else
                    throw ex;
            }
            finally
            {
                // Tasks are disposed only after WaitAll has returned or thrown, at which point all
                // have completed.
                foreach(Task t in threads)
                {
                    t.Dispose();
                }
            }
        }

        /// <summary>
        /// Wait for a number of milliseconds, but use smaller wait periods to increase responsivness to cancellation.
        /// </summary>
        /// <param name="milliseconds">the total number of milliseconds to wait</param>
        /// <param name="cancelToken">a CancelToken on which this function will check for cancelation to throw an exception.</param>
        /// <throws>OperationCanceledException if the cancel Token is requested for cancellation.</throws>
        public static void SleepWithCancel(int milliseconds, CancellationToken cancelToken)
        {
            // Under 10 s the token is never checked, so cancellation is seen only after the full
            // sleep, and not at all afterwards.
            if (milliseconds < 10000)
            {
                // Sleep the whole thing at once if less than 10 seconds - wakeups below this are negligible
                Thread.Sleep(milliseconds);
            } else
            {
                int period = 1000;  // Wake up and check for cancellaion every second
                // For 12500 ms this gives 12 one-second sleeps with checks, then a final unchecked
                // 500 ms sleep.
                int count = milliseconds / period;

                for(int i = 0; i < count; i++)
                {
                    Thread.Sleep(period);
                    if(cancelToken.IsCancellationRequested)
                    {
                        throw new OperationCanceledException();
                    }
                }
                // The remainder sleep runs after the last check, so a cancellation during it is
                // not reported.
                Thread.Sleep(milliseconds % period);
            }

        }
    }
}
