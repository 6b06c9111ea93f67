/*
 * Drives a step-by-step wizard that teaches a fluidics robot the A1, A12, H1 and H12 well-plate
 * points, a waste port and several reservoir positions, then lets the user save and test them. The
 * wizard's Status, read as a ProgressState, decides what each step does. HandleManualInput moves
 * the robot near the next target, the user jogs it with the motor widget, and DoRecordLocation
 * stores the current robot position into the model. Nearly all bindable state lives in
 * FluidicsCalibrationModel and is reached through pass-through properties. PrepareToShow
 * initializes the robot and attaches the event handlers, and PrepareToHide removes them before
 * homing and shutting the robot down.
 */
using Prinera.Fluidics;
using AlignmentApp.Core;
using Autofac;
using FenteRia;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Mango.WPFWidgets;
using Lego.Widgets;
using Lego.Util;
using System;
using System.Threading.Tasks;

namespace Fluidics.Alignment
{
	public class FluidicsCalibrationVM : PCAlignmentEditorViewModel
	{
		/// <summary>
		/// Passed as the first text argument to the busy overlay when rehoming and when running
		/// tests; the move-to-location overlays pass a formatted location name there instead.
		/// </summary>
		private readonly String _busyOverlayApplicationName = "FluidicsAlignment";
		/// <summary>
		/// Set when the user declines a reservoir position prompt, so AbleToClose returns true
		/// without the data-loss warning; PrepareToShow clears it each time the editor is shown.
		/// </summary>
		private bool mCancelled;

		/// <summary>
		/// Model is assigned before WizardVM is built, because the wizard model is created from
		/// Model.LayoutVersion.
		/// </summary>
		public FluidicsCalibrationVM(IModalDialogService dialogService, FluidicsMotorWidgetVM fluidicsMotorWidgetVM, FluidicsCalibrationModel model)
		: base(dialogService, ConstEditorType.FluidicsCalibrationEditorSaveLocationString)
		{
			Model = model;
			WizardVM = new BaseWizardVM(new FluidicsCalibrationWizardModel(Model.LayoutVersion));
			FluidicsMotorWidgetVM = fluidicsMotorWidgetVM;

			SubViewModels.Add(WizardVM);
			SubViewModels.Add(FluidicsMotorWidgetVM);

			// TestCommand is asynchronous because the test runs behind a busy overlay; the other
			// two commands run synchronously when invoked.
			RecordLocationCommand = new RelayCommand(DoRecordLocation);
			TestCommand = new AsyncRelayCommand(DoTest);
			SaveWellPlateLocationsCommand = new RelayCommand(DoSaveWellPlateLocations);
		}

		public RelayCommand RecordLocationCommand { get; private set; }
		public AsyncRelayCommand TestCommand { get; private set; }
		public RelayCommand SaveWellPlateLocationsCommand { get; private set; }

		/// <summary>
		/// Holds the calibration data and the UI flags; the bindable properties below read from it
		/// and write into it rather than keeping their own fields.
		/// </summary>
		private FluidicsCalibrationModel Model { get; set; }

		//for testing purposes
		internal PointD_3D WellPlateA1Point3DForTest { get { return Model.WellPlateA1Point3D; } set { Model.WellPlateA1Point3D = value; } }
		internal PointD_3D WellPlateA12Point3DForTest { get { return Model.WellPlateA12Point3D; } set { Model.WellPlateA12Point3D = value; } }
		internal PointD_3D WellPlateH1Point3DForTest { get { return Model.WellPlateH1Point3D; } set { Model.WellPlateH1Point3D = value; } }
		internal PointD_3D WellPlateH12Point3DForTest { get { return Model.WellPlateH12Point3D; } set { Model.WellPlateH12Point3D = value; } }

