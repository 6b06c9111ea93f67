/*
 * Shared constants, display strings, channel names and small helpers. The helpers save an image of
 * a live-view control, check e-mail format, check robot Z heights at the four corner wells of a
 * 96-well plate against a configured limit, and build folder paths under a common documents root.
 * SupportMode is a process-wide flag held in a static field. MakeSaveFolder builds on
 * SaveFolderRoot; the other members stand alone.
 */
namespace Lego.Util
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Net.Mail;
    using System.Windows.Forms;
    using Prinera.Fluidics;
    using FenteRia;
    using Scanner.Data;

    public static class LegoUtil
    {
        public const string TMA_STRING = "TMA";
        public const string TISSUE_STRING = "Tissue Sample";
        public const int DMSO_MIX_LIFE_EXPECTANCY_DAYS = 14;
        public const int POLLING_INTERVAL_MS = 250;
        /// <summary>
        /// 1 GB = 1024 MB.
        /// </summary>
        public const int GB_TO_MB_CONVERT = 1024;

        public static readonly string CODEX_BRAND_NAME = "CODEX";
        public static readonly string FUSION_BRAND_NAME = "FUSION";
        public static readonly string RNA12_DISPLAY_NAME = "12-Plex RNA";
        public static readonly string PROTEIN_DISPLAY_NAME = "37-Plex Protein";
        public static readonly string CARRIER_POSITION_1_NAME = "Position 1";
        public static readonly string CARRIER_POSITION_2_NAME = "Position 2";
        /// <summary>
        /// Static initializers run in text order, so these must stay below CARRIER_POSITION_*_NAME;
        /// otherwise ToLower runs on null and type initialization fails.
        /// </summary>
        public static readonly string POSITION_1_NAME_LOWER = CARRIER_POSITION_1_NAME.ToLower();
        public static readonly string POSITION_2_NAME_LOWER = CARRIER_POSITION_2_NAME.ToLower();
        public static readonly string SAMPLE_A_NAME = "Sample A";
        public static readonly string SAMPLE_B_NAME = "Sample B";
        public static readonly string SHUTDOWN_NOTICE = "\r\nPlease power off the instrument.\r\n";
        public static readonly string FLUIDICS_VER1 = "LV1";
        public static readonly string FLUIDICS_VER2 = "LV2";
        public static readonly string EXPERIMENT_DESIGN_EXTENSION = ".ied";
        public static readonly string PIPETTE_FAILURE = "Pipetting failed: the fluidics step did not complete.";
        public static readonly string SAMPLEA_NO_TASKS = "No tasks for this sample in this step; waiting for Sample A.";
        /// <summary>
        /// Scan folders are named with this prefix followed by the scan number.
        /// </summary>
        public static readonly string SCAN_FOLDER_PREFIX = "Scan";
        public static readonly string SPEC_TARGET_20X_OBJECTIVE = "20x";
        /// <summary>
        /// Starts with a space so it can be appended directly after a number.
        /// </summary>
        public static string MILLILITER_STRING
        {
            get { return " ± 5 mL"; }
        }
        public static readonly Guid SAMPLE1_TOKEN = new Guid("{3CA30549-CA22-4693-B153-6554F420E012}");
        public static readonly Guid SAMPLE2_TOKEN = new Guid("{1511CC67-26F8-4EF3-BBC1-468A6791CD4C}");
        public static readonly string STATUS_PANEL_CHANNEL = "status-panel-channel";
        public static readonly string INTERACTIVE_SAFETY_CHANNEL = "interactive-safety-channel";
        public static readonly string EXPOSURES_EDITOR_CHANNEL = "exposures-editor-channel";
        public static readonly string MASK_FINDING_CHANNEL = "mask-finding-widget-channel";
        public static readonly double CODEX_SCAN_WATER_GRAM = 200.0d;

        /// <summary>
        /// Local time minus DMSO_MIX_LIFE_EXPECTANCY_DAYS, as two-digit month/day/year and 24-hour
        /// hours:minutes. In this format '/' and ':' are the current culture's separators.
        /// </summary>
        public static string DMSOEarliestMixDate
        {
            get
            {
                DateTime now = DateTime.Now;
                now = now.AddDays( - DMSO_MIX_LIFE_EXPECTANCY_DAYS );
                return now.ToString( "MM/dd/yy HH:mm" );
            }
        }

        /// <summary>
        /// Static, so one value, initially false, is shared by the whole process.
        /// </summary>
        private static bool supportMode = false;
        public static bool SupportMode
        {
            get { return supportMode; }
            set { supportMode = value; }
        }

        /// <summary>
        /// Draws the control's current look into a bitmap of its size and writes it to savePath.
        /// The result is false only for a null control. A zero-width or zero-height control makes
        /// the Bitmap constructor throw ArgumentException, and save errors propagate.
        /// </summary>
        public static bool SaveLiveView(Control liveViewPanel, string savePath)
        {
            if (liveViewPanel != null)
            {
                // create a bitmap the size of the liveViewPanel
                using (Bitmap image = new Bitmap(liveViewPanel.Width, liveViewPanel.Height))
                {
                    // draw the image
                    liveViewPanel.DrawToBitmap(image, new Rectangle(0, 0, image.Width, image.Height));

                    // save the bitmap
                    image.Save(savePath);
                }

                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Connect is called only while IsConnected is false, so repeated calls do not reconnect.
        /// </summary>
        public static void ConnectInstrumentIfNotConnected(this IInstrument instrument)
        {
            if (!instrument.IsConnected)
                instrument.Connect();
        }

        // ref: https://docs.microsoft.com/en-us/dotnet/standard/base-types/how-to-verify-that-strings-are-in-valid-email-format
        public static bool EmailHasValidFormat(string emailAddress)
        {
            // Empty and null input are rejected before parsing.
            if (string.IsNullOrEmpty(emailAddress))
                return false;
            try
            {
                var addr = new MailAddress(emailAddress);
                // MailAddress also accepts a display name with the address in angle brackets.
                // Requiring Address to equal the input rejects that form and any input it trims,
                // so only a bare address passes.
                return (addr.Address == emailAddress);
            }
            catch (FormatException)
            {
                return false;
            }
        }

        public static void CheckZMaxWithinRange(IConfigurableInstrument instrument, bool notifyShutdown)
        {
            // Other layout versions return without reading any heights.
            if (instrument.LayoutVersion == 2)
            {
                Plate96 plate96 = instrument.Plate96;

                // The corner wells are rows 0 and 7 by columns 0 and 11; the whole check fails if
                // any one of them is over the limit.
                int upperLeftZMax = instrument.GetHeight(plate96.GetWell(row: 0, column: 0));
                int lowerLeftZMax = instrument.GetHeight(plate96.GetWell(row: 7, column: 0));
                int upperRightZMax = instrument.GetHeight(plate96.GetWell(row: 0, column: 11));
                int lowerRightZMax = instrument.GetHeight(plate96.GetWell(row: 7, column: 11));

                int testLimit = ConfigVariables.WellPlateZMaxV2;
                if (upperLeftZMax > testLimit ||
                    lowerLeftZMax > testLimit ||
                    upperRightZMax > testLimit || 
                    lowerRightZMax > testLimit)
                {
                    // The power-off notice is appended only when notifyShutdown is true.
                    throw new ArgumentOutOfRangeException("Robot Z surpassed max height, i.e. 1200000 (12mm) microsteps, the highest signed 24-bit signed integer: " + ConfigVariables.WellPlateZMaxV2 + "\r\n"+
                        (notifyShutdown ? SHUTDOWN_NOTICE : string.Empty));
                }
            }
        }

        public static string SaveFolderRoot
        {
            // Recomputed on each read; the folder is not created here.
            get { return Path.Combine(SysUtil.GetCyvirelCommonDocumentsFolder(), "Prinera Biosciences", "FUSION", "Saved Files"); }
        }

        /// <summary>
        /// Directory.CreateDirectory also creates missing parents, so SaveFolderRoot need not exist
        /// beforehand; an existing folder is returned unchanged.
        /// </summary>
        public static string MakeSaveFolder(string editorFolder)
        {
            string path = Path.Combine(SaveFolderRoot, editorFolder);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);

            return path;
        }

        public static string GetCurrentTimestampWithSeconds
        {
            get { return DataUtilitiesBase.DateTimeStampWithSeconds; }
        }
    }
}
