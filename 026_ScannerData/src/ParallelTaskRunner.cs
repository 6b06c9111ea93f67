/*
 * Starts every action on the thread pool and blocks until all have finished, polling in 100 ms
 * steps, then disposes the tasks whether or not any failed.
 */
namespace Scanner.Data
{
    using System.Collections.Generic;
    using FenteRia;
    using System.Linq;
    using System.Threading.Tasks;
    using System;

    public static class ParallelTaskRunner
    {
        public static void RunAsParallelTasks(this IEnumerable<Action> actions, bool throwInner = true)
        {
            var taskList = actions.Select(a => Task.Run(a)).ToArray();

            try
            {
                var isFinished = false;
                while (!isFinished)
                {
                    isFinished = Task.WaitAll(taskList, TimeSpan.FromMilliseconds(100));
                }
            }
            catch (AggregateException e)
            {
                // WaitAll throws only once every task has ended; with throwInner set, only the
                // first inner exception is rethrown and any other failures are dropped.
                if (throwInner)
                    throw e.InnerException;
                
                throw e;
            }
            finally
            {
                foreach (var task in taskList)
                {
                    task.Dispose();
                }
            }
        }
    }
}
