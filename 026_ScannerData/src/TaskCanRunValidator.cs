/*
 * Decides whether a task item can run with the scanner's current filter setup, and returns the
 * first conflict found. Validate runs the steps in a fixed order: protocol present, then bands and
 * filters mounted, then, for MSI-regions-only tasks only, pending annotations. Each step writes
 * into a shared ref conflict and returns false to stop the chain. Some steps also change the task:
 * missing wedge offsets become PreflightWarning, and the annotation step sets SequenceNumber and
 * leaves a read lock held on the task.
 */
using System.Collections.Generic;
using System.Linq;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;

namespace Scanner.Data
{
    /// <summary> Validates that a scan can start without glitches or problems with how the Mango instrument is configured </summary>
    public class TaskCanRunValidator : BaseValidator
    {
        /// <summary>
        /// Its ScopeInfo supplies the mounted filters that protocol bands are matched against.
        /// </summary>
        IVectorizedSlideScanner m_scanner;

        public TaskCanRunValidator(IVectorizedSlideScanner scanner)
        {
            m_scanner = scanner;
        }

        public override Conflicts.Conflict Validate(TaskItem task)
        {
            // Skipped or empty tasks report no conflict and never touch the protocol.
            if (SkipValidation(task) || TaskUtilities.TaskIsEmpty(task)) return Conflicts.Conflict.None;

            Conflicts.Conflict conflict = Conflicts.Conflict.None;

            // Despite the name, false means the protocol is null. This check must come first
            // because every later step dereferences task.Protocol.
            if (TaskMissingProtocol(task, ref conflict) == false)
            {
                return conflict;
            }

            if (TaskMissingFilter(task, ref conflict) == false)
            {
                return conflict;
            }

            // The bool result is not used. The conflict it sets through ref is what gets returned.
            AnnotationsExistForMsiRegionsOnlyTask(task, ref conflict);
            return conflict;
        }

        private bool TaskMissingProtocol(TaskItem task, ref Conflicts.Conflict conflict)
        {
            if (task.Protocol == null)
            {
                conflict = Conflicts.Conflict.ProtocolUnreadable;
                return false;
            }
            return true;
        }

        private bool TaskMissingFilter(TaskItem task, ref Conflicts.Conflict conflict)
        {
            // Brightfield only needs a mounted brightfield filter, so the band checks below are
            // bypassed.
            if (task.Protocol.ImagingMode == EImagingMode.im_Brightfield)
            {
                if (!m_scanner.ScopeInfo.HasBrightfieldFilterMounted)
                {
                    conflict = Conflicts.Conflict.HWLacksFilter;
                    return false;
                }
                return true;
            }

            // Checks run in order, and the first failure's conflict is the one reported.
            if (CheckBands(task, ref conflict) == false)
                return false;

            if (ScanOnlyFilters(task, ref conflict) == false)
                return false;

            if (MsiOnlyFilters(task, ref conflict) == false)
                return false;

            return true; // all tests passed. filters all exist
        }

        private bool CheckBands(TaskItem task, ref Conflicts.Conflict conflict)
        {
            var protocol = task.Protocol;

            // MSI task types check only the MSI focus band. All other types check the overview
            // band and then the scan focus band, one call each, so the first missing band's
            // conflict is kept.
            if (task.Task == TaskType.AcquireMsiRegionsOnly ||
                task.Task == TaskType.ScanChooseMsiRegionsAndAcquire)
            {
                conflict = CheckFiltersExist(new[] { protocol.MsiFocusBand });
                if (conflict != Conflicts.Conflict.None)
                    return false;
            }
            else
            {
                conflict = CheckFiltersExist(new[] { protocol.OverviewBand });
                if (conflict != Conflicts.Conflict.None)
                    return false;

                conflict = CheckFiltersExist(new[] { protocol.ScanFocusBand });
                if (conflict != Conflicts.Conflict.None)
                    return false;
            }

            return true;
        }

        private bool ScanOnlyFilters(TaskItem task, ref Conflicts.Conflict conflict)
        {
            var protocol = task.Protocol;
            if (task.Task == TaskType.ScanOnly &&
                protocol.ImagingMode == EImagingMode.im_Fluorescence)
            {
                conflict = CheckBandsExist(protocol.ScanBands);
                if (conflict != Conflicts.Conflict.None)
                    return false;

                // Runs only after all bands are confirmed. A warning here never fails validation.
                SetupScanOnlyWedgeOffsets(task, protocol.ScanBands);
            }
            return true;
        }