		/// <summary>
		/// The checks run in order. At Beginning, closing is allowed. At Completed, it is allowed
		/// only when nothing is dirty. After a declined reservoir prompt, it is allowed. Otherwise
		/// the user's answer to the unsaved-data warning decides.
		/// </summary>
		public override bool AbleToClose
		{
			get
			{
				if (State == FluidicsCalibrationWizardModel.ProgressState.Beginning)
					return true;

				if (State == FluidicsCalibrationWizardModel.ProgressState.Completed && !IsDirty)
					return true;

				if (mCancelled)
					return true;

				return DialogService.ShowWarningMessageBoxWithOKCancel(
					Properties.Resources.Unsaved_Data_Loss_Warning,
					Properties.Resources.Unsaved_Data_Loss);
			}
		}

		/// <summary>
		/// Returns the answer from the keep-clear dialog, so a false answer yields false here.
		/// </summary>
		public override bool AbleToOpen
		{
			get
			{
				return ShowKeepClearDialog();
			}
		}

		public FluidicsMotorWidgetVM FluidicsMotorWidgetVM
		{
			get { return _fluidicsMotorWidgetVM; }
			set { SetProperty(ref _fluidicsMotorWidgetVM, value); }
		}
		private FluidicsMotorWidgetVM _fluidicsMotorWidgetVM;

		/// <summary>
		/// Like the pass-through properties after it, the value is stored in Model: SetProperty
		/// gets the current model value, the new value, the model and a setter callback, so the
		/// write lands in Model.
		/// </summary>
		public string CalibrationLocation
		{
			get { return Model.CalibrationLocation; }
			set
			{
				SetProperty(Model.CalibrationLocation, value,
					Model, (model, s) => model.CalibrationLocation = s);
			}
		}

		public string LocationRecordSaveMessage
		{
			get { return Model.LocationRecordSaveMessage; }
			set
			{
				SetProperty(Model.LocationRecordSaveMessage, value,
					Model, (model, s) => model.LocationRecordSaveMessage = s);
			}
		}

		public bool ShowLocationRecordSaveLabel
		{
			get { return Model.ShowLocationRecordSaveLabel; }
			set
			{
				SetProperty(Model.ShowLocationRecordSaveLabel, value,
					Model, (model, b) => model.ShowLocationRecordSaveLabel = b);
			}
		}

		public string TestButtonText
		{
			get { return Model.TestButtonText; }
			set
			{
				SetProperty(Model.TestButtonText, value,
					Model, (model, s) => model.TestButtonText = s);
			}
		}

		public bool ShowTestButton
		{
			get { return Model.ShowTestButton; }
			set
			{
				SetProperty(Model.ShowTestButton, value,
					Model, (model, b) => model.ShowTestButton = b);
			}
		}

		public bool ShowSaveWellPlateButton
		{
			get { return Model.ShowSaveWellPlateButton; }
			set
			{
				SetProperty(Model.ShowSaveWellPlateButton, value,
					Model, (model, b) => model.ShowSaveWellPlateButton = b);
			}
		}

		public bool UnsavedWellLocations
		{
			get { return Model.UnsavedWellLocations; }
			set
			{
				SetProperty(Model.UnsavedWellLocations, value,
					Model, (model, b) => model.UnsavedWellLocations = b);
			}
		}

		/// <summary>
		/// Besides storing the flag in Model, the setter always copies the value to the motor
		/// widget's IsShown, even when it did not change.
		/// </summary>
		public bool ShowMotorControl
		{
			get { return Model.ShowMotorControl; }
			set
			{
				SetProperty(Model.ShowMotorControl, value,
					Model, (model, b) => model.ShowMotorControl = b);
				FluidicsMotorWidgetVM.IsShown = value;
			}
		}

		/// <summary>
		/// Set to true when the robot is jogged after the last recorded position; checked when
		/// closing and before leaving a well-plate step.
		/// </summary>
		public bool IsDirty
		{
			get { return Model.IsDirty; }
			set
			{
				SetProperty(Model.IsDirty, value,
					Model, (model, b) => model.IsDirty = b);
			}
		}

