using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lego.Util;
using Scanner.Data;

namespace Lego.Core
{
    /// <summary>
    /// Model used in the dialog to load an experiment 
    /// </summary>
    public partial class ExperimentDesignLoadModel
    {
        public ExperimentDesignLoadModel(int hardwareVersion)
        {
            HardwareVersion = hardwareVersion;
            TargetCell = SampleCell.Sample1;
            // Runs at construction, so a missing or unreadable archive root fails here as an
            // exception from Directory rather than later in the dialog.
            UpdateStudiesAndExperiments();

        }

        public int HardwareVersion { get; }

        /// <summary>
        /// The target cell about to be run
        /// </summary>
        public SampleCell TargetCell { get; set; }

        /// <summary>
        /// If the target cell is an RNA24 target, this will need to be set to true in the ViewModel step.
        /// </summary>
        public bool IsRNA12Only { get; set; }

        public bool LoadButtonEnabled { get; set; }

        /// <summary>
        /// Available studies given the models current information, only folders, no files
        /// </summary>
        public List<string> AvailableStudies { get; set; }

        /// <summary>
        /// The study currently selected for experiment design - used to create a pathway
        /// </summary>
        public string SelectedStudy
        {
            get => m_selectedStudy;
            set
            {
                m_selectedStudy = value;
                // Every assignment rescans the study folder, even when the same study is set
                // again; null or empty leaves the previous lists untouched.
                GetStudyExperimentDesigns();
            }
        }

        /// <summary>
        /// The experiment design within <see cref="SelectedStudy"/>
        /// </summary>
        public string SelectedExperimentDesign
        {
            get => m_selectedExperimentDesign;
            set => m_selectedExperimentDesign = value;
        }

        /// <summary>
        /// Whether there are any experiments in the current study directory
        /// </summary>
        public bool EmptyStudy => m_studyExperimentDesignsNameToType.Count == 0;

        /// <summary>
        /// List of experiment design file names this code cannot interpret 
        /// </summary>
        public List<string> UnusableExperiments { get; private set; }

        /// <summary>
        /// experiments that pertain to all cell formats 
        /// </summary>
        public List<string> FilteredExperiments
        {
            get
            {
                // Only RNA12 designs are offered when the flag is set; otherwise only Protein
                // designs are, so designs of any other type never appear.
                if (IsRNA12Only)
                {
                    return GetCodexExperimentsList();
                }
                return GetProteinExperimentsList();
            }
        }

        /// <summary>
        /// @VisibleForTesting
        /// </summary>
        public List<string> GetAvailableStudies()
        {
            // Returns folder names only, not full paths, so SelectedStudy must be recombined with
            // ArchiveRoot before use.
            var directories = Directory.GetDirectories(ConfigHelperBase.ArchiveRoot);
            return directories.Select(Path.GetFileName).ToList();
        }

        /// <summary>
        /// The model calls this method when <see cref="SelectedStudy"/> is changed.
        /// </summary>
        public void GetStudyExperimentDesigns()
        {
            // Without a study there is nothing to scan, and the dictionary stays as it was, which
            // is null before the first real study is chosen.
            if (string.IsNullOrEmpty(SelectedStudy)) { return; }

            // The search is limited to the top level of the study folder and matches the design
            // extension only.
            var experimentDesigns =
                Directory.GetFiles(Path.GetFullPath(Path.Combine(ConfigHelperBase.ArchiveRoot, SelectedStudy)),
                    $"*{LegoUtil.EXPERIMENT_DESIGN_EXTENSION}");
            // Both collections are replaced rather than cleared, so results from a previously
            // selected study never mix with the new one.
            m_studyExperimentDesignsNameToType = new Dictionary<string, ExperimentType>();
            UnusableExperiments = new List<string>();
            foreach (var experimentDesign in experimentDesigns)
            {
                try
                {
                    var expDescription = new ExperimentDescription(experimentDesign);
                    // Add throws on a repeated name, so a second file with the same name would
                    // land in UnusableExperiments as well.
                    m_studyExperimentDesignsNameToType.Add(Path.GetFileNameWithoutExtension(experimentDesign), expDescription.XpdType);
                }
                catch (Exception)
                {
                    // Any failure to read a design, or a duplicate name, files it here by name
                    // rather than aborting the scan.
                    UnusableExperiments.Add(Path.GetFileNameWithoutExtension(experimentDesign));
                }
            }
        }

        /// <summary>
        /// Extract the experiments with type Protein
        /// </summary>
        private List<string> GetProteinExperimentsList()
        {
            return GetExperimentsByType(ExperimentType.Protein);
        }
        
        /// <summary>
        /// Extract the experiments with type Codex
        /// </summary>
        private List<string> GetCodexExperimentsList()
        {
            return GetExperimentsByType(ExperimentType.RNA12);
        }

        private List<string> GetExperimentsByType(ExperimentType xpdType)
        {
            // Dictionary order is not guaranteed, so callers should not rely on the order of the
            // returned names.
            return m_studyExperimentDesignsNameToType.Where(e => e.Value == xpdType).Select(e => e.Key).ToList();
        }

        private Dictionary<string, ExperimentType> m_studyExperimentDesignsNameToType;
        private string m_selectedStudy;
        private string m_selectedExperimentDesign;
    }
}
