namespace Scanner.Data;

using System;
using System.Collections.Generic;
using FenteRia;
using Mango.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>
/// A library used for getting information about the files and folders used in Tasks.
/// </summary>
public static class TaskUtilities
{
    /// <summary>
    /// Gets the different valid tasks for scanning, without errors.
    /// </summary>
    public static IEnumerable<TaskType> ScanTasks => new List<TaskType>
    {
        TaskType.ScanOnly, TaskType.ScanChooseMsiRegionsAndHold, TaskType.ScanChooseMsiRegionsAndAcquire
    };

    /// <summary>
    /// Gets the file extension to be used when saving a file versioned for task lists.
    /// </summary>
    public static string TaskListExt => StringLocalizer.Get("TaskUtilities_Get_File_Extension");

    /// <summary>
    /// Gets the string used for an annotations file suffix.
    /// </summary>
    public static string AnnotationsSuffix => StringLocalizer.Get("TaskUtilities_Get_Annotations_Suffix");

    /// <summary>
    /// Replaces invalid characters in the Slide ID, in order to sanitize it for a directory name.
    /// </summary>
    /// <param name="slideID">The unsanitized slide ID.</param>
    /// <returns>The sanitized slide ID.</returns>
    public static string GetValidSlideID(string slideID) => FileUtil.ReplaceInvalidPathCharacters(
        slideID,
        StringLocalizer.Get("TaskUtilities_GetValidSlideID_Replacement"));

    /// <summary>
    /// Defines the padded number used to separate tasks in a task file.
    /// </summary>
    public static string TaskBreakLine => StringLocalizer.Get("TaskUtilities_Get_Break_Line");

    /// <summary>
    /// Gets the default path to a scan, using the default extension.
    /// </summary>
    /// <param name="task">The task from which to draw information.</param>
    /// <returns>The complete path to the scan.</returns>
    public static string GetScanPath(this TaskItemBase task)
    {
        // The file name embeds the sequence tag, so SequenceNumber must be non-zero before this is
        // called.
        var scanSeqTaskFileName = task.SeqTaskFilename();

        var saturationProtection = task.Protocol?.ScanSaturationProtectionType ?? SaturationProtectionType.None;

        var scanSuffix = string.Empty;
        if (task.UsePostProcessing)
        {
            // A negative cycle index means the final combined scan; zero or more marks one
            // intermediate cycle.
            scanSuffix = task.ImagingCycleIndex < 0
                             ? StringLocalizer.Get("TaskUtilities_GetScanPath_Full_Suffix")
                             : StringLocalizer.Get("TaskUtilities_GetScanPath_Partial_Suffix");
        }
        else if (saturationProtection == SaturationProtectionType.EnhancedDynamicRange)
        {
            scanSuffix = StringLocalizer.Get("TaskUtilities_GetScanPath_Full_Suffix");
        }
        else
        {
            scanSuffix = string.Empty;
        }

        return Path.Combine(task.GetScanFolder(), scanSeqTaskFileName + scanSuffix + DataUtilitiesBase.PelbeTorExt);
    }

    /// <summary>
    /// Returns the path to the study folder, which is the top of the slide folder hierarchy.
    /// </summary>
    /// <param name="task">The task the path is being generated for.</param>
    /// <returns>The complete path to the study root folder.</returns>
    public static string GetStudyFolder(this TaskItemBase task) => Path.Combine(ConfigHelperBase.ArchiveRoot, task.StudyName);

    /// <summary>
    /// Gets the scan folder paths.
    /// </summary>
    /// <param name="task">The task for the folder name.</param>
    /// <param name="useTempDir">True to use the temp folder, false to use the path from the database.</param>
    /// <returns>The scan folder path from the task.</returns>
    public static string GetScanFolder(this TaskItemBase task, bool useTempDir = false)
    {
        var referenceFolder = task.GetScanResultsFolder();
        // Post-processed scans always go to the temp subfolder, whatever useTempDir says.
        if (task.UsePostProcessing | useTempDir)
        {
            referenceFolder = Path.Combine(referenceFolder, StringLocalizer.Get("TaskUtilities_GetScanFolder_TempFolderName"));
        }

        return referenceFolder;
    }

