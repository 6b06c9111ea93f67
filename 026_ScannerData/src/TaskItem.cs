using FenteRia;
using Mango.Data;
using System;
using System.IO;

namespace Scanner.Data
{
    /// <summary> Application agnostic data item </summary>
    public class TaskItem : TaskItemBase
    {
        /// <summary>
        /// Null whenever no lock is held. ReleaseAnnoLock puts it back to null.
        /// </summary>
        public ReaderWriterLock m_annoLock;

        public TaskItem() { }

        public TaskItem(TaskItem taskItem)
        {
            Protocol = taskItem.Protocol;       // may be null already
            ProtocolName = taskItem.ProtocolName;
            SlideId = taskItem.SlideId;
            Task = taskItem.Task;
            Barcode = taskItem.Barcode;
            BarcodeFromFile = taskItem.BarcodeFromFile;
            CompletionStatus = taskItem.CompletionStatus;
            Conflict = taskItem.Conflict;
            ErrorMsg = taskItem.ErrorMsg;
            ImagingCycleIndex = taskItem.ImagingCycleIndex;
            Location = taskItem.Location;
            PreflightWarning = taskItem.PreflightWarning;
            SampleDescription = taskItem.SampleDescription;
            SequenceNumber = taskItem.SequenceNumber;
            StudyName = taskItem.StudyName;
            UsePostProcessing = taskItem.UsePostProcessing;
        }

        /// <summary> This task will start a scan and this process may still have a handle
        /// that the HW will need in the future. Don't turn off the HW. </summary>

        public void ReleaseAnnotationLockIfNotMsiOnly()
        {
            // The lock is kept only for a conflict-free MSI-regions-only task, which still needs
            // its annotations. Every other case releases it.
            if (Conflict != Conflicts.Conflict.None || Task != TaskType.AcquireMsiRegionsOnly)
            {
                ReleaseAnnoLock();
            }
        }

        /// <summary> Put a read lock - for SAVING </summary>
        public void AcquireReadLock()
        {
            // A second call does nothing while a lock is already held, even if the held lock is a
            // write lock.
            if (m_annoLock != null) return; // currently reserved, right now

            string expectedRoot = TaskUtilities.AnnotationsPathForExistingScan(this);
            m_annoLock = AnnotationList.GetLock(expectedRoot);

            // Retries with the arguments 10 and 400. Failure throws TimeoutException, which the
            // validator turns into AnnotationLockFailed.
            if (!m_annoLock.AcquireRead(10, 400))
            {
                // can't lock the file, bailey my friend!
                m_annoLock = null;
                throw new System.TimeoutException($"Could not lock annotation file for {expectedRoot}");
            }
        }

        /// <summary> Put a write lock on the item - for SCANNING </summary>
        public void AcquireWriteLock()
        {
            string expectedRoot = TaskUtilities.AnnotationsPathForExistingScan(this);
            // Reuses a held read lock object and asks it for write access, rather than taking a
            // new lock.
            if (m_annoLock == null)
            {
                // grab it
                m_annoLock = AnnotationList.GetLock(expectedRoot);
            }

            if (!m_annoLock.AcquireWrite(10, 400))
            {
                // can't lock the file, bailey my friend!
                throw new TimeoutException($"Could not lock annotation for file {expectedRoot}");
            }
        }

        /// <summary> Release lock to file after read happens (post scan) </summary>
        public void ReleaseAnnoLock()
        {
            if (m_annoLock != null)
            {
                m_annoLock.ReleaseAll();
                m_annoLock = null;
            }
        }

        /// <summary> after a MSI-Region scan starts, it is safe to delete the ANNO lock file </summary>
        public void DeleteAnnoLockFile()
        {
            // The lock file path is the annotations path with the AnnoLocker suffix added. Nothing
            // happens if the file is absent.
            string expectedLock = TaskUtilities.AnnotationsPathForExistingScan(this) + AnnotationList.AnnoLocker;
            if (File.Exists(expectedLock))
                File.Delete(expectedLock);
        }

        public override void Dispose()
        {
            ReleaseAnnoLock();
        }
    }

}
