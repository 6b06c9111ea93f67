using Norvevik.Data;

namespace Mango.Data
{
    // Change keys raised by regions, classification and segmentation. Each equals the key that
    // Norvevik.Data.FieldVanChangedExtensions tests, so the change queries there recognise them.
    public partial class FieldVanChangeType
    {
        public const string TrainingRegionsChange = FieldVanChangedExtensions.inFormTrainingRegionModified;
        public const string ClassMap = FieldVanChangedExtensions.inFormClassMapAdded;
        public const string NucleusIntensities = FieldVanChangedExtensions.inFormNucSegAdded;
        public const string CytoplasmIntensities = FieldVanChangedExtensions.inFormCytoSegAdded;
        public const string MembraneIntensities = FieldVanChangedExtensions.inFormMembraneSegAdded;
        public const string PhenotypeResults = FieldVanChangedExtensions.inFormPhenotypeResultsAdded;

        /// <summary>Keys for added, modified, removed and finished regions of each kind.</summary>
        public static class ExtraRegionChangeTypes
        {
            public const string add_edit_region = FieldVanChangedExtensions.inFormEditRegionAdded;
            public const string mod_edit_region = FieldVanChangedExtensions.inFormEditRegionModified;
            public const string remove_edit_region = FieldVanChangedExtensions.inFormEditRegionRemoved;
            public const string finish_edit_region = FieldVanChangedExtensions.inFormEditRegionFinished;

            public const string add_training_region = FieldVanChangedExtensions.inFormTrainingRegionAdded;
            public const string mod_training_region = FieldVanChangedExtensions.inFormTrainingRegionModified;
            public const string remove_training_region = FieldVanChangedExtensions.inFormTrainingRegionRemoved;
            public const string finish_training_region = FieldVanChangedExtensions.inFormTrainingRegionFinished;

            public const string add_proc_region = FieldVanChangedExtensions.dvct_ProcessRegionAdded;
            public const string mod_proc_region = FieldVanChangedExtensions.dvct_ProcessRegionModified;
            public const string remove_proc_region = FieldVanChangedExtensions.dvct_ProcessRegionRemoved;
            public const string finish_proc_region = FieldVanChangedExtensions.dvct_ProcessRegionFinished;

            public const string add_spectral_region = FieldVanChangedExtensions.inFormSpectralRegionAdded;
            public const string mod_spectral_region = FieldVanChangedExtensions.inFormSpectralRegionModified;
            public const string remove_spectral_region = FieldVanChangedExtensions.inFormSpectralRegionRemoved;
            public const string finish_spectral_region = FieldVanChangedExtensions.inFormSpectralRegionFinished;

            public const string add_thresh_region = FieldVanChangedExtensions.inFormThresholdRegionAdded;
            public const string mod_thresh_region = FieldVanChangedExtensions.inFormThresholdRegionModified;
            public const string remove_thresh_region = FieldVanChangedExtensions.inFormThresholdRegionRemoved;
            public const string finish_thresh_region = FieldVanChangedExtensions.inFormThresholdRegionFinished;

            public const string add_class_region = FieldVanChangedExtensions.inFormManualClassRegionAdded;
            public const string mod_class_region = FieldVanChangedExtensions.inFormManualClassRegionModified;
            public const string remove_class_region = FieldVanChangedExtensions.inFormManualClassRegionRemoved;
            public const string finish_class_region = FieldVanChangedExtensions.inFormManualClassRegionFinished;
        }
    }
}
