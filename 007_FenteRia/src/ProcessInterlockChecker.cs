/*
 * Checks the running processes by name, ignoring case, to tell whether an app has more than one
 * instance and whether any name from an interlock list is running. Each check takes a fresh
 * snapshot of the process list and disposes every entry after reading its name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace FenteRia
{
    public static class ProcessInterlockChecker
    {
        /// <returns>
        /// Returns true if any other instance of this app is currently running.
        /// </returns>
        public static bool AppIsAlreadyRunning(string appName)
        {
            // cf: http://stackoverflow.com/questions/210086/how-to-detect-if-multiple-instances-of-winform-application-are-running

            Assembly assembly = Assembly.GetExecutingAssembly();
            string assemblyName = assembly.GetName().Name;

            int instanceCount = 0;
            Process[] procList = Process.GetProcesses();

            foreach (Process proc in procList)
            {
                if (proc.ProcessName.Equals(appName, StringComparison.OrdinalIgnoreCase))
                {
                    instanceCount++;
                }
                proc.Dispose();
            }

            // Two matches are needed, since a copy of the caller named appName is itself one
            // match.
            if (instanceCount > 1)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true if any process in the interlock list is running.
        /// </summary>
        public static bool ConflictingProcessesRunning(IEnumerable<string> interlockList, out string processName)
        {
            List<string> matchs = GetRunningProcesses(interlockList);

            if (matchs.Count > 0)
            {
                // Reports the first distinct match in snapshot order; the out value is empty, not
                // null, when nothing matches.
                processName = matchs[0];
                return true;
            }
            else
            {
                processName = string.Empty;
                return false;
            }
        }

        private static List<string> GetRunningProcesses(IEnumerable<string> names)
        {
            List<string> retVal = new List<string>();

            foreach (Process proc in Process.GetProcesses())
            {
                foreach (string name in names)
                {
                    if (proc.ProcessName.Equals(name, StringComparison.OrdinalIgnoreCase))
                    {
                        retVal.Add(name);
                    }
                }
                proc.Dispose();
            }

            // A name is added once per matching process, so several processes with one name would
            // repeat it; Distinct keeps the first.
            return retVal.Distinct().ToList(); // Don't list the same name twice
        }
    }
}