    /// <summary>
    /// Returns the path to the annotations file belonging to the first scan found in the task's results folder.
    /// </summary>
    /// <param name="task">The task to check.</param>
    /// <returns>The path to an existing annotations file for a given task.</returns>
    public static string AnnotationsPathForExistingScan(this TaskItemBase task)
    {
        var scanExt = DataUtilitiesBase.PelbeTorExt;
        // Takes the first matching scan only; throws IndexOutOfRangeException when none exists,
        // DirectoryNotFoundException when the folder is missing.
        var scanPath = Directory.GetFiles(task.GetScanResultsFolder(), StringLocalizer.Get("TaskUtilities_AnnotationsPathForExisting_Wildcard") + scanExt)[0];
        // Cuts at the last occurrence of the extension, so an extension text earlier in the path
        // is kept.
        return scanPath.Substring(0, scanPath.LastIndexOf(scanExt)) + AnnotationsSuffix;
    }

    /// <summary>
    /// Finds the paths to any scans associated with this task.
    /// </summary>
    /// <param name="task">The task to find paths for.</param>
    /// <returns>A list of paths that contain scans from the task.</returns>
    public static IEnumerable<string> FindExistingScanFolders(TaskItemBase task)
    {
        var results = new List<string>();
        // Without a study or slide the slide folder cannot be built, so nothing is reported.
        if (string.IsNullOrWhiteSpace(task.StudyName) || string.IsNullOrWhiteSpace(task.SlideId))
        {
            return results;
        }

        // The parent of the sequence folder is the slide folder whose subfolders are the earlier
        // scans; it is built without the sequence tag, so SequenceNumber may still be zero.
        var parentFolder = task is TaskItem
                               ? Path.Combine(task.GetStudyFolder(), task.SlideId)
                               : Path.GetDirectoryName(task.GetScanResultsFolder());
        if (Directory.Exists(parentFolder))
        {
            results.AddRange(Directory.GetDirectories(parentFolder));
        }

        return results;
    }

    /// <summary>
    /// Updates the sequence number of the task without updating the task or the database.
    /// </summary>
    /// <param name="task">The task to update.</param>
    public static void UpdateSequenceNumber(TaskItem task)
    {
        var seqNo = 0;
        // Scan tasks start a new sequence folder after the highest existing one.
        if (ScanTasks.Contains(task.Task))
        {
            seqNo = FindNextScanSequenceNumber(task);
        }
        else if (task.Task == TaskType.AcquireMsiRegionsOnly)
        {
            // Acquire-only must target exactly one earlier scan whose annotations are pending and
            // match the protocol resolution; every other case marks the task invalid with sequence
            // 0.
            var validAnnoPaths = FindAnnoPathsWithPendingAnnotations(task);
            if (validAnnoPaths.Count == 0)
            {
                task.CompletionStatus = TaskItemBase.Completion.Invalid;
                task.ErrorMsg         = Conflicts.NoAnnotationsFile;
                seqNo                 = 0;
            }
            else
            {
                var pendingMSIAnnos = FindValidMSIAnnoPaths(task, validAnnoPaths);
                if (pendingMSIAnnos.Count == 1)
                {
                    ExtractSequenceNumber(pendingMSIAnnos[0], out seqNo);
                }
                else if (pendingMSIAnnos.Count == 0)
                {
                    task.CompletionStatus = TaskItemBase.Completion.Invalid;
                    task.ErrorMsg         = Conflicts.NoValidAnnotationsFile;
                    seqNo                 = 0;
                }
                else if (pendingMSIAnnos.Count > 1)
                {
                    task.CompletionStatus = TaskItemBase.Completion.Invalid;
                    task.ErrorMsg         = Conflicts.TooManyAnnotationsFiles;
                    seqNo                 = 0;
                }
            }
        }

        // Sequence 0 leaves the task without a usable folder, since SequenceTag rejects it.
        task.SequenceNumber = seqNo;
    }

    /// <summary>
    /// The path to the full-resolution MSI snapshot produced by this task.
    /// </summary>
    /// <param name="task">The task in question.</param>
    /// <returns>The path to a full-resolution MSI snapshot produced by this task.</returns>
    public static string GetMsiSnapshotPath(this SnapshotTaskItem task) =>
        Path.Combine(task.GetScanResultsFolder(), task.SeqTaskFilename() + DataUtilitiesBase.MsiExt);

