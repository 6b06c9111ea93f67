using System.Collections.Generic;

namespace Scanner.Data
{
    /// <summary>
    /// Texts of the task files, scan paths and task names, looked up by key.
    /// </summary>
    public static class StringLocalizer
    {
        private static readonly Dictionary<string, string> Strings = new Dictionary<string, string>
        {
            { "TaskUtilities_Get_File_Extension", ".tasklist" },
            { "TaskUtilities_Get_Annotations_Suffix", "_annotations.xml" },
            { "TaskUtilities_GetValidSlideID_Replacement", "_" },
            { "TaskUtilities_Get_Break_Line", "========================================" },
            { "TaskUtilities_GetScanPath_Full_Suffix", "_Full" },
            { "TaskUtilities_GetScanPath_Partial_Suffix", "_Partial" },
            { "TaskUtilities_GetScanFolder_TempFolderName", "Temp" },
            { "TaskUtilities_AnnotationsPathForExisting_Wildcard", "*" },
            { "TaskUtilities_FindNextScanSequenceNumber_Regex", @"Scan(\d+)" },
            { "TaskUtilities_PendingAnnotations_Error", "Could not lock the annotations file {0} for reading." },
            { "TaskUtilities_AnnotationPath_Pattern", "*{0}" },
            { "TaskUtilities_AnnotationPath_Exception", "More than one annotations file in " },
            { "TaskUtilities_ScanPath_Exception", "More than one scan file in {0}" },
            { "TaskUtilities_GetPostProcessingIntermediatePath_Suffix", "_Intermediate" },
            { "TaskUtilities_GetScanResultsPath_Mixed_Suffix", "_Mixed" },
            { "TaskUtilities_GetScanResultsFolder_ForSnapshots", "Snapshots" },
            { "TaskUtilities_SequenceTag_Exception", "The sequence number must not be zero." },
            { "TaskUtilities_SequenceTag_Format", "Scan{0}" },
            { "TaskUtilities_SeqTaskFilename_Cycle", "_Cycle{0}" },
            { "TaskUtilities_SeqTaskFilename_Snapshot", "_Snapshot{0}" },
            { "TaskTypeParser_IgnoredSlideString", "Ignore Slide" },
            { "TaskTypeParser_WholeSlideScanString", "Scan Only" },
            { "TaskTypeParser_ChooseMsiRegionsAndHoldString", "Scan, Choose MSI Regions and Hold" },
            { "TaskTypeParser_ChooseMsiRegionsAndAcquireString", "Scan, Choose MSI Regions and Acquire" },
            { "TaskTypeParser_AcquireOnlyString", "Acquire MSI Regions Only" },
            { "TaskTypeParser_AcquireMsiPassRegex_Format", @"^{0} (\d+)$" },
            { "TaskTypeParser_ParseTaskType_TaskValueException", "Unknown task: {0}" },
            { "TilesTable_GetRgbRow_ColorDataException", "No tiles for color {0}." },
            { "TilesTable_GetRgbRow_ColorRangeException", "Row {0} is out of range: {1} rows of color {2}." },
        };

        /// <summary>
        /// The text stored under key; a key that is not there throws KeyNotFoundException.
        /// </summary>
        public static string Get(string key)
        {
            string value;
            if (!Strings.TryGetValue(key, out value))
            {
                throw new KeyNotFoundException("No string for key " + key);
            }
            return value;
        }
    }
}
