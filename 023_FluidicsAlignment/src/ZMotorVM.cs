using System;
using System.Windows.Input;
using AlignmentApp.Core;
using Prinera.Fluidics;
using static Prinera.Fluidics.Hardware.RobotEnums;
using Lego.Util;
using static Lego.Util.RobotMovement;
using Lego.Widgets;
using Mango.WPFWidgets;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Z Motor control view model.
    /// </summary>
    public class ZMotorVM : BaseViewModel, IConditionalOpenClose
    {
        private ZMotorControlModel m_zMotorControlModel;
        private ICommand m_zMoveCommand;

        /// <summary>
        /// Event to be invoked when the z location value is updated.
        /// </summary>
        public event Action ZChangedEvent;

        /// <summary>
        /// An event notifier for when the z location fails to move
        /// </summary>
        public event Action<Exception> ZMoveError;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="instrument">Reference to the alignment application Instrument</param>
        public ZMotorVM(IConfigurableInstrument instrument)
        {
            ZMotorControlModel = new ZMotorControlModel(instrument);
            ZMoveCommand = new RelayCommand<ZDirection>(MoveZ);
        }

        private ZMotorControlModel ZMotorControlModel
        {
            get => m_zMotorControlModel;
            set => m_zMotorControlModel = value;
        }

        /// <summary>
        /// Command used to bind Left/Right arrows
        /// </summary>
        public ICommand ZMoveCommand
        {
            get => m_zMoveCommand;
            set => m_zMoveCommand = value;
        }

        /// <summary>
        /// Is this able to be closed, always yes. Nothing to protect.
        /// </summary>
        public bool AbleToClose => true;

        /// <summary>
        /// Is this able to be opened? Always yes.
        /// </summary>
        public bool AbleToOpen => true;

        /// <summary>
        /// String that will show the current z location in a WPF string format
        /// </summary>
        public string ZText => string.Format("{0} mm", ZMotorControlModel.GetMotorZPositionInMillimeters());

        /// <summary>
        /// ZMotor Tooltip
        /// </summary>
        public string Tooltip => "Shift: Fast Move, Ctrl: Super-Fast Move";

        /// <summary>
        /// Returns how much of a step should be taken when moving the Z motor.
        /// A larger step is returned while Ctrl is pressed.
        /// </summary>
        private FineMoveStepSize GetStepSize()
        {
            if (IsControlKeyPressed())
                return FineMoveStepSize.Large;
            
            return FineMoveStepSize.Small;
        }

        /// <summary>
        /// Helper method for checking ctrl key presses.
        /// </summary>
        /// <returns>true if either ctrl key is pressed. False otherwise.</returns>
        private bool IsControlKeyPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        #region IConditionalOpenClose

        /// <summary>
        /// Called when visual is shown
        /// </summary>
        public void PrepareToShow()
        {
            //register with messenger
            WeakReferenceMessenger.Default.Register<RobotLocationUpdatedMessage>(this, OnZLocationUpdated);
        }

        /// <summary>
        /// Called when visual is hidden
        /// </summary>
        public void PrepareToHide()
        {
            //unregister from messenger
            WeakReferenceMessenger.Default.Unregister<RobotLocationUpdatedMessage>(this);
        }

        /// <summary>
        /// Public method to update Z Location Motor Text.
        /// </summary>
        public void UpdateZLocationText()
        {
            OnPropertyChanged(nameof(ZText));
        }

        #endregion

        /// <summary>
        /// Method that moves the Z motor one fine step in the given direction
        /// </summary>
        private void MoveZ(ZDirection zDirection)
        {
            try
            {
                // Step size is read from the live keyboard state when the command runs, so holding
                // Ctrl at that moment selects the Quick step and Shift has no effect here.
                ZMotorControlModel.FineMoveZ(ConvertDirection(zDirection), GetStepSize());

                // Text refresh and ZChangedEvent run only after FineMoveZ returns without
                // throwing.
                UpdateZLocationText();
                ZChangedEvent?.Invoke();
            }
            catch (Exception e)
            {
                ZMoveError?.Invoke(e);
            }    
        }
        
        private FineMoveDirection ConvertDirection(ZDirection zDirectionDirection)
        {
            // Up is mapped to FineMoveDirection.Down and every other value to Up, so reversing
            // this mapping changes which way the bound arrow keys drive the motor.
            switch (zDirectionDirection)
            {
                case ZDirection.Up:
                    return FineMoveDirection.Negative;
                default:
                    return FineMoveDirection.Positive;
            }
        }
        
        /// <summary>
        /// Position updates only arrive between PrepareToShow and PrepareToHide; while hidden,
        /// ZText is not refreshed by messages.
        /// </summary>
        private void OnZLocationUpdated(object sender, RobotLocationUpdatedMessage e)
        {
            UpdateZLocationText();
        }
    }
}
