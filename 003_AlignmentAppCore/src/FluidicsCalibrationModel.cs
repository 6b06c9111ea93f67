/*
 * Drives calibration of a fluidics instrument's deck. The model reads the plate corner wells,
 * waste port and reservoir wells from the instrument, keeps editable 3D positions for the four
 * plate corners, and writes calibrated XY and height values back through FluidicsInstrument. Robot
 * moves go through MoveTo, MoveToHome and RehomeRobot, each of which raises
 * RobotLocationChangedEvent after the instrument call returns. Most test routines home the robot,
 * then visit locations one at a time and ask the user through ShowYesNoDialogEvent, stopping at
 * the first No. ValidateWellPlateLocations predicts H12 from A1, A12 and H1 and checks the
 * prediction against the robot's Z limit and the recorded H12. The dialog events are invoked
 * without a null check, so handlers must be attached before any method that shows a dialog runs.
 */
using System;
using System.Drawing;
using Prinera.Fluidics;
using FenteRia;
using System.Collections.Generic;
using System.Linq;
using Lego.Data;

namespace AlignmentApp.Core
{
    public class FluidicsCalibrationModel : BaseFluidicsModel
    {
        #region Constructors and Destructors

        /// <summary>
        /// Caches the deck locations once, at construction. GetWell takes row then column, so (7,
        /// 0) is H1 and (0, 11) is A12. Only layout versions 1 and 2 are accepted. The reservoirs
        /// of the other layout stay null: on layout 1, LeftReservoirA4 and RightReservoirA1 are
        /// null, and on layout 2, LeftReservoirA2 is null.
        /// </summary>
        public FluidicsCalibrationModel(IConfigurableInstrument instrument) : base(instrument)
        {
            var plate = instrument.Plate96;
            WellPlateA1 = plate.GetWell(0, 0);
            WellPlateH1 = plate.GetWell(7, 0);
            WellPlateA12 = plate.GetWell(0, 11);
            WellPlateH12 = plate.GetWell(7, 11);
            WastePort = instrument.WastePort;
            LeftReservoirA1 = instrument.ReservoirLeftA1;
            LeftReservoirB1 = instrument.ReservoirLeftB1;
            LeftReservoirC1 = instrument.ReservoirLeftC1;

            if (instrument.LayoutVersion == 1)
            {
                LeftReservoirA2 = instrument.ReservoirLeftA2;
                LeftReservoirB2 = instrument.ReservoirLeftB2;
                LeftReservoirC2 = instrument.ReservoirLeftC2;
            }
            else if (instrument.LayoutVersion == 2)
            {
                LeftReservoirA4 = instrument.ReservoirLeftA4;
                LeftReservoirB4 = instrument.ReservoirLeftB4;
                LeftReservoirC4 = instrument.ReservoirLeftC4;
                RightReservoirA1 = instrument.ReservoirRightA1;
                RightReservoirB1 = instrument.ReservoirRightB1;
            }
            else
            {
                // Any layout version other than 1 or 2, including 0, fails construction here,
                // before the corner positions are read.
                throw new ArgumentException($"Invalid deck layout version {instrument.LayoutVersion}");
            }

            // Seeds the editable corner positions from the positions currently stored on the
            // instrument. This needs the four corner wells assigned above.
            WellPlateA1Point3D = GetWellPlateLocation(WellPlateA1);
            WellPlateA12Point3D = GetWellPlateLocation(WellPlateA12);
            WellPlateH1Point3D = GetWellPlateLocation(WellPlateH1);
            WellPlateH12Point3D = GetWellPlateLocation(WellPlateH12);
        }

        #endregion

