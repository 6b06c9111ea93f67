using System;

namespace Scanner.Data
{
    /// <summary>
    /// General task info from which most logic is derived 
    /// </summary>
    public abstract class TaskItemBase : IDisposable
    {

        public enum Completion
        {
            Ignored, Pending, Invalid, InProgress, Success, Failure, Warning, SuccessNoImages, Queued, NotDone, Processed, SuccessWithAcquisitionWarning = Warning
        }

        #region Private Members

        private string m_protocolName;
        private Protocol m_protocol; // may be null
        private string m_slideId;
        private TaskType m_task;

        private Completion m_completionStatus; // updated by the gui thread (validators)
        private string m_preflightWarning; // updated by the gui thread (validators)
        private string m_errorMsg;
        private string m_barcodeFromFile;
        private SlideLocation m_location;
        private string m_studyName;
        private string m_sampleDescription;
        private string m_barcode;
        private int m_sequenceNumber;
        private Conflicts.Conflict m_conflict;
        private int m_imagingCycleIndex;
        private bool m_usePostProcessing;

        /// <summary>
        /// Gets a short description of the task and its status
        /// </summary>
        public override string ToString()
        {
            return string.Format("Task {0} is in status {1} ", Task, CompletionStatus);
        }

        #endregion /Private Members

        /// <summary> Create an empty task item </summary>
        protected TaskItemBase()
        {
            // A new item starts as Invalid, so it counts as not yet verified. Sequence numbers
            // start at 1, and ImagingCycleIndex is -1 until a cycle is set.
            Task = TaskType.None;
            SequenceNumber = 1;
            Barcode = string.Empty;
            Conflict = Conflicts.Conflict.None;
            CompletionStatus = Completion.Invalid;  // just say that this wasn't verified to the start yet.
            UsePostProcessing = false;
            ImagingCycleIndex = -1;
        }

        #region Public Properties

        /// <summary> The overall status of this Scan task(pending, successful or failed) </summary>
        public Completion CompletionStatus
        {
            get { return m_completionStatus; }
            set { m_completionStatus = value; }
        }

        /// <summary> A message that will not prevent task from running </summary>
        public string PreflightWarning
        {
            get { return m_preflightWarning; }
            set { m_preflightWarning = value; }
        }

        /// <summary> The error message from the scan, if any. </summary>
        public string ErrorMsg
        {
            get { return m_errorMsg; }
            set { m_errorMsg = value; }
        }

        /// <summary> Barcode from the file </summary>
        public string BarcodeFromFile
        {
            get { return m_barcodeFromFile; }
            set { m_barcodeFromFile = value; }

        }

        /// <summary> Get location of this item. </summary>
        public SlideLocation Location
        {
            get { return m_location; }
            set { m_location = value; }
        }

        /// <summary> The Study  Name if known</summary>
        public string StudyName
        {
            get { return m_studyName; }
            set { m_studyName = value; }
        }

        /// <summary> The Description of the sample </summary>
        public string SampleDescription
        {
            get { return m_sampleDescription; }
            set { m_sampleDescription = value; }
        }

        /// <summary> barcode from the API </summary>
        public string Barcode
        {
            get { return m_barcode; }
            set { m_barcode = value; }
        }

        /// <summary> Used for multi-task input. When a region is added
        ///           the sequence number is maintained </summary>
        public int SequenceNumber
        {
            get { return m_sequenceNumber; }
            set { m_sequenceNumber = value; }
        }

        /// <summary> The conflict. A task item is not runnable in all of these cases </summary>
        public Conflicts.Conflict Conflict
        {
            get { return m_conflict; }
            set { m_conflict = value; }
        }

        /// <summary> One-based slot number for display, 0 if the location is unknown. </summary>
        public int SlotForDisplay
        {
            // Slot is zero-based, so slot 0 shows as 1. The value 0 is kept to mean no location.
            get { return Location != null ? Location.Slot + 1 : 0; }
        }

        /// <summary> null or empty string ok </summary>
        public string ConflictForDisplay
        {
            get
            {
                // Finished states show a fixed result text. All other states show the conflict
                // text.
                switch (CompletionStatus)
                {
                    case Completion.Success:
                        return "OK";

                    case Completion.Warning:
                        return "OK, with warnings";

                    case Completion.Failure:
                        return "Failed";
                }
                return Conflicts.GetConflictString(Conflict);
            }
        }

        /// <summary> during SlideBatch and MultiMsCellScan tasks, this tells which imaging cycle we are on </summary>
        public int ImagingCycleIndex
        {
            get { return m_imagingCycleIndex; }
            set { m_imagingCycleIndex = value; }
        }

        /// <summary> In MSI-capable MMSlide instruments, we will use post-processing as an option </summary>
        public bool UsePostProcessing
        {
            get { return m_usePostProcessing; }
            set { m_usePostProcessing = value; }
        }

        /// <summary> The name of the protocol without extension. Empty if not set </summary>
        public string ProtocolName
        {
            get
            {
                // Returns the name without its extension, for example "abc.ext" becomes "abc",
                // where ".ext" is the protocol extension. Empty is returned for a null or blank
                // value.
                if (String.IsNullOrWhiteSpace(m_protocolName))
                {
                    return String.Empty;
                }

                return System.IO.Path.GetFileNameWithoutExtension(m_protocolName);
            }
            set
            {
                // The name is stored with the protocol extension, so the Protocol getter can build
                // a file path straight from it. Any change clears the completion status.
                if (string.IsNullOrWhiteSpace(value))
                {
                    m_protocolName = String.Empty;
                }
                else
                {
                    if (!value.EndsWith(ConfigHelperBase.ProtocolExtension))
                    {
                        m_protocolName = value + ConfigHelperBase.ProtocolExtension;
                    }
                    else
                    {
                        m_protocolName = value;
                    }
                }

                ResetCompletionStatus();
            }
        }

        /// <summary>  Name of slide </summary>
        public string SlideId
        {
            get { return m_slideId; }
            set
            {
                // Null stays null; other values are trimmed. Status resets only when the trimmed
                // value actually changes.
                string trimmed = value?.Trim();
                if (m_slideId != trimmed)
                {
                    m_slideId = trimmed;
                    ResetCompletionStatus();
                }
            }
        }

        /// <summary> the type of task </summary>
        public TaskType Task
        {
            get { return m_task; }
            set
            {
                m_task = value;
                ResetCompletionStatus();
            }
        }

        /// <summary> The protocol. may be null. Loaded from disk when not set </summary>
        public Protocol Protocol
        {
            get
            {
                // Without a set protocol, this loads from disk on every read and does not cache.
                // It returns null if the file is missing, so callers must handle null.
                if (m_protocol == null && !String.IsNullOrEmpty(m_protocolName))
                {
                    var path = System.IO.Path.Combine(ConfigHelperBase.ArchiveRoot, StudyName ?? String.Empty, m_protocolName);
                    if (!System.IO.File.Exists(path))
                        return null;

                    return Protocol.Load(path); // disk load

                }
                return m_protocol;
            }
            set
            {
                m_protocol = value; // may be null
                ResetCompletionStatus();
            }
        }

        #endregion /Public Members

        /// <summary> Clears the completion status and the error message </summary>
        protected void ResetCompletionStatus()
        {
            // Any change to a key field sends the task back to Invalid, so validation has to run
            // again.
            CompletionStatus = Completion.Invalid;
            ErrorMsg = String.Empty;
        }
        public abstract void Dispose();
    }

}