        private bool MsiOnlyFilters(TaskItem task, ref Conflicts.Conflict conflict)
        {
            var protocol = task.Protocol;
            if (task.Task == TaskType.AcquireMsiRegionsOnly &&
                protocol.ImagingMode == EImagingMode.im_Fluorescence)
            {
                conflict = CheckBandsExist(protocol.MsiBands);
                if (conflict != Conflicts.Conflict.None)
                    return false;

                // The same warning setup is reused with the MSI bands.
                SetupScanOnlyWedgeOffsets(task, protocol.MsiBands);
            }
            return true;
        }

        private void SetupScanOnlyWedgeOffsets(TaskItem task, IEnumerable<SpectralSegmentBasis> msiBands)
        {
            System.Collections.Generic.List<string> missingBands;
            DataUtilitiesBase.GetWedgeOffsetPixels(msiBands, out missingBands);
            // A null or empty list leaves any existing PreflightWarning untouched. Otherwise, for
            // example, missing "A" and "B" become "A; B".
            if (missingBands != null && missingBands.Any())
            {
                task.PreflightWarning = string.Join("; ", missingBands);
            }
        }

        private bool AnnotationsExistForMsiRegionsOnlyTask(TaskItem task, ref Conflicts.Conflict conflict)
        {
            // Task types other than AcquireMsiRegionsOnly pass without looking at annotations.
            if (task.Task != TaskType.AcquireMsiRegionsOnly)
                return true; // only run filter for MSI regions Only scan

            var pendingPaths = TaskUtilities.FindAnnoPathsWithPendingAnnotations(task);
            // Exactly one valid pending annotation path is required. No pending paths, no valid
            // ones, or more than one valid path each map to a different conflict.
            if (pendingPaths.Count == 0)
            {
                conflict = Conflicts.Conflict.NoPendingAnnotations;
                return false;
            }

            var validCandidates = TaskUtilities.FindValidMSIAnnoPaths(task, pendingPaths);
            if (validCandidates.Count == 0)
            {
                conflict = Conflicts.Conflict.IncorrectMSIProtocolObjective;
                return false;
            }

            if (validCandidates.Count > 1)
            {
                conflict = Conflicts.Conflict.AmbiguousScanSelection;
                return false;
            }

            // one and only one match found. mutate task item
            int seqNum;
            // The call's return value is ignored, so SequenceNumber takes whatever value the out
            // parameter receives.
            TaskUtilities.ExtractSequenceNumber(validCandidates[0], out seqNum);
            task.SequenceNumber = seqNum;

            try
            {
                // AcquireReadLock throws TimeoutException when it cannot get the lock. On success
                // the lock stays held by the task item until it is released.
                task.AcquireReadLock(); // acquire a read lock on the anno and lock it to the Item
            }
            catch (System.TimeoutException)
            {
                conflict = Conflicts.Conflict.AnnotationLockFailed; // we can't run the scan, but show error
                return false;
            }
            return true;
        }

        private Conflicts.Conflict CheckBandsExist(IEnumerable<SpectralSegmentBasis> spectralSegmentBases)
        {
            // The null test comes first so Any and Count are never called on null. An empty set or
            // any null entry is treated as a protocol with a missing filter.
            if (spectralSegmentBases == null || spectralSegmentBases.Any(x => x is null) || spectralSegmentBases.Count() == 0)
            {
                return Conflicts.Conflict.ProtocolMissingFilter;
            }

            // Each band becomes its excited band ID string, checked the same way as the focus
            // bands.
            return CheckFiltersExist(spectralSegmentBases
                .Select(x => x.ExcitedBandIDString()));
        }

        private Conflicts.Conflict CheckFiltersExist(IEnumerable<string> filters)
        {
            // If there is a blank spelled filter name
            if (filters.Any(string.IsNullOrWhiteSpace))
            {
                // A blank name is reported as a protocol fault before the hardware is consulted.
                return Conflicts.Conflict.ProtocolMissingFilter;
            }

            // if the hardware doesn't have the filter
            var available = m_scanner.ScopeInfo.Filters.SelectMany(x => x.AllExcitedFilters().Select(o => o.IDString));
            // Every requested ID must appear among the excited filters of all mounted filters. For
            // example, requesting "X" and "Y" with only "X" mounted gives HWLacksFilter.
            if (filters.All(available.Contains) == false)
            {
                return Conflicts.Conflict.HWLacksFilter;
            }

            return Conflicts.Conflict.None;
        }

    }

}
