using System;
using System.Threading.Tasks;
using FenteRia;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Logs exceptions nobody caught: those of any thread of the domain, and those of tasks whose
    /// exceptions were never observed.
    /// </summary>
    public static class AppExceptionUtil
    {
        private static bool s_initialized;

        public static void InitUnhandledExceptionHandler()
        {
            if (s_initialized)
            {
                return;
            }
            s_initialized = true;
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
            TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                Log.TraceError($"Unhandled exception (terminating: {e.IsTerminating}).", ex);
            }
            else
            {
                Log.TraceError("Unhandled exception (terminating: {0}): {1}", e.IsTerminating, e.ExceptionObject);
            }
        }

        private static void OnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            Log.TraceError("Unobserved task exception.", e.Exception);
            e.SetObserved();
        }
    }
}
