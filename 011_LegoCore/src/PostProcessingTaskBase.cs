using System;
using System.Collections.Generic;
using System.Diagnostics;
using Mango.Data;

namespace Lego.Core
{
    /// <summary>
    /// Base of the post-processing tasks: runs an external post-processing program with the
    /// arguments the derived task collects in m_args. A task without a program path does nothing.
    /// </summary>
    public abstract class PostProcessingTaskBase : InstrumentTask<IInstrumentTask>, IPostProcessingTask
    {
        protected readonly List<string> m_args = new List<string>();
        private readonly string m_execPath;
        private readonly string m_details;

        protected PostProcessingTaskBase(string execPath, string taskName, string taskDescription, string details)
            : base(InstrumentTaskType.PostProcessing, taskName, taskDescription)
        {
            m_execPath = execPath;
            m_details = details;
        }

        public event Action CancelCompleteEvent;

        protected static string QuoteEncapsulate(string text)
        {
            return "\"" + text + "\"";
        }

        protected override void ProcessImpl()
        {
            if (string.IsNullOrEmpty(m_execPath))
                return;
            FireNewsEvent(TaskName);
            FireStatusDetailsEvent(m_details);
            var info = new ProcessStartInfo(m_execPath, string.Join(" ", m_args))
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            int exitCode;
            using (var process = System.Diagnostics.Process.Start(info))
            {
                while (!process.WaitForExit(250))
                {
                    if (m_cancelToken.IsCancellationRequested)
                    {
                        try { process.Kill(); } catch (InvalidOperationException) { }
                        process.WaitForExit();
                        CancelCompleteEvent?.Invoke();
                        m_cancelToken.ThrowIfCancellationRequested();
                    }
                }
                exitCode = process.ExitCode;
            }
            if (exitCode != 0)
                throw new InvalidOperationException($"{TaskName} failed: {m_execPath} exited with code {exitCode}.");
        }
    }
}
