/*
 * Checks running processes by name, compared case-insensitively, and disposes each Process object
 * once it has been inspected. One check asks whether a name has more than one live instance; the
 * other reports which names from a given list are currently running.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;

namespace FenteRia
{
    public static class ProcessInterlockChecker
    {
        public static bool AppIsAlreadyRunning(string appName)
        {
            var myName = Assembly.GetExecutingAssembly().GetName().Name;
            return IsRunning(appName);
        }

        private static bool IsRunning(string procName)
        {
            int count = 0;
            foreach (Process proc in Process.GetProcesses())
            {
                if (proc.ProcessName.Equals(procName, StringComparison.OrdinalIgnoreCase))
                {
                    count++;
                }
                proc.Dispose();
            }
            // More than one instance is needed, so a single process with that name does not count;
            // this includes the caller itself when its name matches.
            return count > 1;
        }

        public static bool ConflictingProcessesRunning(IEnumerable<string> interlockList, out string processName)
        {
            var processList = ActiveProcesses(interlockList);
            if (processList.Count > 0)
            {
                // The reported name is spelled as in the list entry, and which match comes first
                // depends on the order in which processes are enumerated.
                processName = processList[0];
                return true;
            }
            processName = String.Empty;
            return false;
        }

        private static List<string> ActiveProcesses(IEnumerable<string> procNameList)
        {
            var processList = new List<string>();
            foreach (Process proc in Process.GetProcesses())
            {
                foreach (var app in procNameList)
                {
                    if (proc.ProcessName.Equals(app, StringComparison.OrdinalIgnoreCase))
                    {
                        processList.Add(app);
                    }
                }
                proc.Dispose();
            }
            // Distinct collapses the repeats that several instances of one program produce.
            return processList.Distinct().ToList();
        }
    }
}
