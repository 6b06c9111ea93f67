/*
 * Shows an out-of-memory or performance warning at most once per idle cycle, however many callers
 * report it. The first call hooks Application.Idle, which clears the shown flag so the next burst
 * of errors can warn again. Application exit unhooks that handler.
 */
using System;
using System.Windows.Forms;
using FenteRia;

namespace Mango.Views
{
    public static class MemoryErrorDialog
    {
        private static bool Initialized = false;
        private static bool ShowThis = false;
        private static object MemoryErrorLock = new object();

        public static void Show(int runDataCount, int snapshotVanListCount)
        {
            Initialize();
            if (!ShowThis)
            {
                // The message is formatted with the run data count and the snapshot van list
                // count.
                string error = String.Format(ViewText.B_MemoryErrorDialog_InsufficientMemory_, runDataCount, snapshotVanListCount);
                MessageBox.Show(error, ViewText.B_MemoryErrorDialog_CaptionText, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                // The flag is set only after the modal box is dismissed, and the next Idle clears
                // it.
                ShowThis = true;
            }
        }

        public static void Show(Exception ex)
        {
            // The full exception text goes to the trace log, and the user sees only the generic
            // performance message.
            Log.TraceError(ex.ToString());
            Show();
        }

        public static void Show()
        {
            Initialize();

            if (!ShowThis)
            {
                string error = ViewText.B_MemoryErrorDialog_InternalPerformance_;
                MessageBox.Show(error, ViewText.B_MemoryErrorDialog_CaptionText, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                ShowThis = true;
            }
        }

        private static void Initialize()
        {
            // The lock keeps concurrent first calls from subscribing the handlers twice.
            lock (MemoryErrorLock)
            {
                if (!Initialized)
                {
                    Application.Idle += new EventHandler(Application_Idle);
                    Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
                    Initialized = true;
                }
            }
        }

        private static void Application_Idle(object sender, EventArgs e)
        {
            ShowThis = false;
        }

        private static void Application_ApplicationExit(object sender, EventArgs e)
        {
            Application.Idle -= new EventHandler(Application_Idle);
        }
    }
}
