/*
 * Drives the home screen of the alignment app. It shows connection status for a robot, a pump and
 * a peripheral board, connects to the instrument, and switches the hardware configuration between
 * two PhenoCycler layouts. PrepareToShow subscribes to the model's three connection events and
 * PrepareToHide removes them, so the status texts and brushes update only between those two calls.
 * ConnectCommand runs the model's connection under a busy overlay and turns OperationEnable on
 * when it succeeds. ConfigureCommand asks the user to confirm a configuration change, calls the
 * model to switch, and keeps instrumentType, the last accepted choice, in step with the
 * IsPhenoCycler2_0 flag.
 */
using System;
using System.Text;
using Lego.Widgets;
using Mango.WPFWidgets;
using AlignmentApp.Core;
using LocalResources;
using System.Threading.Tasks;
using Lego.Util;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Input;

namespace Fluidics.Alignment
{
    public class PCHomeEditorViewModel : PCAlignmentEditorViewModel
    {
        #region Private variables

        /// <summary>
        /// Every status box starts with the localized not-connected text in red and keeps it until
        /// a model connection event reports otherwise.
        /// </summary>
        private string _RobotText = LocalResourceUtil.GetString("PCAutomationNotConnectedText");
        private Brush _RobotTextColor = Brushes.Red;
        private string _PumpText = LocalResourceUtil.GetString("PCAutomationNotConnectedText");
        private Brush _PumpTextColor = Brushes.Red;
        private string _PeripheralText = LocalResourceUtil.GetString("PCPeripheralBoardNotConnectedText");
        private Brush _PeripheralTextColor = Brushes.Red;

        private bool _IsConnectEnable = true;
        private bool _IsPhenoCycler2_0;
        private bool _OperationEnable = false;
        private bool _ShowLeakDetect;

        private RelayCommand<EditorType> _NavigateToEditorCommand;
        private RelayCommand _AboutCommand;
        private AsyncRelayCommand _ConnectCommand;
        private AsyncRelayCommand<string> _ConfigureCommand;
        private PCHomeEditorModel _model;
        /// <summary>
        /// Holds PHENOCYCLER1_0 or PHENOCYCLER2_0 once PrepareToShow has run and is null before
        /// that. It is the baseline used to undo a change to IsPhenoCycler2_0 when a switch is
        /// declined or fails.
        /// </summary>
        private string instrumentType;
        #endregion

        #region Constructors
        /// <summary>
        /// Builds the commands. ShowLeakDetect is fixed from the layout version here, whereas
        /// IsPhenoCycler2_0 and instrumentType are set only in PrepareToShow.
        /// </summary>
        public PCHomeEditorViewModel(IModalDialogService dialogService, PCHomeEditorModel instrumentModel) : base(dialogService, string.Empty)
        {
            SetInstrumentModel(instrumentModel);
            _IsConnectEnable = true;

            this.AboutCommand = new RelayCommand(AboutNotifyAction);
            this.ConnectCommand = new AsyncRelayCommand(ConnectCommandRelayAsyncFunc);
            this.ConfigureCommand = new AsyncRelayCommand<string>(ConfigureCommandAsyncTask);
            this.NavigateToEditorCommand = new RelayCommand<EditorType>((editor) => GlobalCommands.GoToEditor(editor));

            // Layout version 2 shows the leak detection area, and any other version hides it.
            _ShowLeakDetect = instrumentModel.InstrumentLayoutVersion == 2;
        }
        #endregion

        #region Public Properties
        public RelayCommand<EditorType> NavigateToEditorCommand
        {
            get { return _NavigateToEditorCommand; }
            private set { _NavigateToEditorCommand = value; }
        }

        public RelayCommand AboutCommand
        {
            get { return _AboutCommand; }
            private set { _AboutCommand = value; }
        }

        public AsyncRelayCommand ConnectCommand
        {
            get { return _ConnectCommand; }
            private set { _ConnectCommand = value; }
        }

        public AsyncRelayCommand<string> ConfigureCommand
        {
            get { return _ConfigureCommand; }
            private set { _ConfigureCommand = value; }
        }

        /// <summary>
        /// The home screen never blocks opening or closing.
        /// </summary>
        public override bool AbleToClose
        {
            get
            {
                return true;
            }
        }

        public override bool AbleToOpen
        {
            get
            {
                return true;
            }
        }

        private PCHomeEditorModel Model { get { return _model; } }
        private void SetInstrumentModel(PCHomeEditorModel instrumentModel)
        {
            _model = instrumentModel;
        }

        public bool ConnectEnable
        {
            get { return _IsConnectEnable; }
            set { SetProperty(ref _IsConnectEnable, value); }
        }