    /// <summary>
    /// Finds any annotations files with valid annotation regions for the provided task.
    /// </summary>
    /// <param name="task">The task from which to draw information.</param>
    /// <param name="annoPathList">A list of annotation paths to check.</param>
    /// <returns>A list of file paths to valid annotations files.</returns>
    public static List<string> FindValidMSIAnnoPaths(TaskItem task, List<string> annoPathList)
    {
        var validAnnoPaths = new List<string>();
        // Throws if the task has no protocol.
        var currentRes = task.Protocol.MsiResolution.PixelSizeMicrons;

        foreach (var annoPath in annoPathList)
        {
            var scanID        = ReadScanID(ScanPathFromAnnotationPath(annoPath));
            var listToMeasure = AnnotationList.DeserializeFromFile(annoPath, scanID).Visit();
            // A file whose ready annotations are empty passes, since All over nothing is true;
            // resolutions must agree within 1e-05 microns.
            if (listToMeasure.Where(AnnotationRules.ReadyForAcquisition).All(x => DataExtensionHelper.Matches(x.Resolution, currentRes, 1e-05)))
            {
                validAnnoPaths.Add(annoPath);
            }
        }

        return validAnnoPaths;
    }

    /// <summary>
    /// Derives the path of the scan that belongs to an annotations file.
    /// </summary>
    /// <param name="annoPath">The path to the annotations file.</param>
    /// <returns>The path to the scan.</returns>
    public static string ScanPathFromAnnotationPath(string annoPath) => annoPath.Substring(0, annoPath.LastIndexOf(AnnotationsSuffix)) + DataUtilitiesBase.PelbeTorExt;

    /// <summary>
    /// Gets a list of valid scan folder sequence numbers.
    /// </summary>
    /// <param name="task">The task to find sub folders of.</param>
    /// <returns>A list of valid sequence numbers.</returns>
    public static IEnumerable<int> FindExistingScanSequenceNumbers(TaskItemBase task)
    {
        var seqList           = new List<int>();
        var existingScanPaths = FindExistingScanFolders(task);

        foreach (var scanPath in existingScanPaths)
        {
            if (ExtractSequenceNumber(scanPath, out var i))
            {
                seqList.Add(i);
            }
        }

        return seqList;
    }

    /// <summary>
    /// Finds the next sequence number that would be assigned should the task be scanned.
    /// </summary>
    /// <param name="task">The task to check the sub folders of.</param>
    /// <returns>
    /// If no SeqNum# folder is found, returns 1. Otherwise returns the maximum sequence number + 1.
    /// </returns>
    public static int FindNextScanSequenceNumber(TaskItemBase task)
    {
        var seqNos = FindExistingScanSequenceNumbers(task);
        // No numbered folders gives 1, so sequences start at 1; with folders 1 and 3, the result
        // is 4, not the gap 2.
        return seqNos.Count() == 0 ? 1 : seqNos.Max() + 1;
    }

    internal static bool ExtractSequenceNumber(string scanPath, out int i)
    {
        var seqNoRegex = new Regex(StringLocalizer.Get("TaskUtilities_FindNextScanSequenceNumber_Regex"));
        i = 0;
        // Only the folder or file name is matched, and the last match wins when the name holds
        // several.
        var matches = seqNoRegex.Matches(Path.GetFileName(scanPath));
        var count   = matches.Count;
        if (count > 0)
        {
            var parsedMatch = matches[count - 1];
            i = int.Parse(parsedMatch.Groups[1].Value);
        }

        return count > 0;
    }

    /// <summary>
    /// Returns whether this task is "empty" (no meaningful fields are set).
    /// </summary>
    /// <param name="task">Task to evaluate.</param>
    /// <returns>True, if the task is "empty"; False, otherwise.</returns>
    public static bool TaskIsEmpty(TaskItemBase task) =>
        string.IsNullOrWhiteSpace(task.SlideId) && string.IsNullOrWhiteSpace(task.SampleDescription) &&
        string.IsNullOrWhiteSpace(task.ProtocolName) && string.IsNullOrWhiteSpace(task.StudyName) &&
        string.IsNullOrWhiteSpace(task.Barcode)    && task.Task == TaskType.None;

