using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using FenteRia;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Mango.WPFWidgets
{
    public partial class BusyOverlayViewModel : BaseViewModel
    {
        /// <summary>
        /// Must equal the channel string BusyContentDialogVM sends its cancel message on.
        /// </summary>
        public const string BUSYOVERLAY_CHANNEL = "BusyOverlayChannel";
        private AsyncRelayCommand<BusyOverlayWorkload> _showBusyCommand;
        private CancellationTokenSource _cancelToken;
        private int _dialogWidth;
        int refreshMS;
        private bool _isBusy;
        private BusyContentDialogVM _busyContentDlgVm;
        private BusyOverlayWorkload _workload;

        public BusyOverlayViewModel(int dialogWidth = 500)
        {
            this.DialogWidth = dialogWidth;
            BusyContentDlgVm = new BusyContentDialogVM();

            // We use the weak reference messaging type to receive and handle messages.
            // This code registers a BusyOverlayCancelMessage on a "BusyOverlayChannel".
            WeakReferenceMessenger.Default.Register<BusyOverlayViewModel, BusyOverlayCancelMessage, string>(
                this, BUSYOVERLAY_CHANNEL, (r, m) =>
                {
                    // Cancels the source of the running workload, which WorkLoadAdapter stores
                    // before setting IsBusy.
                    this._cancelToken?.Cancel();
                }
            );

            // The can-execute check throws instead of returning false while a workload is running.
            this.ShowBusyCommand = new AsyncRelayCommand<BusyOverlayWorkload>(WorkLoadAdapter, CanWorkLoadAdapterRun);
        }

        public AsyncRelayCommand<BusyOverlayWorkload> ShowBusyCommand
        {
            get => this._showBusyCommand;
            set => this._showBusyCommand = value;
        }

        public int DialogWidth
        {
            get => this._dialogWidth;
            private set => this._dialogWidth = value;
        }

        internal int GetBusyDelay() => this.refreshMS;

        internal void SetBusyDelay(int value) => this.refreshMS = value;

        public bool IsBusy
        {
            get => _isBusy;
            set => SetProperty(ref _isBusy, value);
        }

        public BusyContentDialogVM BusyContentDlgVm
        {
            get => this._busyContentDlgVm;
            set => this.SetProperty(ref this._busyContentDlgVm, value);
        }

        /// <summary>
        /// Throws while busy, so the return is reached only when idle and always yields true.
        /// </summary>
        private bool CanRunBgWrk()
        {
            if (this.IsBusy)
            {
                // If a time-consuming process runs by mistake, throw exception. It is a programming error.
                throw new System.InvalidOperationException(A.Strings.STR_EN_00980);
            }

            return (!this.IsBusy);
        }

        public BusyOverlayWorkload WorkLoad
        {
            get => this._workload;
            private set => this._workload = value;
        }

        /// <summary>
        /// The objective of this function is to adapt the BusyOverlayWorkload as pass to the ShowBusyCommand in the framework of this class.
        /// In order to unleash the fine tuning of time-consuming actions at a lower scale than the GUI, we must be able to break BusyOverlayWorkload
        /// in parts (transmitting part of BusyOverlayWorkload, for instance, to lower level controls to be able to transmit part of the progress display.
        /// </summary>
        /// <param name="work">time a consuming action broken in parts.</param>
        async Task WorkLoadAdapter(object work)
        {
            var wl = (BusyOverlayWorkload)work;
            if (IsBusy)
            {
                // If a time-consuming process runs by mistake, throw exception. It is a programming error.
                throw new System.InvalidOperationException(A.Strings.STR_EN_01025);
            }
            try
            {
                // The token is stored before IsBusy is set, so a cancel message sent once the
                // overlay is shown finds the current source.
                this._cancelToken = wl.CancellationTokenSrc;
                this.WorkLoad = wl;
                this.IsBusy = true;
                // Completes only when both the work and the delay are done. With a 1000 ms delay
                // and 200 ms of work, the overlay stays busy for about one second.
                await Task.WhenAll(
                    Task.Run(() => wl.BackgroundWork()),
                    // Since BusyConentDialog is warmed up at startup time, this delay is helpful
                    // to let the cancellation button have its notification plugged ("PropertyChanged")
                    // before the workload be run.
                    Task.Delay(this.GetBusyDelay()));
            }
            catch (OperationCanceledException e)
            {
                // Cancellation is logged and treated as a normal finish, falling through to reset
                // IsBusy and flush the message loop.
                Log.TraceInformation(A.Strings.STR_EN_01026, e);
            }
            catch (Exception ex)
            {
                Log.TraceError(A.Strings.STR_EN_0872, ex);
                // Busy is cleared before rethrowing, so the overlay does not stay shown after a
                // failure.
                IsBusy = false;
                throw;
            }
            IsBusy = false;
            FlushMessageLoop();
        }

        // basically we need to wait until all events caused by cancellation (such as messages passing through different threads)
        // have been processed. If the the tasks containing all that stuff are still pending, we got stack trace ~ related to controls
        // still bound
        void FlushMessageLoop()
        {
            // See https://stackoverflow.com/questions/8960804/refresh-or-flush-wpf-ui-or-await-pending-bindings-to-update-ui/11181583#11181583
            var frame = new DispatcherFrame();
            // Runs a nested dispatcher loop until every queued operation above Background priority
            // has been processed.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(f => { ((DispatcherFrame)f).Continue = false; return null; }), frame);
            Dispatcher.PushFrame(frame);
        }

        bool CanWorkLoadAdapterRun(BusyOverlayWorkload wl)
        {
            return CanRunBgWrk();
        }
    }
}
