using Dralaren.Acquisition;
using Scanner.Data;

namespace AlignmentApp.Core
{
    public partial class FineMagAdjustModel
    {
        // The calibration objective (4x), the objective under test (10x) and the two 20x
        // objectives; FindObjectiveExposure gives each its brightfield exposure by these names.
        internal const string CAL_OBJECTIVE_NAME = DataUtilitiesBase.ObjectiveName4x;
        internal const string TEST_OBJECTIVE_NAME = DataUtilitiesBase.ObjectiveName10x;
        internal const string OBJECTIVE_NAME_1 = DataUtilitiesBase.ObjectiveName20x;
        internal const string OBJECTIVE_NAME_2 = DataUtilitiesBase.ObjectiveName20xLWD;

        // Colour of the brightfield live view and of the sharpness tabulator.
        internal const ColorWheelColor BF_LIVEVIEW_COLOR = ColorWheelColor.Brightfield;

        // The test mosaic is saved as a bitmap in this folder under LegoUtil.SaveFolderRoot.
        internal const string CAMERA_TEST_DIR = "CameraTest";
        internal const string TEST_1X_FILE = "Test1x.bmp";
    }
}
