/*
 * View model for the busy dialog. Assigning a workload copies its title, message and cancel text
 * into bindable properties and subscribes to its progress reporters, so later reports replace the
 * title and message. A cancel click is sent as a message on the busy-overlay channel, where
 * BusyOverlayViewModel cancels its token source.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Mango.WPFWidgets
{
    public class BusyContentDialogVM : BaseViewModel
    {
        private RelayCommand _cancelTaskCommand;
        private int _dialogWidth;
        private string _pleaseWaitTitle;
        private string _pleaseWaitMessage;
        private bool _showCancel;
        /// <summary>
        /// This default shows until a workload is assigned, and a workload whose text is null sets
        /// it to null.
        /// </summary>
        private string _cancelButtonText = "Cancel";
        private BusyOverlayWorkload _workload;

        public BusyContentDialogVM()
        {
            this.CancelTaskCommand = new RelayCommand(() =>
            {
                OnCancelClicked();
            });
        }

        public RelayCommand CancelTaskCommand
        {
            get => this._cancelTaskCommand;
            set => this._cancelTaskCommand = value;
        }

        public int DialogWidth
        {
            get => this._dialogWidth;
            set => this.SetProperty(ref this._dialogWidth, value);
        }

        public string PleaseWaitTitle
        {
            get => this._pleaseWaitTitle;
            set => this.SetProperty(ref this._pleaseWaitTitle, value);
        }

        public string PleaseWaitMessage
        {
            get => this._pleaseWaitMessage;
            set => this.SetProperty(ref this._pleaseWaitMessage, value);
        }

        public bool ShowCancel
        {
            get => this._showCancel;
            set => this.SetProperty(ref this._showCancel, value);
        }

        public string CancelButtonText
        {
            get => this._cancelButtonText;
            set => this.SetProperty(ref this._cancelButtonText, value);
        }

        public BusyOverlayWorkload Workload
        {
            set
            {
                // The old workload is detached first so that a replaced workload stops writing
                // into this dialog. Assigning the same workload again removes its handlers and
                // then adds them back, so none are doubled.
                if (this._workload != null)
                {
                    RemoveWorkloadHandlers(this._workload);
                }
                this._workload = value;
                // Setting null only detaches the handlers, and the title, message and cancel state
                // keep their last values.
                if (value != null)
                {
                    this.PleaseWaitTitle = value.Title;
                    this.PleaseWaitMessage = value.Message;
                    this.CancelButtonText = value.CancelButtonText;
                    // The cancel button appears only when the workload carries a token source; a
                    // null CancellationTokenSrc hides it.
                    this.ShowCancel = value.CancellationTokenSrc != null;
                    if (value.ProgressMessage != null)
                        value.ProgressMessage.ProgressChanged += RedirectToMessageProp;
                    if (value.ProgressTitle != null)
                        value.ProgressTitle.ProgressChanged += RedirectToTitleProp;
                }
            }

            get => this._workload;
        }

        private void RedirectToMessageProp(object sender, string v)
        {
            this.PleaseWaitMessage = v;
        }

        private void RedirectToTitleProp(object sender, string v)
        {
            this.PleaseWaitTitle = v;
        }

        private void OnCancelClicked()
        {
            // Will call BusyOverlayViewModel._cancelToken.Cancel();
            WeakReferenceMessenger.Default.Send(new BusyOverlayViewModel.BusyOverlayCancelMessage(), "BusyOverlayChannel");
            // The message changes at once, while the work goes on until it notices that it was
            // cancelled.
            this.PleaseWaitMessage = A.Strings.STR_EN_1598;
        }

        /// <summary>
        /// This must mirror the setter's subscriptions, with the same null checks on each reporter.
        /// </summary>
        private void RemoveWorkloadHandlers(BusyOverlayWorkload model)
        {
            if (model.ProgressMessage != null)
                model.ProgressMessage.ProgressChanged -= RedirectToMessageProp;
            if (model.ProgressTitle != null)
                model.ProgressTitle.ProgressChanged -= RedirectToTitleProp;
        }
    }
}
