/*
 * Two instrument tasks that only write to the log, both with an estimated run time of zero. One
 * records the current memory use, and the other writes each given message at info level.
 */
using System.Collections.Generic;
using Mango.Data;
using FenteRia;


namespace Lego.Core
{
    public class LogMemoryUseTask : InstrumentTask<IInstrumentTask>
    {
        public LogMemoryUseTask() : base(InstrumentTaskType.HardwareCommand, "Logging memory use", "Logging memory use")
        {
            UpdateEstimatedRunTime(0);
        }

        protected override void ProcessImpl()
        {
            MemoryUseLogger.LogMemoryUse();
        }
    }
    public class LogTask : InstrumentTask<IInstrumentTask>
    {
        /// <summary>
        /// Kept as the given sequence and enumerated only when the task runs, so a deferred
        /// sequence produces its messages at run time.
        /// </summary>
        readonly IEnumerable<string> m_logMessages;

        public LogTask(IEnumerable<string> logMessages) : base(InstrumentTaskType.HardwareCommand, "Write to log", "Write to log")
        {
            m_logMessages = logMessages;
            UpdateEstimatedRunTime(0);
        }

        protected override void ProcessImpl()
        {
            foreach (string s in m_logMessages)
            {
                Log.TraceInformation(s);
            }
        }
    }
}
