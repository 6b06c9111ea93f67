using System;
using System.Threading;
using System.Windows.Input;
using System.Windows.Media;
using Prinera.Fluidics;
using AlignmentApp.Core;
using Mango.WPFWidgets;
using CommunityToolkit.Mvvm.Input;

namespace Fluidics.Alignment
{
    /// <summary>
    /// View model for the door panel. It polls the door state and shows which lock command was sent
    /// last.
    /// </summary>
    public class DoorLockVM : BaseViewModel
    {
        private readonly Timer m_timer;
        private DoorLockModel m_model;
        private string m_doorStatusMessage;
        private string m_unlockButtonText;
        private string m_lockButtonText;
        private Brush m_unlockButtonStatus;
        private Brush m_lockButtonStatus;
        private ICommand m_unlockDoorCommand;
        private ICommand m_lockDoorCommand;

        public DoorLockVM(IConfigurableInstrument instrument)
        {
            Model = new DoorLockModel(instrument);
            UnlockDoorCommand = new RelayCommand(UnlockDoor);
            LockDoorCommand = new RelayCommand(() =>
            {
                Model.LockDoor();
                SetLockStatus(true);
            });
            // Create a timer that will update the door status on UI every one second
            m_timer = new Timer((obj) =>
            {
                // Update door status getting from Instrument Object
                string doorStatus = Model.DoorState == Instrument.DoorState.Open ? "Open" : "Closed";
                // Shows only Open or Closed; any other door state is shown as Closed.
                DoorStatusMessage = $"Door: {doorStatus}";
            });
        }

        private DoorLockModel Model
        {
            get => m_model;
            set => m_model = value;
        }

        public string DoorStatusMessage
        {
            get => m_doorStatusMessage;
            set => SetProperty(ref m_doorStatusMessage, value);
        }
        public string UnlockButtonText
        {
            get => m_unlockButtonText;
            set => SetProperty(ref m_unlockButtonText, value);
        }

        public string LockButtonText
        {
            get => m_lockButtonText;
            set => SetProperty(ref m_lockButtonText, value);
        }
        public Brush UnlockButtonStatus
        {
            get => m_unlockButtonStatus;
            set => SetProperty(ref m_unlockButtonStatus, value);
        }

        public Brush LockButtonStatus
        {
            get => m_lockButtonStatus;
            set => SetProperty(ref m_lockButtonStatus, value);
        }

        public ICommand UnlockDoorCommand
        {
            get => m_unlockDoorCommand;
            private set => m_unlockDoorCommand = value;
        }

        public ICommand LockDoorCommand
        {
            get => m_lockDoorCommand;
            private set => m_lockDoorCommand = value;
        }

        public void PrepareToShow()
        {
            // Initial door status
            LockButtonStatus = Brushes.White;
            UnlockButtonStatus = Brushes.White;
            UnlockButtonText = "Unlock";
            LockButtonText = "Lock";

            // Polls straight away and then every 1000 ms while the panel is visible.
            m_timer.Change(0, 1000);
        }

        public void PrepareToHide()
        {
            m_timer.Change(Timeout.Infinite, 0);
            // Leaving the panel always stops polling and sends an unlock, so the door is never
            // left locked after the panel is hidden.
            UnlockDoor();
        }

        private void UnlockDoor()
        {
            Model.UnlockDoor();
            SetLockStatus(false);
        }

        /// <summary>
        /// The button text and colour show the last command sent, not the door state read back from
        /// the instrument.
        /// </summary>
        private void SetLockStatus(bool isLocked)
        {
            string lockText = isLocked ? "Locked" : "Lock";
            LockButtonText = lockText;

            string unlockText = isLocked ? "Unlock" : "Unlocked";
            UnlockButtonText = unlockText;

            LockButtonStatus = isLocked ? Brushes.IndianRed : Brushes.White;
            UnlockButtonStatus = isLocked ? Brushes.White : Brushes.YellowGreen;
        }
    }
}