		/// <summary>
		/// WizardVM.Status is cast straight to ProgressState, so the wizard model's status values
		/// must line up with that enum.
		/// </summary>
		public FluidicsCalibrationWizardModel.ProgressState State { get { return (FluidicsCalibrationWizardModel.ProgressState)(WizardVM.Status); } }

		/// <summary>
		/// InitializeRobotOnly runs before the handlers are attached. Every subscription here has a
		/// matching removal in PrepareToHide, so a new handler needs both sides.
		/// </summary>
		public override void PrepareToShow()
		{
			base.PrepareToShow();
			mCancelled = false;

			Model.InitializeRobotOnly();
			Model.RobotLocationChangedEvent += HandleRobotLocationChanged;
			FluidicsMotorWidgetVM.XYMotorVM.XYChangedEvent += HandleLocationChanged;
			FluidicsMotorWidgetVM.ZMotorVM.ZChangedEvent += HandleLocationChanged;
			FluidicsMotorWidgetVM.XYMotorVM.XYMoveError += HandleMoveError;
			FluidicsMotorWidgetVM.ZMotorVM.ZMoveError += HandleMoveError;
			Model.ShowYesNoDialogEvent += _showYesNoDialog;
			Model.ShowOKDialogEvent += _showOKDialog;
			Model.ShowOKWarningDialogEvent += _showOkWarningDialog;
		}

		private void HandleRobotLocationChanged()
		{
			// Broadcasts through the weak-reference messenger, so listeners learn that the robot
			// moved without holding a reference to this view model.
			WeakReferenceMessenger.Default.Send(new RobotLocationUpdatedMessage());
		}

		/// <summary>
		/// Handlers are removed first, then the robot is homed, and Shutdown is the last call.
		/// </summary>
		public override void PrepareToHide()
		{
			base.PrepareToHide();
			Model.ShowOKWarningDialogEvent -= _showOkWarningDialog;
			Model.ShowOKDialogEvent -= _showOKDialog;
			Model.ShowYesNoDialogEvent -= _showYesNoDialog;
			Model.RobotLocationChangedEvent -= HandleRobotLocationChanged;
			FluidicsMotorWidgetVM.XYMotorVM.XYChangedEvent -= HandleLocationChanged;
			FluidicsMotorWidgetVM.ZMotorVM.ZChangedEvent -= HandleLocationChanged;
			FluidicsMotorWidgetVM.XYMotorVM.XYMoveError -= HandleMoveError;
			FluidicsMotorWidgetVM.ZMotorVM.ZMoveError -= HandleMoveError;
			Model.MoveToHome();
			Model.Shutdown();
		}

		/// <summary>
		/// Every automatic move in a step goes through here, so the keep-clear confirmation comes
		/// before the robot moves.
		/// </summary>
		void MoveToLocation(DeckLocation location, int temporaryZLocation)
		{
			WaitForKeepClear();
			Model.MoveTo(location, temporaryZLocation);
		}

		/// <summary>
		/// Shows the keep-clear dialog again and again until it returns true, so confirming is the
		/// only way out. When Application.Current is null, the loop is skipped and no dialog
		/// appears.
		/// </summary>
		private void WaitForKeepClear()
		{
			bool confirmed = System.Windows.Application.Current == null;
			while (!confirmed)
				confirmed = ShowKeepClearDialog();
		}

		//return true if yes, return false if no
		bool AskUserHeightMessage(Well location)
		{
			// On yes, the robot moves to the given location at the A1 well's height minus 5000,
			// whichever reservoir is passed. On no, the user is told the robot is returning home,
			// the robot is homed, and mCancelled is set.
			bool findLocationResponse = DialogService.ShowInfoMessageBoxWithYesNo(Properties.Resources.PositioningError,
				Properties.Resources.PositioningErrorMessage);
			if (findLocationResponse)
			{
				Model.MoveTo(location, Model.GetHeight(Model.WellPlateA1) - 5000);
				return findLocationResponse;
			}
			else
			{
				DialogService.ShowWarningMessageBoxWithOK(Properties.Resources.TeachingError,
					Properties.Resources.FluidicsCalibrationEditor_ReturningHomeMessage);
				Model.MoveToHome();
				mCancelled = true;

				return findLocationResponse;
			}
		}

