using System;
using System.Threading;
using System.Threading.Tasks;
using Mango.WPFWidgets;
using Xunit;

namespace Tests
{
    // The busy overlay's view model runs without WPF windows: its work, cancel and error paths.
    // One class, so these run one after another (the cancel message goes to every live overlay).
    public class BusyOverlayViewModelTests
    {
        [Fact]
        public async Task RunsTheWorkloadWhileBusy()
        {
            var vm = new BusyOverlayViewModel();
            bool busyDuringWork = false;
            var wl = new BusyOverlayWorkload(() => busyDuringWork = vm.IsBusy, cancellationToken: new CancellationTokenSource());

            await vm.ShowBusyCommand.ExecuteAsync(wl);

            Assert.True(busyDuringWork);
            Assert.False(vm.IsBusy);
        }

        [Fact]
        public async Task CancelButtonStopsTheWorkAndClearsBusy()
        {
            var vm = new BusyOverlayViewModel();
            var cts = new CancellationTokenSource();
            var started = new ManualResetEventSlim();
            var wl = new BusyOverlayWorkload(() =>
            {
                started.Set();
                cts.Token.WaitHandle.WaitOne(10000);
                cts.Token.ThrowIfCancellationRequested();
            }, cancellationToken: cts);

            var run = vm.ShowBusyCommand.ExecuteAsync(wl);
            Assert.True(started.Wait(10000));
            vm.BusyContentDlgVm.CancelTaskCommand.Execute(null);
            await run;

            Assert.True(cts.IsCancellationRequested);
            Assert.False(vm.IsBusy);
        }

        [Fact]
        public void CancelReachingAnOverlayThatRanNoWorkloadIsIgnored()
        {
            var idle = new BusyOverlayViewModel();
            idle.BusyContentDlgVm.CancelTaskCommand.Execute(null);
            Assert.False(idle.IsBusy);
        }

        [Fact]
        public async Task FailingWorkIsRethrownAndBusyRefusesASecondJob()
        {
            var vm = new BusyOverlayViewModel();
            var release = new ManualResetEventSlim();
            var first = new BusyOverlayWorkload(() => { release.Wait(10000); throw new ApplicationException("boom"); }, cancellationToken: new CancellationTokenSource());

            var run = vm.ShowBusyCommand.ExecuteAsync(first);
            Assert.True(vm.IsBusy);
            Assert.Throws<InvalidOperationException>(() => vm.ShowBusyCommand.CanExecute(new BusyOverlayWorkload(() => { })));
            release.Set();

            await Assert.ThrowsAsync<ApplicationException>(() => run);
            Assert.False(vm.IsBusy);
        }

        [Fact]
        public async Task ASecondJobStartedWhileBusyIsRefusedAndTheFirstStaysBusy()
        {
            var vm = new BusyOverlayViewModel();
            var release = new ManualResetEventSlim();
            var run = vm.ShowBusyCommand.ExecuteAsync(new BusyOverlayWorkload(() => release.Wait(10000), cancellationToken: new CancellationTokenSource()));

            await Assert.ThrowsAsync<InvalidOperationException>(() => vm.ShowBusyCommand.ExecuteAsync(new BusyOverlayWorkload(() => { })));
            Assert.True(vm.IsBusy);
            release.Set();
            await run;
            Assert.False(vm.IsBusy);
        }

        private class InlineContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => d(state);
        }

        [Fact]
        public void DialogFollowsOnlyTheCurrentWorkloadsProgress()
        {
            var saved = SynchronizationContext.Current;
            // Progress reports arrive at once on this context, so a report that is ignored shows.
            SynchronizationContext.SetSynchronizationContext(new InlineContext());
            try
            {
                var oldMessage = new Progress<string>();
                var oldTitle = new Progress<string>();
                var newMessage = new Progress<string>();
                var dlg = new BusyContentDialogVM();
                dlg.Workload = new BusyOverlayWorkload(() => { }, "", "start", oldMessage, oldTitle, cancellationToken: new CancellationTokenSource());
                Assert.Equal("Working...", dlg.PleaseWaitTitle);
                Assert.True(dlg.ShowCancel);
                ((IProgress<string>)oldMessage).Report("half done");
                ((IProgress<string>)oldTitle).Report("Step 2");
                Assert.Equal("half done", dlg.PleaseWaitMessage);
                Assert.Equal("Step 2", dlg.PleaseWaitTitle);

                dlg.Workload = new BusyOverlayWorkload(() => { }, "Saving", "", newMessage);
                Assert.False(dlg.ShowCancel);
                ((IProgress<string>)oldMessage).Report("stale");
                ((IProgress<string>)oldTitle).Report("stale");
                Assert.Equal("", dlg.PleaseWaitMessage);
                Assert.Equal("Saving", dlg.PleaseWaitTitle);
                ((IProgress<string>)newMessage).Report("file 1");
                Assert.Equal("file 1", dlg.PleaseWaitMessage);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(saved);
            }
        }
    }
}
