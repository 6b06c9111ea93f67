/*
 * Links a BusyOverlayViewModel data context to its dialog view model. It sets a 1000 ms busy delay
 * and watches IsBusy, handing the current workload to BusyContentDlgVm while busy and clearing it
 * afterwards.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Mango.WPFWidgets
{
    /// <summary>
    /// Interaction logic for BusyOverlay.xaml
    /// </summary>
    public partial class BusyOverlay : UserControl
    {
        public BusyOverlay()
        {
            InitializeComponent();
            this.DataContextChanged += BusyOverlayControl_DataContextChanged;
        }

        private void BusyOverlayControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                BusyOverlayViewModel mod = e.NewValue as BusyOverlayViewModel;
                // The delay is awaited together with the background work, so each busy period
                // lasts at least one second.
                mod.SetBusyDelay(1000);
                mod.PropertyChanged += Mod_PropertyChanged;
            }
            else
            {
                (e.OldValue as BusyOverlayViewModel).PropertyChanged -= Mod_PropertyChanged;
            }
        }

        private void Mod_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            BusyOverlayViewModel mod = (BusyOverlayViewModel)sender;
            if (e.PropertyName == nameof(BusyOverlayViewModel.IsBusy))
            {
                // Passing null when not busy detaches the dialog from the finished workload's
                // progress reporters.
                mod.BusyContentDlgVm.Workload = mod.IsBusy ? mod.WorkLoad : null;
            }
        }
    }
}