    /// <summary>
    /// Determines whether a task has completed, regardless of whether that completion
    /// was successful, a success with warnings, or a failure.
    /// </summary>
    /// <param name="task">The task to evaluate.</param>
    /// <returns>True, if the task has definitively completed.</returns>
    public static bool TaskIsComplete(this TaskItemBase task) => task.CompletionStatus == TaskItemBase.Completion.Failure ||
                                                                 task.CompletionStatus == TaskItemBase.Completion.Warning ||
                                                                 task.CompletionStatus == TaskItemBase.Completion.Success;

    /// <summary>
    /// Examines all folders in the task path and returns a list of all Annotation Lists which non-exported annotations.
    /// </summary>
    /// <param name="task">The task to evaluate.</param>
    /// <returns>A List of paths to Annotation Lists with non-exported annotations.</returns>
    public static List<string> FindAnnoPathsWithPendingAnnotations(TaskItemBase task)
    {
        var results     = new List<string>();
        var existingSeq = FindExistingScanFolders(task);
        foreach (var seq in existingSeq)
        {
            var annoPath = AnnotationPath(seq);
            if (!File.Exists(annoPath))
            {
                continue;
            }

            var scanPath = FindExistingScanFilePath(seq);
            if (File.Exists(scanPath))
            {
                var id = ReadScanID(scanPath);
                var al = TryDeserializeFromFile(annoPath, id);
                // A null list from a lock timeout counts as no pending annotations.
                if (al?.Visit().Any(x => AnnotationRules.ReadyForAcquisition(x)) is true)
                {
                    results.Add(annoPath);
                }
            }
        }

        return results;
    }

    private static AnnotationList TryDeserializeFromFile(string path, Guid id)
    {
        var @lock = AnnotationList.GetLock(path);
        // The read lock guards against a concurrent writer; after the wait fails, null is returned
        // and the failure is logged.
        if (@lock.AcquireRead(10, 400))
        {
            try
            {
                if (File.Exists(path))
                {
                    return AnnotationList.DeserializeFromFile(path, id);
                }

                // A file removed between the earlier check and the lock yields an empty list
                // rather than an exception.
                return new AnnotationList(path, id);
            }
            finally
            {
                @lock.Release();
            }
        }

        Log.TraceError(StringLocalizer.Get("TaskUtilities_PendingAnnotations_Error"), path);
        return null;
    }

    private static string AnnotationPath(string scanFolder)
    {
        var pattern = string.Format(StringLocalizer.Get("TaskUtilities_AnnotationPath_Pattern"), AnnotationsSuffix);
        var files   = Directory.GetFiles(scanFolder, pattern);

        // A folder is expected to hold at most one annotations file; more than one throws.
        return files.Length == 0
                   ? string.Empty
                   : files.Length == 1
                       ? files[0]
                       : throw new Exception(StringLocalizer.Get("TaskUtilities_AnnotationPath_Exception") + scanFolder);
    }

    /// <summary>
    /// Gets the normal scan in a folder.
    /// </summary>
    /// <param name="scanFolder">The folder to search.</param>
    /// <returns>The complete path to the scan.</returns>
    public static string FindExistingScanFilePath(string scanFolder)
    {
        var pattern = string.Format(StringLocalizer.Get("TaskUtilities_AnnotationPath_Pattern"), DataUtilitiesBase.PelbeTorExt);
        var files   = Directory.GetFiles(scanFolder, pattern);

        return files.Length == 0
                   ? string.Empty
                   : files.Length == 1
                       ? files[0]
                       : throw new Exception(string.Format(StringLocalizer.Get("TaskUtilities_ScanPath_Exception"), scanFolder));
    }

    /// <summary>
    /// Gets the path for for an intermediate scan used to generate a combined enhanced scan.
    /// </summary>
    /// <param name="task">The task from which to draw information.</param>
    /// <param name="cycle">The cycle index that will be used to tag the path.</param>
    /// <returns>The path where the intermediate scan would be placed.</returns>
    public static string GetPostProcessingIntermediatePath(this TaskItemBase task, int? cycle = null)
    {
        // An explicit cycle overrides the task's own cycle index, allowing paths for other cycles.
        cycle ??= task.ImagingCycleIndex;

        var scanFileName =
            task.SeqTaskFilename(cycle);

        var scanSuffix = task.UsePostProcessing ? StringLocalizer.Get("TaskUtilities_GetPostProcessingIntermediatePath_Suffix") : string.Empty;

        return Path.Combine(task.GetScanFolder(), scanFileName + scanSuffix + DataUtilitiesBase.PelbeTorExt);
    }

