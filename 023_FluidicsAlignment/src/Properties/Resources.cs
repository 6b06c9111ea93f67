using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Fluidics.Alignment.Properties
{
    /// <summary>
    /// The app's resources: its UI strings, the source revision it was built from, and the splash,
    /// window-icon and logo images (blank placeholders drawn in code; the product artwork is not
    /// part of this repository).
    /// </summary>
    internal static class Resources
    {
        private static Bitmap s_splash;
        private static Bitmap s_logo;
        private static Icon s_icon;

        /// <summary>Revision of the source the app was built from; no revision stamp is made by this build.</summary>
        internal static string HgRevision => "unknown";

        /// <summary>Splash screen image (blank placeholder).</summary>
        internal static Bitmap Splash => s_splash ?? (s_splash = BlankBitmap(480, 300));

        /// <summary>About box logo (blank placeholder).</summary>
        internal static Bitmap Logo => s_logo ?? (s_logo = BlankBitmap(160, 160));

        /// <summary>Window icon (blank placeholder, 32x32).</summary>
        internal static Icon Icon => s_icon ?? (s_icon = BlankIcon(32));

        internal static string AskUserToSaveEdits => "The location for step '{0}' has changes that are not saved.";
        internal static string AskUserToSaveEditsPrompt => " Do you want to save them before leaving this step?";
        internal static string CalibrationFailedErrorMessage => "Calibration failed: ";
        internal static string CantRecordLocationOutsideMovementBound => "The location cannot be recorded: it lies outside the robot's range of movement. ";
        internal static string FluidicsCalibrationEditor_RequestError => "Request error";
        internal static string FluidicsCalibrationEditor_ReturningHomeMessage => "The robot is returning to its home position.";
        internal static string FluidicsCalibrationEditor_TestStatus => "Test status";
        internal static string FluidicsCalibrationEditor_UnknownProgressState => "Unknown calibration step '{0}'.";
        internal static string MovingToLocation => "Moving to location...";
        internal static string MovingToNamedLocation => "Moving to {0}...";
        internal static string PositionError => "Position error";
        internal static string PositionWarning => "Position warning";
        internal static string PositioningError => "The robot could not reach the saved location. Do you want to find the location again?";
        internal static string PositioningErrorMessage => "Positioning error";
        internal static string ReservoirLocationSaved => "The location was saved.";
        internal static string RobotStress_NumberOfCyclesValid => "Valid values: 1-{0}";
        internal static string RobotZMaxTravel => "The robot's maximum Z travel is {0} microns.";
        internal static string SaveEdits => "Save changes";
        internal static string SaveLocationConfirmation => "Save location";
        internal static string TeachingError => "Teaching error";
        internal static string UnsavedLocations => "Location recorded. The well plate locations are not saved until Save Well Plate is pressed.";
        internal static string UnsavedSaveLocationWarning => "The recorded location has not been saved. Do you want to save it?";
        internal static string Unsaved_Data_Loss => "Unsaved data";
        internal static string Unsaved_Data_Loss_Warning => "Recorded locations have not been saved and will be lost. Do you want to leave anyway?";
        internal static string WastePortLocationSaved => "The waste port location was saved.";

        private static Bitmap BlankBitmap(int width, int height)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
            }
            return bitmap;
        }

        /// <summary>
        /// A blank square icon, written as a one-image .ico (32 bits per pixel, opaque white) and
        /// read back as an Icon.
        /// </summary>
        private static Icon BlankIcon(int size)
        {
            int pixelBytes = size * size * 4;
            int maskStride = ((size + 31) / 32) * 4;
            int maskBytes = maskStride * size;
            int imageBytes = 40 + pixelBytes + maskBytes;

            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            // ICONDIR
            w.Write((short)0); w.Write((short)1); w.Write((short)1);
            // ICONDIRENTRY
            w.Write((byte)size); w.Write((byte)size); w.Write((byte)0); w.Write((byte)0);
            w.Write((short)1); w.Write((short)32); w.Write(imageBytes); w.Write(6 + 16);
            // BITMAPINFOHEADER (height counts the colour and mask halves)
            w.Write(40); w.Write(size); w.Write(size * 2); w.Write((short)1); w.Write((short)32);
            w.Write(0); w.Write(pixelBytes + maskBytes); w.Write(0); w.Write(0); w.Write(0); w.Write(0);
            for (int i = 0; i < size * size; i++)
            {
                w.Write(unchecked((int)0xFFFFFFFF));
            }
            w.Write(new byte[maskBytes]);
            w.Flush();
            stream.Position = 0;
            return new Icon(stream);
        }
    }
}
