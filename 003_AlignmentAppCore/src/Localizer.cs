using Scanner.Data;

namespace AlignmentApp.Core
{
    /// <summary>
    /// Texts of the microscope-alignment models. The
    /// objective names are the scanner's own names, since the models look objectives up by them.
    /// </summary>
    internal static class Localizer
    {
        public const string FourX = DataUtilitiesBase.ObjectiveName4x;
        public const string TenX = DataUtilitiesBase.ObjectiveName10x;
        public const string TwentyX = DataUtilitiesBase.ObjectiveName20x;
        public const string TwentyXLWD = DataUtilitiesBase.ObjectiveName20xLWD;

        public const string Error = "Error";
        public const string Warning = "Warning";
        public const string ConnectToHardware = "Connect to the hardware first.";
        public const string MagsAreMissing = "These objectives are not installed: ";
        public const string FormatMagNameMagCalcResults = "{0}: stored magnification {1:0.000}, measured {2:0.000}";
        public const string FormatObjectiveCalculatedMag = "Objective {0}: magnification {1} saved.";
        public const string FormatMagnificationXYMismatchExcessive = "Objective {0}: the X ({1}) and Y ({2}) magnifications differ too much.";
        public const string FormatMagnificationMarginal = "Objective {0}: the X ({1}) and Y ({2}) magnifications are marginal.";
        public const string MagnificationCalcuationError1 = "The magnification of objective ";
        public const string MagnificationCalcuationError2 = " could not be calculated.";

        public const string BeginCalibrationStep = "Begin calibration";
        public const string ClickNextToBeginCalibration = "Place the grid slide on the stage and press Next to begin the calibration.";
        public const string AdjustNominalFocusStep = "Adjust nominal focus";
        public const string ClickNextToBeginNominalFocus = "Press Next to measure the nominal focus.";
        public const string PostCalibrationStep = "Calibration done";
    }
}
