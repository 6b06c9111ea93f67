using System.Threading;
using AlignmentApp.Core;
using Lego.Widgets;
using Mango.WPFWidgets;

namespace Fluidics.Alignment
{
    /// <summary>
    /// The pressure check screen: the wizard's start step shows the pass limits; moving on to the
    /// completion step homes the instrument and switches the vacuum pump on, then the pump-line and
    /// return-line vacuum are read once a second and judged against the limits until the screen
    /// closes, which switches the vacuum off and shuts the instrument down.
    /// </summary>
    public class PressureCheckVM : PCAlignmentEditorViewModel
    {
        private readonly PressureCheckModel m_model;
        private readonly Timer m_pollTimer;
        private bool m_vacuumOn;

        public PressureCheckVM(IModalDialogService modalDialogService, PressureCheckModel model)
            : base(modalDialogService, "Pressure Check")
        {
            m_model = model;
            WizardVM = new BaseWizardVM(new PressureCheckWizardModel());
            SubViewModels.Add(WizardVM);
            m_pollTimer = new Timer(_ => ReadPressure());
        }

        public double PumpLinePressure => m_model.PumpLinePressure;

        public double ReturnLinePressure => m_model.ReturnLinePressure;

        /// <summary>Pass or fail text of the last reading; empty until the check has started.</summary>
        public string PressureStateMessage => m_vacuumOn ? m_model.PressureStateMessage : string.Empty;

        public bool IsChecking => m_vacuumOn;

        private PressureCheckWizardModel.ProgressState State => (PressureCheckWizardModel.ProgressState)WizardVM.Status;

        public override void PrepareToHide()
        {
            base.PrepareToHide();
            StopCheck();
        }

        protected override async void OnWizardStepChanged()
        {
            if (State == PressureCheckWizardModel.ProgressState.Completed && !m_vacuumOn)
            {
                await BusyOverlayUtils.RunWithPleaseWait(StartCheck, "Pressure Check", "Starting the vacuum pump...");
            }
        }

        /// <summary>Homes the instrument, switches the vacuum on, takes a first reading and keeps reading every second.</summary>
        internal void StartCheck()
        {
            m_model.PrepareVacuum();
            m_vacuumOn = true;
            ReadPressure();
            m_pollTimer.Change(1000, 1000);
        }

        /// <summary>Stops reading and switches the vacuum off (which shuts the instrument down), if the check had started.</summary>
        internal void StopCheck()
        {
            m_pollTimer.Change(Timeout.Infinite, Timeout.Infinite);
            if (m_vacuumOn)
            {
                m_vacuumOn = false;
                m_model.DisableVacuum();
                OnPropertyChanged(nameof(IsChecking));
                OnPropertyChanged(nameof(PressureStateMessage));
            }
        }

        private void ReadPressure()
        {
            if (!m_vacuumOn)
            {
                return;
            }
            m_model.UpdatePressureReading();
            OnPropertyChanged(nameof(PumpLinePressure));
            OnPropertyChanged(nameof(ReturnLinePressure));
            OnPropertyChanged(nameof(PressureStateMessage));
            OnPropertyChanged(nameof(IsChecking));
        }
    }
}