        #region Events
        /// <summary>
        /// Raised with a null-conditional call, so it may safely have no subscribers, unlike the
        /// three dialog events below.
        /// </summary>
        public event Action RobotLocationChangedEvent;
        /// <summary>
        /// Receives a message and a title and returns the user's answer; MoveToWells treats true as
        /// permission to continue to the next well.
        /// </summary>
        public event Func<string, string, bool> ShowYesNoDialogEvent;
        public event Action<string, string> ShowOKDialogEvent;
        /// <summary>
        /// Used only by ValidateWellPlateLocations for the Z-range warning, which does not stop
        /// validation.
        /// </summary>
        public event Action<string, string> ShowOKWarningDialogEvent;


        #endregion

        #region Dialog methods

        /// <summary>
        /// Used as the location text for the four plate corners and as the OK message in
        /// RunWastePortTest. It has no placeholder, so string.Format returns it unchanged.
        /// </summary>
        private readonly string _sendRobotToLocationTemplate =
            "The instrument is ready for assessing the location of each well.\n\n" +
            "Please make sure there is sufficient space for the robot arm to move around the deck before continuing.\n\n" +
            "Please click OK when ready.";

        /// <summary>
        /// The {0} placeholder is filled with the well's DisplayName in MoveToWells.
        /// </summary>
        private readonly string _sendRobotToTestLocationTemplate =
            "The instrument is ready for testing well locations. This will move the instrument arm to {0}.\n\n" +
            "Please make sure there is sufficient space for the robot arm to move around the deck before continuing.\n\n" +
            "You can also check the locations by pulling up the robot control screen, where clicking on other locations will also guide you to their location as well.\n\n" +
            "Pressing OK will move the robot arm over the selected well.";

        /// <summary>
        /// Returned by GetTestLocationString for the H12 state.
        /// </summary>
        private readonly string _beginWellPlateTestMessage =
            "The instrument is about to run a well plate test. Pressing OK will return to the home position, and then proceed with the following sequence of moves:\n\n" +
            "    1. A1, 10mm above top of well\n" +
            "    2. H1, 10mm above top of well\n" +
            "    3. A12, 10mm above top of well\n" +
            "    4. H12, 10mm above top of well\n" +
            "    5. A1, 10mm above top of well\n" +
            "    6. Return to home position\n\n" +
            "Please make sure there is sufficient space for the robot arm to move around the deck before continuing.";

        private readonly string _beginWastePortTestMessage =
            "The instrument is about to run a waste port test. Pressing OK will return to the home position, and then move to the waste port.\n\n" +
            "Please make sure there is sufficient space for the robot arm to move around the deck before continuing.";

        /// <summary>
        /// Passed as the title of the yes/no dialog shown at each well in MoveToWells.
        /// </summary>
        private readonly string _zHeightWarning =
            "Warning: Touchless calibration ignores Z height, keep Z height above reservoirs at approximately 6mm";

        /// <summary>
        /// Shown by ValidateWellPlateLocations when the plate's Z range exceeds the warning limit;
        /// it only warns and validation carries on.
        /// </summary>
        private readonly string _wellPlateZValidation =
            "Warning: The calculated Z-height difference between the left and right edges of the plate is greater than the maximum range. This error is recorded in the log.";

        /// <summary>
        /// Prefix of the error raised when the predicted H12 height is beyond the robot's Z travel.
        /// </summary>
        private readonly string _plateAlignmentBegin = "Well plate alignment error: ";

        /// <summary>
        /// The return value is whatever the attached handler returns; callers treat false as the
        /// user declining.
        /// </summary>
        private bool ShowYesNoDialog(string message, string title)
        {
            return ShowYesNoDialogEvent.Invoke(message, title);
        }

        private void ShowOKDialog(string message, string title)
        {
            ShowOKDialogEvent.Invoke(message, title);
        }

