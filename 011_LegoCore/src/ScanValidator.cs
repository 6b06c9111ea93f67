/*
 * Tracks the current task, study, scan setting and slide ID, raises a change event for each, and
 * decides whether a scan can start. Setting Study resets Protocol. Reading ErrorMsg or IsValid on
 * the base runs Validate. For a scan, Validate checks the fields in a fixed order, loads the
 * chosen protocol file from the archive, and finally checks the slide ID for characters not
 * allowed in paths. ScanNumber derives the next scan number from the slide folder named by
 * SlideID.
 */
using Lego.Util;
using Microsoft.Win32;
using Scanner.Data;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Lego.Core
{
    public class ScanValidator : ScanValidatorBase
    {
        #region Events

        /// <summary>
        /// Each event fires only when its property's value actually changes, using an ordinal
        /// string comparison for the strings, so assigning the same value again raises nothing.
        /// </summary>
        public event Action<TaskType> TaskChangedEvent;
        public event Action<string> ProtocolChangedEvent;
        public event Action<string> SlideIDChangedEvent;

        #endregion

        #region Constructors

        /// <summary>
        /// Study is set through the property rather than a field so the base creates its empty
        /// slide cache, which GenerateScanNumber reads later.
        /// </summary>
        public ScanValidator(string dataDirectory) : base(dataDirectory)
        {
            _task = TaskType.None;
            Study = string.Empty;
            _protocol = string.Empty;
            _slideId = string.Empty;
        }

        #endregion


        #region External properties
        /// <summary>
        /// Recomputed on every read and touches the file system; GenerateScanNumber describes how
        /// the number is chosen.
        /// </summary>
        public override int ScanNumber => GenerateScanNumber(SlideID);

        public override string Study
        {
            get => base.Study;
            set
            {
                base.Study = value;
                // The protocol path is built under the study, so any change of study clears the
                // scan setting; this raises ProtocolChangedEvent if a setting was chosen.
                Protocol = string.Empty;
            }
        }

        public TaskType Task
        {
            get => _task;
            set
            {
                if (_task != value)
                {
                    _task = value;
                    TaskChangedEvent?.Invoke(_task);
                }
            }
        }

        public string Protocol
        {
            get => _protocol;
            set
            {
                if (!string.Equals(_protocol, value))
                {
                    _protocol = value;
                    ProtocolChangedEvent?.Invoke(_protocol);
                }
            }
        }

        public string SlideID
        {
            get => _slideId;
            set
            {
                if (!string.Equals(_slideId, value))
                {
                    _slideId = value;
                    SlideIDChangedEvent?.Invoke(_slideId);
                }
            }
        }

        #endregion

        #region Private variables
        private TaskType _task;
        private string _protocol;
        private string _slideId;
        #endregion

        internal static string MISSING_STUDY = "Study is empty.";
        internal static string MISSING_PROTOCOL = "Scan Setting is empty.";
        internal static string MISSING_SLIDEID = "Slide ID is empty.";
        internal static string INVALID_SLIDEID = "Invalid characters in Slide ID:";
        #region Validation

        #region Base Overrides

        protected override void Validate(out string errorMessage)
        {
            // Runs on each ErrorMsg or IsValid read, so the None branch clears all three fields
            // every time, raising change events for any that were still set.
            switch (_task)
            {
                case TaskType.None:
                    Study = string.Empty;
                    Protocol = string.Empty;
                    SlideID = string.Empty;

                    errorMessage = string.Empty;
                    break;
                case TaskType.Scan:
                    ValidateScan(out errorMessage);

                    // Path-unsafe characters in the slide ID are checked only after the other
                    // checks pass, so at most one message is returned.
                    if (string.IsNullOrEmpty(errorMessage))
                    {
                        ValidateFileSafeName(SlideID, INVALID_SLIDEID, out errorMessage);
                    }
                    break;
                default:
                    // Any task other than None and Scan is logged and then thrown, so reading
                    // ErrorMsg or IsValid in that state throws.
                    string warning = $"Task type not implemented ({_task}).";

                    FenteRia.Log.TraceWarning(warning);
                    throw new InvalidOperationException(warning);

            }
        }

        #endregion

        #region Task validators

        /// <summary>
        /// Stops at the first failure, in this order: study, scan setting, the protocol file
        /// itself, then slide ID. An empty result means every check passed.
        /// </summary>
        private void ValidateScan(out string errorMessage)
        {
            errorMessage = string.Empty;

            if (string.IsNullOrEmpty(Study))
            {
                errorMessage = MISSING_STUDY;
                return;
            }

            if (string.IsNullOrEmpty(_protocol))
            {
                errorMessage = MISSING_PROTOCOL;
                return;
            }

            ValidateMangoExposureScanProtocol(out errorMessage);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                return;
            }

            if (string.IsNullOrEmpty(_slideId))
            {
                errorMessage = MISSING_SLIDEID;
                return;
            }
        }

        #endregion

        #region General methods

        private void ValidateMangoExposureScanProtocol(out string error)
        {
            error = string.Empty;

            // The protocol file is looked up under the archive root, not the data directory used
            // for slides, as study folder, then protocol name plus extension.
            Scanner.Data.Protocol scanProtocol = Scanner.Data.Protocol.Load(Path.Combine(ConfigHelperBase.ArchiveRoot, Study, Protocol + ConfigHelperBase.ProtocolExtension));
            if (scanProtocol == null)
            {
                error = "Protocol not found.";
                return;
            }

            // A protocol that loads but uses saturation protection is rejected with a message
            // asking for another choice.
            if (ProtocolHelpers.UseSaturationProtection(scanProtocol.ScanSaturationProtectionType))
            {
                error = $"Custom Exposure Protocols are not supported by {LegoUtil.FUSION_BRAND_NAME} Instruments.\n" +
                        $"Please select a different protocol.";
                return;
            }
        }

        #endregion

        #endregion

    }
}
