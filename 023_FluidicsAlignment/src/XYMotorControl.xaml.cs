/*
 * A view model that jogs the robot's X and Y stage motors in fine steps and shows their positions,
 * next to a user control that only loads its XAML. A direction command becomes a fine move on one
 * axis, large while Ctrl is held and small otherwise. After a move, the position text is refreshed
 * and XYChangedEvent is raised. Any exception is passed to XYMoveError instead of propagating.
 * Between PrepareToShow and PrepareToHide, robot location messages from the default weak-reference
 * messenger also refresh the text.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using AlignmentApp.Core;
using Prinera.Fluidics;
using Prinera.Fluidics.Hardware;
using Lego.Util;
using static Prinera.Fluidics.Hardware.RobotEnums;
using Lego.Widgets;
using static Lego.Util.RobotMovement;
using CommunityToolkit.Mvvm.Input;
using Mango.WPFWidgets;
using CommunityToolkit.Mvvm.Messaging;
using System.Windows.Input;

namespace Fluidics.Alignment
{
    /// <summary>
    /// Interaction logic for XYMotorControl.xaml
    /// </summary>
    public partial class XYMotorControl : BaseControl
    {
        public XYMotorControl()
        {
            InitializeComponent();
        }
    }

    public class XYMotorVM : BaseViewModel, IConditionalOpenClose
    {
        private XYMotorControlModel m_xyMotorControlModel;

        public XYMotorVM(IConfigurableInstrument instrument)
        {
            SetXYMotorControlModel(new XYMotorControlModel(instrument));

            XYMoveCommand = new RelayCommand<XYDirection>(direction => moveXYMotor(direction));
        }

        private XYMotorControlModel XYMotorControlModel => m_xyMotorControlModel;

        private void SetXYMotorControlModel(XYMotorControlModel value) => m_xyMotorControlModel = value;

        public RelayCommand<XYDirection> XYMoveCommand { get; set; }

        /// <summary>
        /// This is raised only after a successful jog, not when a messenger update refreshes the
        /// text.
        /// </summary>
        public event Action XYChangedEvent;

        /// <summary>
        /// It receives failures from either the move or the text refresh. With no subscriber, the
        /// exception is dropped.
        /// </summary>
        public event Action<Exception> XYMoveError;

        public bool AbleToClose => true;

        public bool AbleToOpen => true;

        private bool IsFastStepRequested()
        {
            // The keyboard state is read when the move runs, and either Ctrl key counts.
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        /// <summary>
        /// Because this method shares its name with the enum type, the return values are qualified
        /// with RobotEnums.
        /// </summary>
        private FineMoveStepSize FineMoveStepSize()
        {
            if (!IsFastStepRequested())
            {
                return RobotEnums.FineMoveStepSize.Small;
            }
            return RobotEnums.FineMoveStepSize.Large;
        }

        /// <summary>
        /// The position is read from the model each time the property is read. Bindings only update
        /// when UpdateXYLocationText raises PropertyChanged.
        /// </summary>
        public string XText => $"X: {XYMotorControlModel.GetMotorXPositionInMillimeters()} mm";

        public string YText => $"Y: {XYMotorControlModel.GetMotorYPositionInMillimeters()} mm";

        public string Tooltip => "Use the arrow keys to move. Hold Ctrl for fast movements.";

        public void PrepareToShow()
        {
            // The messenger throws if the same recipient registers for this message type twice.
            // Each PrepareToShow therefore has to be followed by PrepareToHide before it is called
            // again.
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Register<RobotLocationUpdatedMessage>(WeakReferenceMessenger.Default, this, XYLocationChanged);
        }

        public void PrepareToHide()
        {
            CommunityToolkit.Mvvm.Messaging.IMessengerExtensions.Unregister<RobotLocationUpdatedMessage>(WeakReferenceMessenger.Default, this);
        }

        public void UpdateXYLocationText()
        {
            OnPropertyChanged(nameof(XText));
            OnPropertyChanged(nameof(YText));
        }

        /// <summary>
        /// For example, Left with Ctrl held moves Y a large step in the negative direction, and Up
        /// moves X a small step in the positive direction.
        /// </summary>
        private void moveXYMotor(XYDirection direction)
        {
            try
            {
                // Right and Left drive the Y motor, and every other direction
                // drives the X motor. Screen left/right therefore maps to stage Y.
                if ((direction == XYDirection.Right) || (direction == XYDirection.Left))
                {
                    XYMotorControlModel.FineMoveY(FineMoveDirection(direction), FineMoveStepSize());
                }
                else
                {
                    XYMotorControlModel.FineMoveX(FineMoveDirection(direction), FineMoveStepSize());
                }

                // The move call has returned before the text is refreshed, so the refresh reads
                // the new position.
                UpdateXYLocationText();

                XYChangedEvent?.Invoke();
            }
            catch (Exception error)
            {
                XYMoveError?.Invoke(error);
            }
        }

        /// <summary>
        /// Right and Up are positive, and every other direction, such as Left or Down, is negative.
        /// </summary>
        private FineMoveDirection FineMoveDirection(XYDirection direction)
        {
            if (direction == XYDirection.Right || direction == XYDirection.Up)
            {
                return RobotEnums.FineMoveDirection.Positive;
            }

            return RobotEnums.FineMoveDirection.Negative;
        }

        /// <summary>
        /// The message content is ignored, and positions are re-read from the model.
        /// </summary>
        private void XYLocationChanged(object _, RobotLocationUpdatedMessage __)
        {
            UpdateXYLocationText();
        }
    }
}