        private void ShowOKWarningDialog(string message, string title)
        {
            ShowOKWarningDialogEvent.Invoke(message, title);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The four plate corner wells are assigned only in the constructor; their private setters
        /// keep outside code from replacing them.
        /// </summary>
        public Well WellPlateA1
        {
            get => _wellPlateA1;
            private set => _wellPlateA1 = value;
        }

        public Well WellPlateH1
        {
            get => _wellPlateH1;
            private set => _wellPlateH1 = value;
        }

        public Well WellPlateA12
        {
            get => _wellPlateA12;
            private set => _wellPlateA12 = value;
        }
        public Well WellPlateH12
        {
            get => _wellPlateH12;
            private set => _wellPlateH12 = value;
        }
        public WastePort WastePort
        {
            get => _wastePort;
            private set => _wastePort = value;
        }

        public Well LeftReservoirA1
        {
            get => _leftReservoirA1;
            private set => _leftReservoirA1 = value;
        }
        public Well LeftReservoirB1
        {
            get => _leftReservoirB1;
            private set => _leftReservoirB1 = value;
        }
        public Well LeftReservoirC1
        {
            get => _leftReservoirC1;
            private set => _leftReservoirC1 = value;
        }

        /// <summary>
        /// Set only on layout version 1; on layout version 2 these three stay null.
        /// </summary>
        public Well LeftReservoirA2
        {
            get => _leftReservoirA2;
            private set => _leftReservoirA2 = value;
        }
        public Well LeftReservoirB2
        {
            get => _leftReservoirB2;
            private set => _leftReservoirB2 = value;
        }
        public Well LeftReservoirC2
        {
            get => _leftReservoirC2;
            private set => _leftReservoirC2 = value;
        }


        /// <summary>
        /// Set only on layout version 2; on layout version 1 these three stay null.
        /// </summary>
        public Well LeftReservoirA4
        {
            get => _leftReservoirA4;
            private set => _leftReservoirA4 = value;
        }
        public Well LeftReservoirB4
        {
            get => _leftReservoirB4;
            private set => _leftReservoirB4 = value;
        }
        public Well LeftReservoirC4
        {
            get => _leftReservoirC4;
            private set => _leftReservoirC4 = value;
        }

        /// <summary>
        /// Set only on layout version 2, like the 4-series left reservoirs.
        /// </summary>
        public Well RightReservoirA1
        {
            get => _rightReservoirA1;
            private set => _rightReservoirA1 = value;
        }
        public Well RightReservoirB1
        {
            get => _rightReservoirB1;
            private set => _rightReservoirB1 = value;
        }

        /// <summary>
        /// Both values are read from the instrument on every access, not cached.
        /// </summary>
        public int RobotZMaxTravel => FluidicsInstrument.RobotMaxMoveZMicrons;

        public int SafeZRobotHeight => FluidicsInstrument.SafeZRobotHeight;

        /// <summary>
        /// Working corner positions that the calibration screens edit. Setting them changes nothing
        /// on the instrument until SaveWellPlateLocations runs. ValidateWellPlateLocations also
        /// reads them.
        /// </summary>
        public PointD_3D WellPlateA1Point3D
        {
            get => _wellPlateA1Point3D;
            set
            {
                _wellPlateA1Point3D = value;
            }
        }

        public PointD_3D WellPlateA12Point3D
        {
            get => _wellPlateA12Point3D;
            set
            {
                _wellPlateA12Point3D = value;
            }
        }

        public PointD_3D WellPlateH1Point3D
        {
            get => _wellPlateH1Point3D;
            set
            {
                _wellPlateH1Point3D = value;
            }
        }

        public PointD_3D WellPlateH12Point3D
        {
            get => _wellPlateH12Point3D;
            set
            {
                _wellPlateH12Point3D = value;
            }
        }

        /// <summary>
        /// These view-state values are plain storage: setting them raises no event and touches no
        /// hardware.
        /// </summary>
        public string CalibrationLocation { get => _calibrationLocation; set => _calibrationLocation = value; }

        public string LocationRecordSaveMessage { get => _locationRecordSaveMessage; set => _locationRecordSaveMessage = value; }

        public bool ShowLocationRecordSaveLabel { get => _showLocationRecordSaveLabel; set => _showLocationRecordSaveLabel = value; }

        public string TestButtonText { get => _testButtonText; set => _testButtonText = value; }
        public bool ShowTestButton { get => _showTestButton; set => _showTestButton = value; }
        public bool ShowSaveWellPlateButton { get => _showSaveWellPlateButton; set => _showSaveWellPlateButton = value; }
        public bool UnsavedWellLocations { get => _unsavedWellLocations; set => _unsavedWellLocations = value; }
        public bool ShowMotorControl { get => _showMotorControl; set => _showMotorControl = value; }

        /// <summary>
        /// Starts false; nothing in this class changes it.
        /// </summary>
        public bool IsDirty { get => _isDirty; set => _isDirty = value; }

        /// <summary>
        /// Read live from the instrument, so it always agrees with the layout checked in the
        /// constructor.
        /// </summary>
        public int LayoutVersion
        {
            get
            {
                return FluidicsInstrument.LayoutVersion;
            }
        }

        private Well _wellPlateA1;

        private Well _wellPlateH1;

        private Well _wellPlateA12;

        private Well _wellPlateH12;

        private WastePort _wastePort;

        private Well _leftReservoirA1;

        private Well _leftReservoirB1;

        private Well _leftReservoirC1;

        private Well _leftReservoirA2;

        private Well _leftReservoirB2;

        private Well _leftReservoirC2;

        private Well _leftReservoirA4;

        private Well _leftReservoirB4;

        private Well _leftReservoirC4;

        private Well _rightReservoirA1;

        private Well _rightReservoirB1;

        private PointD_3D _wellPlateA1Point3D;

        private PointD_3D _wellPlateA12Point3D;

        private PointD_3D _wellPlateH1Point3D;

        private PointD_3D _wellPlateH12Point3D;

        private string _calibrationLocation;

        private string _locationRecordSaveMessage;

        private bool _showLocationRecordSaveLabel;

        private string _testButtonText;

        private bool _showTestButton;

        private bool _showSaveWellPlateButton;

        private bool _unsavedWellLocations;

        private bool _showMotorControl;

        private bool _isDirty = false;

        #endregion

        #region Public Methods and Operators

        public void InitializeRobotOnly()
        {
            FluidicsInstrument.InitializeRobot();
        }

        public void Shutdown()
        {
            FluidicsInstrument.Shutdown();
        }

        /// <summary>
        /// Reads the motors, not any stored calibration. The XY motor position is cast to PointF
        /// and combined with the motor Z into one 3D point.
        /// </summary>
        public PointD_3D GetRobotPosition()
        {
            PointF xy = (PointF)FluidicsInstrument.GetMotorXYPositionInMicrons();
            return new PointD_3D(xy, FluidicsInstrument.GetMotorZPositionInMicrons());
        }

        /// <summary>
        /// The &gt;= comparison means a Z equal to the limit already counts as beyond. With a limit
        /// of 50000, 50000 returns true and 49999 returns false.
        /// </summary>
        public bool IsZBeyondMaxTravel(double zLocation)
        {
            return zLocation >= RobotZMaxTravel;
        }

        /// <summary>
        /// Reads the stored calibration for a location, not the robot position; the constructor
        /// uses it to seed the four corner points.
        /// </summary>
        public PointD_3D GetWellPlateLocation(Well plateWell)
        {
            return new PointD_3D((PointF)FluidicsInstrument.GetXYPosition(plateWell), FluidicsInstrument.GetHeight(plateWell));
        }

        /// <summary>
        /// Z is cast to int, which truncates toward zero, so 4520.9 is stored as 4520. XY and
        /// height are written as two separate instrument calls.
        /// </summary>
        public void SetWellLocation(Well well, PointD_3D location)
        {
            FluidicsInstrument.SetXYLocation(well, location.XY.ToPoint);
            FluidicsInstrument.SetHeight(well, (int)location.Z);
        }

        /// <summary>
        /// Uses the instrument's waste port directly rather than the cached WastePort property. Z
        /// is truncated to int as in SetWellLocation.
        /// </summary>
        public void SetWastePortLocation(PointD_3D location)
        {
            WastePort wastePort = FluidicsInstrument.WastePort;
            FluidicsInstrument.SetXYLocation(wastePort, location.XY.ToPoint);
            FluidicsInstrument.SetHeight(wastePort, (int)location.Z);
        }

        /// <summary>
        /// Column selects a reservoir set: 0 for the 1-series, 1 for the 2-series and 3 for the
        /// 4-series. Any other value, including 2, throws before anything is written. The given
        /// point is B's position; A is placed 23000 to the +X side and C 23000 to the -X side on
        /// the same Y. For example, X = 100000 puts A at 123000 and C at 77000. Only B's height is
        /// written.
        /// </summary>
        public void SetLeftReservoirLocations(int column, PointD_3D location)
        {
            Well rightReservoir;
            Well leftReservoir;
            Well centerReservoir;
            switch(column)
            {
                case 0:
                    leftReservoir = FluidicsInstrument.ReservoirLeftA1;
                    rightReservoir = FluidicsInstrument.ReservoirLeftB1;
                    centerReservoir = FluidicsInstrument.ReservoirLeftC1;
                    break;
                case 1:
                    leftReservoir = FluidicsInstrument.ReservoirLeftA2;
                    rightReservoir = FluidicsInstrument.ReservoirLeftB2;
                    centerReservoir = FluidicsInstrument.ReservoirLeftC2;
                    break;
                case 3:
                    leftReservoir = FluidicsInstrument.ReservoirLeftA4;
                    rightReservoir = FluidicsInstrument.ReservoirLeftB4;
                    centerReservoir = FluidicsInstrument.ReservoirLeftC4;
                    break;
                default:
                    throw new ArgumentException("Invalid reservoir column");
            }
            FluidicsInstrument.SetXYLocation(rightReservoir, location.XY.ToPoint);
            // The (int) casts truncate the fractional X and Y before the 23000 offset is applied.
            FluidicsInstrument.SetXYLocation(leftReservoir, new Point((int)location.X + 23000, (int)location.Y));
            FluidicsInstrument.SetXYLocation(centerReservoir, new Point((int)location.X - 23000, (int)location.Y));
            FluidicsInstrument.SetHeight(rightReservoir, (int)location.Z);
        }

        /// <summary>
        /// Follows the same pattern as the left reservoirs, but with two wells. The point is B1's
        /// position, A1 goes 23000 toward +X at the same Y, and only B1's height is written.
        /// </summary>
        public void SetRightReservoirLocations(PointD_3D location)
        {
            var reservoirA = FluidicsInstrument.ReservoirRightA1;
            var reservoirB = FluidicsInstrument.ReservoirRightB1;
            FluidicsInstrument.SetXYLocation(reservoirB, location.XY.ToPoint);
            FluidicsInstrument.SetXYLocation(reservoirA, new Point((int)location.X + 23000, (int)location.Y));
            FluidicsInstrument.SetHeight(reservoirB, (int)location.Z);
        }

        public int GetHeight(DeckLocation location)
        {
            return FluidicsInstrument.GetHeight(location);
        }

        /// <summary>
        /// Moves through the instrument's MoveToZ with the given Z, then notifies listeners. If the
        /// move throws, the event is not raised.
        /// </summary>
        public void MoveTo(DeckLocation location, int z)
        {
            FluidicsInstrument.MoveToZ(location, z);
            RobotLocationChangedEvent?.Invoke();
        }

        /// <summary>
        /// As in MoveTo, the event fires only after the instrument call returns.
        /// </summary>
        public void MoveToHome()
        {
            FluidicsInstrument.MoveToHome();
            RobotLocationChangedEvent?.Invoke();
        }

        /// <summary>
        /// Uses the instrument's rehome call rather than a plain move home; listeners are notified
        /// the same way.
        /// </summary>
        public void RehomeRobot()
        {
            FluidicsInstrument.ReHomeRobot();
            RobotLocationChangedEvent?.Invoke();
        }

        /// <summary>
        /// Maps a wizard step to the text describing where the robot goes. The four corners share
        /// the ready message, the waste port and reservoir steps name a spot 60mm above, Beginning
        /// and Completed give an empty string, and any other state throws ArgumentException. For
        /// example, Reservoir2L yields "60mm above " plus the state's display name plus "
        /// reservoirs".
        /// </summary>
        public string GetCalibrationLocationString(FluidicsCalibrationWizardModel.ProgressState state)
        {
            switch(state)
            {
                case FluidicsCalibrationWizardModel.ProgressState.A1:
                case FluidicsCalibrationWizardModel.ProgressState.H1:
                case FluidicsCalibrationWizardModel.ProgressState.A12:
                case FluidicsCalibrationWizardModel.ProgressState.H12:
                    return string.Format(_sendRobotToLocationTemplate, state);
                case FluidicsCalibrationWizardModel.ProgressState.WastePort:
                    return "60mm above Waste Port";
                case FluidicsCalibrationWizardModel.ProgressState.Reservoir1L:
                case FluidicsCalibrationWizardModel.ProgressState.Reservoir2L:
                case FluidicsCalibrationWizardModel.ProgressState.Reservoir4L:
                case FluidicsCalibrationWizardModel.ProgressState.Reservoir1R:
                    return "60mm above " + state.GetDisplayName() + " reservoirs";
                case FluidicsCalibrationWizardModel.ProgressState.Beginning:
                case FluidicsCalibrationWizardModel.ProgressState.Completed:
                    return string.Empty;
                default:
                    throw new ArgumentException($"Invalid calibration spot state {state}");
            }
        }

        /// <summary>
        /// H12 is the only plate step with test text; A1, H1 and A12 return empty. The reservoir
        /// steps give the display name plus " reservoirs". Any state not listed throws
        /// ArgumentException.
        /// </summary>
        public string GetTestLocationString(FluidicsCalibrationWizardModel.ProgressState state)
        {
            switch (state)
            {
                case FluidicsCalibrationWizardModel.ProgressState.H12:
                    return _beginWellPlateTestMessage;
                case FluidicsCalibrationWizardModel.ProgressState.WastePort:
                    return _beginWastePortTestMessage;
                case FluidicsCalibrationWizardModel.ProgressState.Reservoir1L:
                case FluidicsCalibrationWizardModel.ProgressState.Reservoir2L:
                case FluidicsCalibrationWizardModel.ProgressState.Reservoir4L:
                case FluidicsCalibrationWizardModel.ProgressState.Reservoir1R:
                    return state.GetDisplayName() + " reservoirs";
                case FluidicsCalibrationWizardModel.ProgressState.Beginning:
                case FluidicsCalibrationWizardModel.ProgressState.A1:
                case FluidicsCalibrationWizardModel.ProgressState.H1:
                case FluidicsCalibrationWizardModel.ProgressState.A12:
                case FluidicsCalibrationWizardModel.ProgressState.Completed:
                    return string.Empty;
                default:
                    throw new ArgumentException($"Invalid calibration spot state {state}");
            }
        }

        public void ValidateWellPlateLocations()
        {
            // Only A1, A12 and H1 go into the locator. H12 is predicted from them, so the recorded
            // H12 can act as an independent check further down.
            var plateLocator = new Plate96Locator(WellPlateA1Point3D, WellPlateA12Point3D, WellPlateH1Point3D, 
                ConfigVariables.WellPlateScaleTolerance, ConfigVariables.WellPlateSkewTolerance, ConfigVariables.WellPlateZRangeMax);

            PointD_3D wellH12 = plateLocator.WellLocation(7, 11);

            // Leaves a 5 µm margin below the Z limit: with a limit of 60000, a predicted Z of
            // 59995 passes and 59995.5 throws. This check runs first, so an out-of-reach plate
            // fails before any warning dialog appears.
            if (wellH12.Z > FluidicsInstrument.RobotMaxMoveZMicrons - 5)
            {
                string error = _plateAlignmentBegin + $"Calculated well H12 plate Z height of {wellH12.Z} µm" +
                    $" exceeds robot Z axis travel limit of {FluidicsInstrument.RobotMaxMoveZMicrons} µm when using tilted well plate locations:" +
                    LocationMismatchString(wellH12.Z);
                Log.TraceError(error);
                throw new PlateZMaxException(error);
            }

            // A Z range above the warning limit only shows a dialog and logs; execution continues
            // to the H12 comparison.
            if (plateLocator.ZRange > ConfigVariables.WellPlateZRangeWarning)
            {
                ShowOKWarningDialog(_wellPlateZValidation, "Validation Warning");
                Log.TraceWarning($"Calibrated well plate in Z range {ConfigVariables.WellPlateZRangeWarning} determined to be skewed");
            }

            // Both helpers return true when the prediction is outside tolerance, so either a large
            // XY distance or a large Z difference throws. For example, with a Z tolerance of 200,
            // a predicted 12000 against a recorded 12300 differs by 300 and throws.
            if (VerifyPositionMatchesForH12(wellH12) || VerifyHeightMatchesForH12(wellH12))
            {
                string error = "Virtually calculated H12 does not match hard-recorded measurement";
                Log.TraceError(error + "." + $" Calculated H12: {wellH12}" + $", recorded H12: {WellPlateH12Point3D}");
                throw new WellPlateWarningException(error);
            }
        }

        /// <summary>
        /// Compares only the XY distance and ignores Z; true means out of tolerance.
        /// </summary>
        private bool VerifyPositionMatchesForH12(PointD_3D wellH12)
        {
            return wellH12.DistanceToXY(WellPlateH12Point3D) > ConfigHelper.ValidateH12XYTolerance;
        }

        /// <summary>
        /// Uses the absolute Z difference, so a prediction above or below the recorded height
        /// counts alike; true means out of tolerance.
        /// </summary>
        private bool VerifyHeightMatchesForH12(PointD_3D wellH12)
        {
            return Math.Abs(wellH12.Z - WellPlateH12Point3D.Z) > ConfigHelper.ValidateH12ZTolerance;
        }

        /// <summary>
        /// Writes all four working corner positions to the instrument in the order A1, H1, A12,
        /// H12, without checks of its own. Each write goes through SetWellLocation, so Z is
        /// truncated to int.
        /// </summary>
        public void SaveWellPlateLocations()
        {
            Pair<Well, PointD_3D>[] wellPlateLocations = {
                new Pair<Well, PointD_3D>(WellPlateA1, WellPlateA1Point3D),
                new Pair<Well, PointD_3D>(WellPlateH1, WellPlateH1Point3D),
                new Pair<Well, PointD_3D>(WellPlateA12, WellPlateA12Point3D),
                new Pair<Well, PointD_3D>(WellPlateH12, WellPlateH12Point3D)
            };
            foreach (var wellPlateLocation in wellPlateLocations)
            {
                SetWellLocation(wellPlateLocation.First, wellPlateLocation.Second);
            }
        }

        /// <summary>
        /// Starts and ends at home. The corners are visited in the order A1, A12, H1, H12, each at
        /// its stored height plus -10100. If the user declines at any corner, the remaining corners
        /// are skipped, but the robot still returns home.
        /// </summary>
        public void RunWellPlateTest()
        {
            MoveToHome();
            var well96List = new List<Well>() { WellPlateA1, WellPlateA12, WellPlateH1, WellPlateH12 };
            MoveToWells(well96List, -10100);
            MoveToHome();
        }

        /// <summary>
        /// Moves to the waste port at its stored height and then shows the ready message as an OK
        /// dialog. There is no yes/no step and no return home.
        /// </summary>
        public void RunWastePortTest()
        {
            MoveToHome();

            var waste = WastePort;
            MoveTo(waste, GetHeight(waste));
            ShowOKDialog(string.Format(_sendRobotToLocationTemplate), "Validation");
        }

        /// <summary>
        /// Visits A1, then C1, then B1 at their stored heights (offset 0) and stays at the last
        /// well rather than returning home.
        /// </summary>
        public void RunLeftReservoir1Test()
        {
            MoveToHome();

            var left1 = LeftReservoirA1;
            var left2 = LeftReservoirB1;
            var center = LeftReservoirC1;

            var reservoirs = new List<Well>() { left1, center, left2 };

            MoveToWells(reservoirs, 0);
        }

        /// <summary>
        /// Follows the same A, C, B order for the 2-series reservoirs, which are only set on layout
        /// version 1.
        /// </summary>
        public void RunLeftReservoir2Test()
        {
            MoveToHome();

            var left1 = LeftReservoirA2;
            var left2 = LeftReservoirB2;
            var center = LeftReservoirC2;

            var reservoirs = new List<Well>() { left1, center, left2 };

            MoveToWells(reservoirs, 0);
        }

        /// <summary>
        /// Follows the same A, C, B order for the 4-series reservoirs, which are only set on layout
        /// version 2.
        /// </summary>
        public void RunLeftReservoir4Test()
        {
            MoveToHome();

            var left1 = LeftReservoirA4;
            var left2 = LeftReservoirB4;
            var center = LeftReservoirC4;

            var reservoirs = new List<Well>() { left1, center, left2 };

            MoveToWells(reservoirs, 0);
        }

        /// <summary>
        /// Visits A1 then B1 of the right reservoirs, which are only set on layout version 2, and
        /// does not return home.
        /// </summary>
        public void RunRightReservoir1Test()
        {
            MoveToHome();

            var right1 = RightReservoirA1;
            var right2 = RightReservoirB1;

            List<Well> reservoirs = new List<Well>() { right1, right2 };

            MoveToWells(reservoirs, 0);
        }

        /// <param name="wells">Wells to move to</param>
        /// <param name="zOffset">Z offset added to each well's height</param>
        private bool MoveToWells(List<Well> wells, int zOffset)
        {
            // Each well is reached before its dialog is shown, so the robot is already over the
            // well when the user answers. The first No returns false and leaves the robot at that
            // well; true means every well was confirmed. An empty list returns true without
            // moving.
            Well lastWell = default;
            foreach(var well in wells)
            {
                lastWell = well;
                // The offset is added to the stored height: a height of 15000 with an offset of
                // -10100 moves to 4900.
                MoveTo(lastWell, GetHeight(lastWell) + zOffset);
                if(!ShowYesNoDialog(string.Format(_sendRobotToTestLocationTemplate, lastWell.DisplayName), _zHeightWarning))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Divides each stored Z by 1000 to show millimetres. It lists A1, A12 and H1 but not H12,
        /// which LocationMismatchString appends.
        /// </summary>
        private string WellPlateLocationsString => Environment.NewLine + "Well plate Z heights:" + Environment.NewLine +
            $"{WellPlateA1Point3D.Z / 1000}mm{Environment.NewLine}" +
            $"{WellPlateA12Point3D.Z / 1000}mm{Environment.NewLine}" +
            $"{WellPlateH1Point3D.Z / 1000}mm{Environment.NewLine}";

        /// <summary>
        /// Builds the tail of the Z-limit error: the three heights above, then H12's recorded
        /// height, then the passed value labelled as the calculated Z delta, all divided by 1000.
        /// ValidateWellPlateLocations passes the predicted H12 Z here.
        /// </summary>
        private string LocationMismatchString(double zDelta)
        {
            return WellPlateLocationsString + $"{WellPlateH12Point3D.Z / 1000}mm{Environment.NewLine}" +
                $"Calculated Z delta: {zDelta / 1000}mm{Environment.NewLine}";
        }
        #endregion
    }
}