		/// <summary>
		/// Runs before the wizard switches steps. Leaving A1, A12, H1 or H12 with unrecorded
		/// jogging first offers to record it. That recording sets UnsavedWellLocations, so the
		/// forward-from-H12 check that follows sees it. Answering yes to the save-location prompt
		/// cancels the switch, and the wizard stays on its current step.
		/// </summary>
		protected override void OnWizardPreStepChanged()
		{
			if (IsDirty)
			{
				if (State == FluidicsCalibrationWizardModel.ProgressState.A1 ||
					State == FluidicsCalibrationWizardModel.ProgressState.A12 ||
					State == FluidicsCalibrationWizardModel.ProgressState.H1 ||
					State == FluidicsCalibrationWizardModel.ProgressState.H12)
				{
					AskUserSaveEditsMessage();
				}
			}

			if (TryShowSaveLocationWarningMessage())
			{
				string unsavedEditsWarningMessage = Properties.Resources.UnsavedSaveLocationWarning;
				string modalMessage = Properties.Resources.SaveLocationConfirmation;
				if (DialogService.ShowInfoMessageBoxWithYesNo(modalMessage, unsavedEditsWarningMessage))
				{
					WizardVM.CancelStepSwitch();
				}
			}
		}

		/// <summary>
		/// Only a forward move out of H12 is checked, and then the result is UnsavedWellLocations;
		/// for example, recording H12 without pressing save gives true.
		/// </summary>
		private bool TryShowSaveLocationWarningMessage()
		{
			if (WizardVM.ForwardProgress && State == FluidicsCalibrationWizardModel.ProgressState.H12)
				return UnsavedWellLocations;

			return false;
		}

		/// <summary>
		/// Next is enabled again on every step change, which undoes a disable left by a failed
		/// well-plate save. Stepping back to Beginning asks for keep-clear confirmation and rehomes
		/// the robot before the step's setup runs. In this async void override, only
		/// ArgumentException is handled; it is logged and shown, and the dialog's answer is not
		/// used.
		/// </summary>
		protected override async void OnWizardStepChanged()
		{
			try
			{
				WizardVM.AllowNextButton = true;

				if (!WizardVM.ForwardProgress)
				{
					if (State == FluidicsCalibrationWizardModel.ProgressState.Beginning)
						await ShowDialogToKeepClear();
				}

				await HandleManualInput();
			}
			catch (ArgumentException exc)
			{
				Log.TraceError(exc.Message, exc);
				DialogService.ShowWarningMessageBoxWithOKCancel(exc.Message, Properties.Resources.FluidicsCalibrationEditor_RequestError);
			}
		}

		/// <summary>
		/// The keep-clear confirmation is gathered before the overlay appears; then RehomeRobot
		/// runs under the busy overlay.
		/// </summary>
		private async Task ShowDialogToKeepClear()
		{
			WaitForKeepClear();

			await BusyOverlayUtils.RunWithPleaseWait(() => Model.RehomeRobot(),
				_busyOverlayApplicationName, string.Empty, Properties.Resources.MovingToLocation);
		}

