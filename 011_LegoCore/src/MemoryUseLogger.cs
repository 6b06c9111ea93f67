/*
 * Writes the current process's working set and virtual memory size, both in bytes, to the trace
 * log, disposing the Process handle afterwards.
 */
using System.Diagnostics;
using FenteRia;

namespace Lego.Core
{
    public class MemoryUseLogger
    {
        public static void LogMemoryUse()
        {
            using (Process currentProcess = Process.GetCurrentProcess())
            {
                Log.TraceInformation("Memory Use Working Set {0}", currentProcess.WorkingSet64);
                Log.TraceInformation("Memory Use Virtual Memory {0}", currentProcess.VirtualMemorySize64);
            }
        }
    }
}