    /// <summary>
    /// Provides a shortcut for checking whether a scan requires saving as a Word file.
    /// </summary>
    /// <param name="task">Task which resulted in a mixed scan.</param>
    /// <returns>True if it is based on user save settings, or a similar scan was enhanced.</returns>
    public static bool SaveFLScanInWordFormat(this TaskItemBase task) =>
        task.UsePostProcessing || task.Protocol.ScanSaturationProtectionType == SaturationProtectionType.EnhancedDynamicRange;

    /// <summary>
    /// Gets the default path to the scan.
    /// </summary>
    /// <param name="task">The task from which to draw information.</param>
    /// <returns>The path to the scan.</returns>
    public static string GetScanResultsPath(this TaskItemBase task)
    {
        string scanSuffix;
        var    mixedScan = task.Protocol != null && task.Protocol.UnmixingLibrary != null;
        // Unmixing takes precedence over enhanced dynamic range when both are set.
        if (mixedScan)
        {
            scanSuffix = StringLocalizer.Get("TaskUtilities_GetScanResultsPath_Mixed_Suffix");
        }
        else if (task.Protocol != null && task.Protocol.ScanSaturationProtectionType == SaturationProtectionType.EnhancedDynamicRange)
        {
            scanSuffix = StringLocalizer.Get("TaskUtilities_GetScanPath_Full_Suffix");
        }
        else
        {
            scanSuffix = string.Empty;
        }

        return Path.Combine(task.GetScanResultsFolder(), task.SeqTaskFilename() + scanSuffix + DataUtilitiesBase.PelbeTorExt);
    }

    /// <summary>
    /// Gets the default path to the directory containing the DRALAREN file of the scan.
    /// </summary>
    /// <param name="task">The task from which to draw information.</param>
    /// <returns>The directory containing the path to the scan.</returns>
    public static string GetScanResultsFolder(this TaskItemBase task) => task is TaskItem
                                                                             ? Path.Combine(task.GetStudyFolder(),
                                                                                            task.SlideId,
                                                                                            SequenceTag(task.SequenceNumber))
                                                                             : Path.Combine(task.GetStudyFolder(),
                                                                                            StringLocalizer.Get(
                                                                                                "TaskUtilities_GetScanResultsFolder_ForSnapshots"));

    /// <summary>
    /// Gets the ID of a scan at a given file path.
    /// </summary>
    /// <param name="path">The path to the scan to inspect.</param>
    /// <returns>A GUID with the unique scan identifier.</returns>
    public static Guid ReadScanID(string path)
    {
        Guid id;
        // Reads the identifier from the first frame; the file must hold at least one frame.
        using (var reader = new PelbeTor.PelbeTorReader(path, 200))
        {
            id = reader.SlideInfo.FrameInfo[0].Identifier;
        }

        return id;
    }

    /// <summary>
    /// Returns a tag for use in folders.
    /// </summary>
    /// <param name="seqNo">The sequence number to be formatted.</param>
    /// <returns>The formatted sequence tag.</returns>
    public static string SequenceTag(int seqNo)
    {
        // Zero marks an unassigned sequence; negative values pass through unchecked.
        if (seqNo == 0)
        {
            throw new ArgumentOutOfRangeException(StringLocalizer.Get("TaskUtilities_SequenceTag_Exception"));
        }

        return string.Format(StringLocalizer.Get("TaskUtilities_SequenceTag_Format"), seqNo);
    }

    private static string SeqTaskFilename(
        this TaskItemBase task,
        int? cycle = null)
    {
        cycle ??= task.ImagingCycleIndex;
        // A negative cycle means no per-cycle suffix.
        var cycleSuffix = cycle < 0
                              ? string.Empty
                              : string.Format(StringLocalizer.Get("TaskUtilities_SeqTaskFilename_Cycle"), cycle);
        // Snapshots format SequenceNumber directly, so they skip the zero check in SequenceTag.
        return task is SnapshotTaskItem
                   ? task.SlideId + string.Format(StringLocalizer.Get("TaskUtilities_SeqTaskFilename_Snapshot"), task.SequenceNumber)
                   : task.SlideId + StringLocalizer.Get("TaskUtilities_GetValidSlideID_Replacement") + SequenceTag(task.SequenceNumber) + cycleSuffix;
    }
}