        public bool IsPhenoCycler2_0
        {
            get { return _IsPhenoCycler2_0; }
            set { SetProperty(ref _IsPhenoCycler2_0, value); }
        }

        //Automation control box property 
        public string RobotText
        {
            get { return _RobotText; }
            set { SetProperty(ref _RobotText, value); }
        }

        public Brush RobotTextColor
        {
            get { return _RobotTextColor; }
            set { SetProperty(ref _RobotTextColor, value); }
        }
        public string PumpText
        {
            get { return _PumpText; }
            set { SetProperty(ref _PumpText, value); }
        }

        public Brush PumpTextColor
        {
            get { return _PumpTextColor; }
            set { SetProperty(ref _PumpTextColor, value); }
        }
        public string PeripheralText
        {
            get { return _PeripheralText; }
            set { SetProperty(ref _PeripheralText, value); }
        }

        public Brush PeripheralTextColor
        {
            get { return _PeripheralTextColor; }
            set { SetProperty(ref _PeripheralTextColor, value); }
        }

        public bool OperationEnable
        {
            get { return _OperationEnable; }
            set { SetProperty(ref _OperationEnable, value); }
        }

        public bool ShowLeakDetect
        {
            get { return _ShowLeakDetect; }
            set { SetProperty(ref _ShowLeakDetect, value); }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Each call adds another set of handlers, so every call must be paired with PrepareToHide;
        /// otherwise a second subscription would deliver each event twice.
        /// </summary>
        public override void PrepareToShow()
        {
            IsPhenoCycler2_0 = this.Model.InstrumentLayoutVersion == 2;
            // Sets the baseline that ConfigureCommandTask compares against and that
            // SwitchInstrumentTypeBack restores.
            instrumentType = IsPhenoCycler2_0 ? PHENOCYCLER2_0 : PHENOCYCLER1_0;
            this.Model.ConnectedToPumpEvent += ConnectedToPumpEventAction;
            this.Model.ConnectedToRobotEvent += ConnectedToRobotEventAction;
            this.Model.ConnectedToBoardEvent += ConnectedToBoardEventAction;
        }
        //These actions are used to update the connection status on the control panel
        public static Brush CONNECTED_COLOR = Brushes.Green;
        public static Brush DISCONNECTED_COLOR = Brushes.Red;
        public override void PrepareToHide()
        {
            this.Model.ConnectedToPumpEvent -= this.ConnectedToPumpEventAction;
            this.Model.ConnectedToRobotEvent -= this.ConnectedToRobotEventAction;
            this.Model.ConnectedToBoardEvent -= this.ConnectedToBoardEventAction;
        }
        /// <summary>
        /// Example: connected true with Text COM3 and FirmwareVersion 1.2 gives three lines in
        /// green: ESP32, COM Port: COM3 and FW Version: 1.2. A disconnect restores the localized
        /// not-connected text in red.
        /// </summary>
        private void ConnectedToBoardEventAction(bool connected, string Text, string FirmwareVersion)
        {
            if (connected)
            {
                PeripheralText = $"ESP32{Environment.NewLine}COM Port: {Text}{Environment.NewLine}FW Version: {FirmwareVersion}";
                PeripheralTextColor = CONNECTED_COLOR;
            }
            else
            {
                PeripheralText = LocalResourceUtil.GetString("PCPeripheralBoardNotConnectedText");
                PeripheralTextColor = DISCONNECTED_COLOR;
            }
        }
        /// <summary>
        /// Unlike the pump and the board, the robot reports no firmware version, and its status
        /// line is fixed text.
        /// </summary>
        private void ConnectedToRobotEventAction(bool connected, string text)
        {
            if (connected)
            {
                RobotText = $"Robot{Environment.NewLine}{"COM Port:"} {text}{Environment.NewLine}{"STATUS: Ready"}";
                RobotTextColor = CONNECTED_COLOR;
            }
            else
            {
                RobotText = LocalResourceUtil.GetString("PCAutomationNotConnectedText");
                RobotTextColor = DISCONNECTED_COLOR;
            }
        }
        /// <summary>
        /// Same pattern as the board handler, with a Pump heading followed by the port and firmware
        /// lines.
        /// </summary>
        private void ConnectedToPumpEventAction(bool connected, string text, string FirmwareVersion)
        {
            if (connected)
            {
                PumpText = $"Pump{Environment.NewLine}{"COM Port:"} {text}{Environment.NewLine}FW Version: {FirmwareVersion}";
                PumpTextColor = CONNECTED_COLOR;
            }
            else
            {
                PumpText = LocalResourceUtil.GetString("PCAutomationNotConnectedText");
                PumpTextColor = DISCONNECTED_COLOR;
            }
        }
        #endregion
        #region Private methods

        private void AboutNotifyAction()
        {
            About();
        }

        private void About()
        {
            // The using block disposes the dialog once the modal ShowDialog call returns.
            using (var about = new AboutBox())
            {
                about.ShowDialog();
            }
        }

        private Task ConnectCommandRelayAsyncFunc()
        {
            return CheckOperationEnableAsync();
        }

        /// <summary>
        /// Resets the bound flag to match instrumentType, so the on-screen selection goes back to
        /// the last accepted configuration.
        /// </summary>
        private void SwitchInstrumentTypeBack()
        {
            IsPhenoCycler2_0 = this.instrumentType == PHENOCYCLER2_0;
        }
        private Task ConfigureCommandAsyncTask(string instrumentConfigurationString)
        {
            return ConfigureCommandTask(instrumentConfigurationString);
        }

        /// <summary>
        /// Choosing the configuration already recorded does nothing. Otherwise the user confirms,
        /// the model switches, and then either a failure message is shown and the selection
        /// reverted, or the new type is recorded.
        /// </summary>
        private async Task ConfigureCommandTask(string instrumentConfigurationString)
        {
            if (this.instrumentType == instrumentConfigurationString)
            {
                return;
            }
            MessageForUserDto message = null;
            // message and declined are written inside the lambda that RunWithPleaseWait runs and
            // are read after the await. That is why they are locals captured by the closure.
            bool declined = false;
            await BusyOverlayUtils.RunWithPleaseWait(() =>
            {
                // Answering No reverts the flag and leaves instrumentType unchanged; the early
                // return exits only the lambda, so the code after the await still runs.
                if (!DialogService.ShowInfoMessageBoxWithYesNo($"The instrument does not support a hot-swap for configurations. {Environment.NewLine}{Environment.NewLine} Please select Yes to close the application and manually edit the PhenoCyclerFluidicInstrumentConfig.xml {Environment.NewLine}or {Environment.NewLine}{Environment.NewLine} Select No to revert to the currently connected instrument."
                    , "Configuration update needed"))
                {
                    SwitchInstrumentTypeBack();
                    declined = true;
                    return;
                }
                // Maps the two known strings to layout versions 1 and 2; any other string throws
                // ArgumentException.
                switch (instrumentConfigurationString)
                {
                    case PHENOCYCLER1_0:
                        this.Model.SwitchConfiguration(1, out message);
                        break;
                    case PHENOCYCLER2_0:
                        this.Model.SwitchConfiguration(2, out message);
                        break;
                    default:
                        throw new ArgumentException($"the instrument type {instrumentConfigurationString} is not known");
                }
            }, "Please wait!",
                string.Empty);
            // A non-null message means the model reported a problem, so it is shown as a warning
            // and the selection is reverted.
            if (message != null)
            {
                DialogService.ShowWarningMessageBoxWithOK(message.Message, message.Title);
                SwitchInstrumentTypeBack();
            }
            // instrumentType advances only when the user accepted and the model returned no
            // message.
            if (message == null && !declined)
            {
                this.instrumentType = instrumentConfigurationString;
            }

            // Reached after a decline, a failure or a success alike, so listeners reset whatever
            // the outcome.
            WeakReferenceMessenger.Default.Send(new ResetFluidicsInstrumentMessage());
        }
        /// <summary>
        /// Runs Model.ConnectToInstrument under the busy overlay and returns its result. A message
        /// from the model is shown as a warning whether or not the connection succeeded.
        /// </summary>
        private async Task<bool> CheckEnableConfigureAsync()
        {
            bool connected = false;
            MessageForUserDto message = null;
            await BusyOverlayUtils.RunWithPleaseWait(() => { connected = Model.ConnectToInstrument(out message); }, string.Empty, $"Checking {LegoUtil.CODEX_BRAND_NAME}");
            if (message != null)
            {
                DialogService.ShowWarningMessageBoxWithOK(message.Message, message.Title);
            }
            return connected;
        }

        /// <summary>
        /// OperationEnable only ever moves to true here; a failed connect leaves it as it was.
        /// </summary>
        private async Task CheckOperationEnableAsync()
        {
            var IsEnable = await CheckEnableConfigureAsync();

            if (IsEnable)
            {
                OperationEnable = true;
            }
        }

        #endregion

        #region Public Fields
        /// <summary>
        /// The ConfigureCommand parameter is compared against these exact strings, so any other
        /// value makes ConfigureCommandTask throw.
        /// </summary>
        public const string PHENOCYCLER1_0 = "PhenoCycler 1.0 Hardware";
        public const string PHENOCYCLER2_0 = "PhenoCycler 2.0 Hardware";
        internal const string COM_PORT_TEXT = "COM Port:";
        internal const string FW_TEXT = "FW Version:";

        #endregion

    }
}