		/// <summary>
		/// Resets the shared UI flags, clears IsDirty and fills in the labels for the new State.
		/// The switch then turns on what each step needs and moves the robot.
		/// </summary>
		async Task HandleManualInput()
		{
			ShowTestButton = false;
			ShowMotorControl = true;
			ShowLocationRecordSaveLabel = false;
			ShowSaveWellPlateButton = false;
			IsDirty = false;
			CalibrationLocation = Model.GetCalibrationLocationString(State);
			TestButtonText = Model.GetTestLocationString(State);
			Log.TraceInformation(String.Format("Progress state: {0}", State));

			switch (State)
			{
				case FluidicsCalibrationWizardModel.ProgressState.Beginning:
					// Beginning makes no move and clears UnsavedWellLocations, so returning to the
					// start drops the pending save warning.
					ShowMotorControl = false;
					UnsavedWellLocations = false;
					break;
				case FluidicsCalibrationWizardModel.ProgressState.A1:
					{
						// The target z is the well's height minus 15000; for example, a height of
						// 40000 sends the robot to z 25000.
						await BusyOverlayUtils.RunWithPleaseWait(() => MoveToLocation(Model.WellPlateA1, Model.GetHeight(Model.WellPlateA1) - 15000),
							String.Format(Properties.Resources.MovingToNamedLocation, Model.WellPlateA1.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.A12:
					{
						await BusyOverlayUtils.RunWithPleaseWait(() => MoveToLocation(Model.WellPlateA12, Model.GetHeight(Model.WellPlateA12) - 15000),
							String.Format(Properties.Resources.MovingToNamedLocation, Model.WellPlateA12.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.H1:
					{
						await BusyOverlayUtils.RunWithPleaseWait(() => MoveToLocation(Model.WellPlateH1, Model.GetHeight(Model.WellPlateH1) - 15000),
							string.Format(Properties.Resources.MovingToNamedLocation, Model.WellPlateH1.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.H12:
					{
						// H12 is the last well-plate step, and it alone among them shows the test
						// and save buttons.
						ShowTestButton = true;
						ShowSaveWellPlateButton = true;
						await BusyOverlayUtils.RunWithPleaseWait(() => MoveToLocation(Model.WellPlateH12, Model.GetHeight(Model.WellPlateH12) - 15000),
							String.Format(Properties.Resources.MovingToNamedLocation, Model.WellPlateH12.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.WastePort:
					{
						ShowTestButton = true;
						// The waste port move uses the A1 well's height minus 5000, not a height
						// of its own.
						await BusyOverlayUtils.RunWithPleaseWait(() => MoveToLocation(Model.WastePort, Model.GetHeight(Model.WellPlateA1) - 5000),
							String.Format(Properties.Resources.MovingToNamedLocation, Model.WastePort.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.Reservoir1L:
					{
						ShowTestButton = true;
						// Set inside the overlay's action and read after the overlay finishes. The
						// robot first goes to SafeZRobotHeight, then the user confirms the
						// position. A no answer has already homed the robot and set mCancelled,
						// and DoCleanUp then switches to the Home editor.
						Boolean locationConfirmed = false;
						await BusyOverlayUtils.RunWithPleaseWait(() =>
						{
							MoveToLocation(Model.LeftReservoirB1, Model.SafeZRobotHeight);
							locationConfirmed = AskUserHeightMessage(Model.LeftReservoirB1);
						},
						String.Format(Properties.Resources.MovingToNamedLocation, Model.LeftReservoirB1.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						if (locationConfirmed)
							break;
						DoCleanUp();
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.Reservoir2L:
					{
						// Same flow as Reservoir1L, using LeftReservoirB2.
						ShowTestButton = true;
						Boolean locationConfirmed = false;
						await BusyOverlayUtils.RunWithPleaseWait(() =>
						{
							MoveToLocation(Model.LeftReservoirB2, Model.SafeZRobotHeight);
							locationConfirmed = AskUserHeightMessage(Model.LeftReservoirB2);
						},
						String.Format(Properties.Resources.MovingToNamedLocation, Model.LeftReservoirB2.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						if (locationConfirmed)
							break;
						DoCleanUp();
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.Reservoir4L:
					{
						// Same flow as Reservoir1L, using LeftReservoirB4.
						ShowTestButton = true;
						Boolean locationConfirmed = false;
						await BusyOverlayUtils.RunWithPleaseWait(() =>
						{
							MoveToLocation(Model.LeftReservoirB4, Model.SafeZRobotHeight);
							locationConfirmed = AskUserHeightMessage(Model.LeftReservoirB4);
						},
						String.Format(Properties.Resources.MovingToNamedLocation, Model.LeftReservoirB4.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						if (locationConfirmed)
							break;
						DoCleanUp();
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.Reservoir1R:
					{
						// Same flow as Reservoir1L, using RightReservoirB1.
						ShowTestButton = true;
						Boolean locationConfirmed = false;
						await BusyOverlayUtils.RunWithPleaseWait(() =>
						{
							MoveToLocation(Model.RightReservoirB1, Model.SafeZRobotHeight);
							locationConfirmed = AskUserHeightMessage(Model.RightReservoirB1);
						},
						String.Format(Properties.Resources.MovingToNamedLocation, Model.RightReservoirB1.DisplayName), string.Empty, Properties.Resources.MovingToLocation);
						if (locationConfirmed)
							break;
						DoCleanUp();
						break;
					}
				case FluidicsCalibrationWizardModel.ProgressState.Completed:
					{
						// The final step hides the motor controls and switches to the Home editor
						// straight away.
						ShowMotorControl = false;
						DoCleanUp();
						break;
					}
			}
		}

		/// <summary>
		/// Attached to both the XY and Z change events of the motor widget in PrepareToShow.
		/// </summary>
		private void HandleLocationChanged()
		{
			// If the user had already taught a location and then moved the needle, mark the location dirty
			ShowLocationRecordSaveLabel = false;
			IsDirty = true;
		}

		/// <summary>
		/// Shared by the XY and Z move-error events; it logs the error and shows the message, and
		/// the OK/Cancel answer is not used.
		/// </summary>
		private void HandleMoveError(Exception ex)
		{
			Log.TraceError(ex.Message, ex);
			DialogService.ShowWarningMessageBoxWithOKCancel(ex.Message, Properties.Resources.FluidicsCalibrationEditor_RequestError);
		}

		private void DoRecordLocation()
		{
			// Well-plate points get 10200 added to Z before the bound check and storage; for
			// example, a reading of 5000 is stored as 15200, so a reading close to the limit can
			// be refused. The waste port and reservoir steps use the reading as it is.
			PointD_3D position = Model.GetRobotPosition();
			//identify current cursor position, move up to the appropriate z coord and mark that 
			switch (State)
			{
				case (FluidicsCalibrationWizardModel.ProgressState.A1):
					{
						position += new SizeD_3D(0.0, 0.0, 10200.0);
						// When the position is refused, the method returns early and leaves the
						// save label, IsDirty and UnsavedWellLocations as they were.
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						Model.WellPlateA1Point3D = position;
						LocationRecordSaveMessage = Properties.Resources.UnsavedLocations;
						UnsavedWellLocations = true;
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.H1):
					{
						position += new SizeD_3D(0.0, 0.0, 10200.0);
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						Model.WellPlateH1Point3D = position;
						LocationRecordSaveMessage = Properties.Resources.UnsavedLocations;
						UnsavedWellLocations = true;
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.A12):
					{
						position += new SizeD_3D(0.0, 0.0, 10200.0);
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						Model.WellPlateA12Point3D = position;
						LocationRecordSaveMessage = Properties.Resources.UnsavedLocations;
						UnsavedWellLocations = true;
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.H12):
					{
						position += new SizeD_3D(0.0, 0.0, 10200.0);
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						Model.WellPlateH12Point3D = position;
						LocationRecordSaveMessage = Properties.Resources.UnsavedLocations;
						UnsavedWellLocations = true;
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.WastePort):
					{
						// The non-well steps hand the position straight to the model and show a
						// saved message without setting UnsavedWellLocations.
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						Model.SetWastePortLocation(position);
						LocationRecordSaveMessage = Properties.Resources.WastePortLocationSaved;
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Reservoir1L):
					{
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						// Left reservoir indices: 1L passes 0, 2L passes 1 and 4L passes 3; no
						// step passes 2.
						Model.SetLeftReservoirLocations(0, position);
						LocationRecordSaveMessage = Properties.Resources.ReservoirLocationSaved;
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Reservoir2L):
					{
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						Model.SetLeftReservoirLocations(1, position);
						LocationRecordSaveMessage = Properties.Resources.ReservoirLocationSaved;
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Reservoir4L):
					{
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						Model.SetLeftReservoirLocations(3, position);
						LocationRecordSaveMessage = Properties.Resources.ReservoirLocationSaved;
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Reservoir1R):
					{
						if (DoesMovementExceedZMaxTravel(position.Z)) { return; }
						Model.SetRightReservoirLocations(position);
						LocationRecordSaveMessage = Properties.Resources.ReservoirLocationSaved;
						break;
					}
				// Completed and any unlisted state throw, so the record command must not be usable
				// in those states.
				case (FluidicsCalibrationWizardModel.ProgressState.Completed):
				default:
					{
						throw new NotImplementedException(String.Format(Properties.Resources.FluidicsCalibrationEditor_UnknownProgressState, State));
					}
			}
			// Reached only after a successful record: it shows the message label and clears
			// IsDirty, so step changes and closing no longer warn.
			ShowLocationRecordSaveLabel = true;
			IsDirty = false;
		}

		/// <summary>
		/// On an out-of-bounds Z, shows the error with RobotZMaxTravel appended and returns true,
		/// so the caller skips recording.
		/// </summary>
		private bool DoesMovementExceedZMaxTravel(double z)
		{
			if (Model.IsZBeyondMaxTravel(z))
			{
				String errorMessage = Properties.Resources.CantRecordLocationOutsideMovementBound + String.Format(Properties.Resources.RobotZMaxTravel, Model.RobotZMaxTravel);
				DialogService.ShowWarningMessageBoxWithOK(errorMessage, Properties.Resources.PositionError);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Validation runs before saving. A Plate96LocatorException saves nothing and disables Next
		/// until a later save succeeds or a step change enables it again. A
		/// WellPlateWarningException still saves and goes on, showing only the warning. Any other
		/// exception leaves every flag as it was. The order of the catches matters, because
		/// Exception would otherwise take the two specific types.
		/// </summary>
		void DoSaveWellPlateLocations()
		{
			try
			{
				Model.ValidateWellPlateLocations();
				Model.SaveWellPlateLocations();
				LocationRecordSaveMessage = Properties.Resources.ReservoirLocationSaved;
				ShowLocationRecordSaveLabel = true;
				IsDirty = false;
				UnsavedWellLocations = false;
				WizardVM.AllowNextButton = true;
			}
			catch (Plate96LocatorException exc)
			{
				Log.TraceError(Properties.Resources.CalibrationFailedErrorMessage, exc);
				DialogService.ShowWarningMessageBoxWithOK(exc.Message, Properties.Resources.PositionError);
				WizardVM.AllowNextButton = false;
			}
			catch (WellPlateWarningException exc)
			{
				// When validation raised the warning, the save in the try block never ran, so it
				// is done here.
				Model.SaveWellPlateLocations();
				UnsavedWellLocations = false;
				Log.TraceWarning(Properties.Resources.CalibrationFailedErrorMessage, exc);
				DialogService.ShowWarningMessageBoxWithOK(exc.Message, Properties.Resources.PositionWarning);
				LocationRecordSaveMessage = Properties.Resources.ReservoirLocationSaved;
				ShowLocationRecordSaveLabel = true;
				IsDirty = false;
				WizardVM.AllowNextButton = true;

			}
			catch (Exception exc)
			{
				Log.TraceError(Properties.Resources.CalibrationFailedErrorMessage, exc);
				String errorMessage = Properties.Resources.CalibrationFailedErrorMessage + exc.Message;
				DialogService.ShowWarningMessageBoxWithOK(errorMessage, Properties.Resources.FluidicsCalibrationEditor_RequestError);
			}
		}

		/// <summary>
		/// Switches to the Home editor through GlobalCommands; used after a declined reservoir
		/// position and at Completed.
		/// </summary>
		void DoCleanUp()
		{
			GlobalCommands.GoToEditor(EditorType.Home);
		}

		/// <summary>
		/// Bound to TestCommand; the test itself runs under the busy overlay.
		/// </summary>
		private Task DoTest()
		{
			return RunWithPleaseWait();
		}

		/// <summary>
		/// Any failure, including NotImplementedException for a state that has no test, is logged
		/// and shown with a generic message; the exception text goes only to the log.
		/// </summary>
		private async Task RunWithPleaseWait()
		{
			try
			{
				await BusyOverlayUtils.RunWithPleaseWait(() => RunTestOperation(),
					_busyOverlayApplicationName, string.Empty, Properties.Resources.MovingToLocation);
			}
			catch (Exception exc)
			{
				String errorMessage = Properties.Resources.CalibrationFailedErrorMessage;
				Log.TraceError(errorMessage, exc);
				DialogService.ShowWarningMessageBoxWithOK(errorMessage, Properties.Resources.FluidicsCalibrationEditor_TestStatus);
			}
		}

		/// <summary>
		/// These three dialog helpers serve Model's dialog events, so the model can ask questions
		/// through this view model's DialogService; this one returns the yes/no answer to the
		/// model.
		/// </summary>
		private bool _showYesNoDialog(string message, string title)
		{
			return DialogService.ShowInfoMessageBoxWithYesNo(message, title);
		}

		private void _showOKDialog(string message, string title)
		{
			DialogService.ShowInfoMessageBoxWithOK(message, title);
		}

		private void _showOkWarningDialog(string message, string title)
		{
			DialogService.ShowWarningMessageBoxWithOK(message, title);
		}

		private void AskUserSaveEditsMessage()
		{
			// State is formatted into the message, so the name of the current step appears in the
			// text.
			String message = string.Format(Properties.Resources.AskUserToSaveEdits, State) + Properties.Resources.AskUserToSaveEditsPrompt;
			String title = Properties.Resources.SaveEdits;
			if (DialogService.ShowInfoMessageBoxWithYesNo(message, title))
			{
				// Yes records the current position and marks the well locations unsaved; the flag
				// is set even when DoRecordLocation refused an out-of-bounds position.
				DoRecordLocation();
				UnsavedWellLocations = true;
			}
		}

		/// <summary>
		/// Only the states that show the test button have a test: H12, the waste port and the
		/// reservoir steps. A1, A12, H1, Beginning and Completed reach the default case, which
		/// throws.
		/// </summary>
		private void RunTestOperation()
		{
			switch (State)
			{
				case (FluidicsCalibrationWizardModel.ProgressState.H12):
					{
						Model.RunWellPlateTest();
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.WastePort):
					{
						Model.RunWastePortTest();
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Reservoir1L):
					{
						Model.RunLeftReservoir1Test();
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Reservoir2L):
					{
						Model.RunLeftReservoir2Test();
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Reservoir4L):
					{
						Model.RunLeftReservoir4Test();
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Reservoir1R):
					{
						Model.RunRightReservoir1Test();
						break;
					}
				case (FluidicsCalibrationWizardModel.ProgressState.Completed):
				default:
					{
						throw new NotImplementedException(String.Format(Properties.Resources.FluidicsCalibrationEditor_UnknownProgressState, State));
					}
			}
		}
	}
}
