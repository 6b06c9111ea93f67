using System;
using System.IO;
using System.Linq;

namespace Scanner.Data
{
    /// <summary> Validates that all necessary data has been provided to start a scan. </summary>
    public class TaskCompleteValidator : BaseValidator
    {
        /// <summary>
        /// Checks run in order and stop at the first failure: task type, study, protocol file, then
        /// slide ID.
        /// </summary>
        public override Conflicts.Conflict Validate(TaskItem task)
        {
            if (SkipValidation(task) || TaskUtilities.TaskIsEmpty(task)) return Conflicts.Conflict.None;
            Conflicts.Conflict conflict = Conflicts.Conflict.None;

            if (!TaskTypeSpecified(task, ref conflict))
                return conflict;

            // Must come before the protocol check, because the protocol path is built from
            // StudyName.
            if (!StudyValid(task, ref conflict))
                return conflict;

            if (!SelectedProtocolValid(task, ref conflict))
                return conflict;

            SlideIdValid(task, ref conflict);
            return conflict;
        }

        /// <summary> task type was not set or was read in invalid</summary>
        private bool TaskTypeSpecified(TaskItem task, ref Conflicts.Conflict conflict)
        {
            // Only these two task types can run here. None and every other type count as a missing
            // task.
            if (task.Task == TaskType.ScanOnly || task.Task == TaskType.AcquireMsiRegionsOnly) return true;

            conflict = Conflicts.Conflict.MissingTask;
            return false;
        }

        /// <summary> Study name must be specified and folder must exist in ARCHIVE </summary>
        private bool StudyValid(TaskItem task, ref Conflicts.Conflict conflict)
        {
            bool ok = true;

            if (String.IsNullOrWhiteSpace(task.StudyName))
            {
                ok = false;
                conflict = Conflicts.Conflict.MissingStudy;
            }
            else if (Directory.Exists(Path.Combine(ConfigHelperBase.ArchiveRoot, task.StudyName)) == false)
            {
                ok = false;
                conflict = Conflicts.Conflict.StudyNotOnDisk;
            }
            return ok;
        }

        /// <summary> Protocol name must be specified and specific protocol file must exist </summary>
        private bool SelectedProtocolValid(TaskItem task, ref Conflicts.Conflict conflict)
        {
            bool ok = true;
            if (string.IsNullOrWhiteSpace(task.ProtocolName))
            {
                ok = false;
                conflict = Conflicts.Conflict.MissingProtocol;
            }
            else
            {
                // ProtocolName comes back without its extension, so the extension is added again
                // before the file lookup.
                string path = Path.Combine(ConfigHelperBase.ArchiveRoot, task.StudyName, task.ProtocolName);
                if (!path.EndsWith(ConfigHelperBase.ProtocolExtension))
                {
                    path += ConfigHelperBase.ProtocolExtension;
                }
                if (File.Exists(path) == false)
                {
                    ok = false;
                    conflict = Conflicts.Conflict.ProtocolNotOnDisk;
                }
            }
            return ok;
        }

        /// <summary> Slide ID must be specified and free of invalid path characters</summary>
        private bool SlideIdValid(TaskItem task, ref Conflicts.Conflict conflict)
        {
            bool ok = true;
            if (string.IsNullOrWhiteSpace(task.SlideId))
            {
                ok = false;
                conflict = Conflicts.Conflict.MissingSlideID;
            }
            else if (FenteRia.FileUtil.InvalidPathCharacters.Any(c => task.SlideId.Contains(c)))
            {
                ok = false;
                conflict = Conflicts.Conflict.InvalidSlideID;
            }
            return ok;
        }


    }
}
