using System;
using System.Threading;
using System.Threading.Tasks;
using Mango.WPFWidgets;

namespace Lego.Widgets
{
    public static class BusyOverlayUtils
    {
        /// <summary>
        /// Runs the action in the background under the "please wait" overlay
        /// (<see cref="GlobalCommands.ShowBusyCommand"/>). The overlay offers its cancel button only
        /// when a cancellation source is given; progress reports replace the shown message.
        /// </summary>
        public static Task RunWithPleaseWait(Action action, string title = "", string message = "", string cancelButtonText = "Cancel",
            CancellationTokenSource cancellationTokenSource = null, Progress<string> progressStatus = null)
        {
            var workload = new BusyOverlayWorkload(action, title, message, progressStatus, null, cancelButtonText, cancellationTokenSource);
            return GlobalCommands.ShowBusyCommand.ExecuteAsync(workload);
        }
    }
}
