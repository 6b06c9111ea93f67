using System;
using System.Threading;

namespace Mango.WPFWidgets
{
    /// <summary>
    /// Describes a background job for a busy overlay: the work to run, its title and message,
    /// optional progress reporters and an optional cancellation source. All values are fixed at
    /// construction.
    /// </summary>
    public class BusyOverlayWorkload
    {
        public BusyOverlayWorkload(Action bgAction, string initialTitle = "", string initialMessage = "", Progress<String> progressMessage = null, Progress<String> progressTitle = null, string cancelButtonText = "Cancel", CancellationTokenSource cancellationToken = null)
        {
            // An empty or null title falls back to "Working...", but an empty message is kept as
            // given.
            this.SetTitle(string.IsNullOrEmpty(initialTitle) ? "Working..." : initialTitle);
            this.SetMessage(initialMessage);
            this.SetBackgroundWork(bgAction);
            // Both progress reporters and the cancellation source may be null; consumers must
            // check before reporting or cancelling.
            this.SetProgressMessage(progressMessage);
            this.SetProgressTitle(progressTitle);
            this.SetCancelButtonText(cancelButtonText);
            this.SetCancellationTokenSource(cancellationToken);
        }

        public Progress<string> ProgressMessage { get; private set; }
        private void SetProgressMessage(Progress<string> value)
        {
            this.ProgressMessage = value;
        }

        public Progress<string> ProgressTitle { get; private set; }
        private void SetProgressTitle(Progress<string> value)
        {
            this.ProgressTitle = value;
        }

        public CancellationTokenSource CancellationTokenSrc { get; private set; }
        private void SetCancellationTokenSource(CancellationTokenSource value)
        {
            this.CancellationTokenSrc = value;
        }

        public string Title { get; private set; }
        private void SetTitle(string value)
        {
            this.Title = value;
        }

        public string Message { get; private set; }
        private void SetMessage(string value)
        {
            this.Message = value;
        }

        public string CancelButtonText { get; private set; }
        private void SetCancelButtonText(string value)
        {
            this.CancelButtonText = value;
        }

        public Action BackgroundWork { get; private set; }
        private void SetBackgroundWork(Action value)
        {
            this.BackgroundWork = value;
        }
    }
}
