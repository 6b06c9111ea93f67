using System;

namespace Lego.Core
{
    // Plain resource classes standing in for the generated string tables (no .resx in the repo).

    internal static class Resources
    {
        public static string MaskFindingModelSensitivityRange => "Mask finding sensitivity {0} is out of range.";
        public static string MaskFindingModelNoOverview => "No overview image is available for mask finding.";
        public static string MultiSampleExptMissingExpDescPath => "The experiment description file was not found.";
        public static string MultiSampleExptCouldNotCopyExperimentDescriptionToScanFolder =>
            "Could not copy the experiment description {0} to the scan folder {1}.";

        public static class Acquisition
        {
            /// <summary>String table with readable keys: gives the key's text (the key itself).</summary>
            public static class Strings
            {
                public static string Get(string key) => key;
            }
        }
    }

    public class AppResources
    {
        public static AppResources Instance { get; } = new AppResources();

        public static string UseRelRefIntensityScaling => "Use Relative Reference Intensity Scaling";
        public static string DoNotUseRefIntensityScaling => "Do Not Use Reference Intensity Scaling";
        public static string DataFormatExtendedRangeDescriptionInUI => "Extended Range";
        public static string DataFormatStandardDescriptionInUI => "Standard";
        public static string SatProtectExposeFixedWarningText => "Fixed exposure: exposure times are not adjusted to avoid saturation.";

        public string AcquireMacro => "Acquire Macro";
        public string AcquiringMacro => "Acquiring the macro image.";
        public string Objective20xHalfNA => "20x";
        public string MissingExperiment => "An experiment must be selected.";
        public string MissingSampleName => "A sample name must be entered.";
        public string InvalidSampleName => "The sample name is not valid.";
        public string InvalidEmail => "The e-mail address is not valid.";
    }

    public static class GuiText
    {
        public const string e_sample_chamber_mismatch = "The task's slot does not match this maker's sample chamber.";
    }

    public static class ProtocolConstants
    {
        public const string EMAIL_TASK_NAME = "Email";
        public const string IMAGING_CHANNEL_NAME = "Imaging";
    }

    public static class Constants
    {
        public const string c_dapi_reference = "DAPI";
        public const string IlluminateCycle = "Illuminate";
        public const string HybridizeCycle = "Hybridize";
        public const string SequencingCycle = "Sequencing";
        public const string CleavingCycle = "Cleaving";
    }
}
