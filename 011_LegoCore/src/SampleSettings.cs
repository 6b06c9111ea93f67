using System.IO;
using Scanner.Data;

namespace Lego.Core
{
    /// <summary>
    /// Defines a class that contains settings (name, description, and experiment definition) for a sample
    /// </summary>
    public class SampleSettings
    {
        #region public properties
        /// <summary>
        /// Gets the sample associated with these settings
        /// </summary>
        public SampleCell SampleId { get; private set; }
        private void SPSetSampleId(SampleCell value) { SampleId = value; }

        /// <summary>
        /// Gets the number of cycles
        /// </summary>
        public int? NumCycles
        {
            get
            {
                // The property is read once into a local, so the null check and the read use the
                // same object.
                var ed = ExpDescription;
                if (ed == null)
                {
                    return null;
                }

                // This is null when no experiment is loaded; otherwise it is the loaded
                // description's total cycle count.
                return ed.TotalCycleCount;
            }
        }

        /// <summary>
        /// Gets the experiment name (experiment file name without the .exp extension)
        /// </summary>
        public string ExperimentName { get; private set; }

        private void SPSetExperimentName(string value) { ExperimentName = value; }

        /// <summary>
        /// Gets or sets the sample name
        /// </summary>
        public string SampleName { get; set; }

        /// <summary>
        /// Gets or sets the user entered sample description
        /// </summary>
        public string SampleDescription { get; set; }

        /// <summary>
        /// Gets the name of the experiment associated with this sample
        /// </summary>
        public string StudyName { get; private set; }
        private void SPSetStudyName(string value) { StudyName = value; }

        /// <summary>
        /// Gets a value indicating whether the experiment loaded for this sample is an RNA experiment
        /// </summary>
        public bool IsRNA { get { return ExpDescription is AcdRnaExperimentDescription; } }

        /// <summary>
        /// Gets a value indicating whether an experiment has been loaded
        /// </summary>
        public bool IsExperimentLoaded { get { return ExpDescription != null; } }

        /// <summary>
        /// Gets the experiment description
        /// </summary>
        public ExperimentDescription ExpDescription { get; internal set; }

        /// <summary>
        /// Gets the type of the saturation protection.
        /// </summary>
        /// <value>
        /// The type of the saturation protection.
        /// </value>
        public SaturationProtectionType SaturationProtectionType { get; set; } = SaturationProtectionType.Rapid;

        /// <summary>
        /// Gets the partially made part of the task item
        /// </summary>
        public TaskItem PartialTaskItem { get; private set; }
        private void SPSetPartialTaskItem(TaskItem value) { PartialTaskItem = value; }
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="SampleSettings" /> class.
        /// </summary>
        /// <param name="sampleId">The sample id.</param>
        /// <param name="expDescPath">The exp desc path.</param>
        /// <param name="isRna">if set to <c>true</c> [is rna].</param>
        public SampleSettings(SampleCell sampleId, string expDescPath = null, bool isRna = false)
        {
            // SampleDescription starts empty rather than null, so MakeTaskItem copies an empty
            // string when the user never enters one.
            SPSetSampleId(sampleId);
            SampleDescription = string.Empty;
            SetExperimentDescription(expDescPath, isRna);
        }
        #endregion

        #region Private methods

        #endregion

        #region Public methods

        /// <summary>
        /// Sets the experiment.
        /// </summary>
        /// <param name="expDescPath">The exp desc path.</param>
        /// <param name="isAcdRna">if set to <c>true</c> [is ACD rna].</param>
        public void SetExperimentDescription(string expDescPath, bool isAcdRna = false)
        {
            // A null or empty path clears all three values together, so IsExperimentLoaded,
            // StudyName and ExperimentName stay consistent.
            var isEmpty = string.IsNullOrEmpty(expDescPath);
            // The study name is the parent folder name. For example, a path ending in
            // "Study1\Exp1.exp" gives "Study1" here and "Exp1" as the experiment name.
            SPSetStudyName(isEmpty ? string.Empty : Directory.GetParent(expDescPath).Name);
            SPSetExperimentName(isEmpty ? string.Empty : Path.GetFileNameWithoutExtension(expDescPath));
            // The isAcdRna flag picks the subtype, and IsRNA is derived from that type alone. Any
            // failure to read the file surfaces from these constructors after the names are
            // already set.
            ExpDescription = isEmpty ? null : (isAcdRna ? new AcdRnaExperimentDescription(expDescPath) : new ExperimentDescription(expDescPath));
        }

        /// <summary>
        /// Creates a <see cref="TaskItem"/> for these settings.
        /// </summary>
        public void MakeTaskItem()
        {
            // Sample1 maps to slide location index 0; any other SampleCell value maps to 1.
            int sample = (SampleId == SampleCell.Sample1) ? 0 : 1;
            var scanValidator = new PhenoCyclerScanValidator(); 
            // The validator's Settings is set before GetScanNumber is called, so the scan number
            // is computed with these settings attached.
            scanValidator.SetValidator(new SampleValidator(ConfigHelperBase.ArchiveRoot, SampleId));
            scanValidator.GetValidator(SampleId).Settings = this;
            var item = new TaskItem
            {
                CompletionStatus = TaskItemBase.Completion.NotDone,
                ImagingCycleIndex = 0,
                Location = new SlideLocation(0, sample),
                SampleDescription = SampleDescription,
                SequenceNumber = scanValidator.GetValidator(SampleId).GetScanNumber(),
                SlideId = SampleName,
                StudyName = StudyName,
                ProtocolName = "TODO",
                Task = TaskType.Scan,
                UsePostProcessing = true
            };

            // The item is only stored, not returned. Callers read PartialTaskItem afterwards, and
            // each call replaces the previous item.
            SPSetPartialTaskItem(item);
        }
        #endregion

        /// <summary>
        /// Sets up the names of these settings for testing.
        /// </summary>
        internal void SetupForTest(string sampleName, string studyName, string experimentName)
        {
            // Unlike SetExperimentDescription, this sets the names without loading any experiment,
            // so ExpDescription is left unchanged.
            SampleName = sampleName;
            SPSetStudyName(studyName);
            SPSetExperimentName(experimentName);
            SampleDescription = string.Empty;
        }
    }
}
