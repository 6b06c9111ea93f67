/*
 * Defines a fixed set of string tags that mark what changed on a field, and answers yes/no
 * questions about a FieldVanChangeType by testing whether it holds a given tag. Every single-tag
 * test calls Contains on the change set with one of the constants below. The constant's value is
 * therefore the only link between building a change set and checking it. Most region kinds have
 * Added, Modified, Removed and Finished tags plus a Changed test that ORs them; other tags stand
 * alone. The class holds only constants, so the tests can be called in any order and any number of
 * times.
 */
using System;
using System.Linq;
using Mango.Data;

namespace Norvevik.Data
{
    public static class FieldVanChangedExtensions
    {
        /// <summary>
        /// Each tag's value is spelled exactly like its constant name. If a value changes, any
        /// change set built with the old string no longer matches these tests.
        /// </summary>
        public const string inFormTrainingRegionAdded = "inFormTrainingRegionAdded";
        public const string inFormTrainingRegionModified = "inFormTrainingRegionModified";
        public const string inFormTrainingRegionRemoved = "inFormTrainingRegionRemoved";
        public const string inFormTrainingRegionFinished = "inFormTrainingRegionFinished";
        /// <summary>
        /// Class info has only a Modified tag, with no Added, Removed or Finished partner.
        /// </summary>
        public const string inFormClassInfoModified = "inFormClassInfoModified";

        /// <summary>
        /// The edit-region tags are tested one at a time in this class; no combined Changed test
        /// covers them.
        /// </summary>
        public const string inFormEditRegionAdded = "inFormEditRegionAdded";
        public const string inFormEditRegionModified = "inFormEditRegionModified";
        public const string inFormEditRegionRemoved = "inFormEditRegionRemoved";
        public const string inFormEditRegionFinished = "inFormEditRegionFinished";

        /// <summary>
        /// These two groups use the dvct_ prefix instead of inForm, so a check must use the exact
        /// constant, prefix included.
        /// </summary>
        public const string dvct_ComponentMinMaxChanged = "dvct_ComponentMinMaxChanged";
        public const string dvct_ProcessRegionAdded = "dvct_ProcessRegionAdded";
        public const string dvct_ProcessRegionModified = "dvct_ProcessRegionModified";
        public const string dvct_ProcessRegionRemoved = "dvct_ProcessRegionRemoved";
        public const string dvct_ProcessRegionFinished = "dvct_ProcessRegionFinished";

        public const string inFormManualClassRegionAdded = "inFormManualClassRegionAdded";
        public const string inFormManualClassRegionModified = "inFormManualClassRegionModified";
        public const string inFormManualClassRegionRemoved = "inFormManualClassRegionRemoved";
        public const string inFormManualClassRegionFinished = "inFormManualClassRegionFinished";

        public const string inFormThresholdRegionAdded = "inFormThresholdRegionAdded";
        public const string inFormThresholdRegionModified = "inFormThresholdRegionModified";
        public const string inFormThresholdRegionRemoved = "inFormThresholdRegionRemoved";
        public const string inFormThresholdRegionFinished = "inFormThresholdRegionFinished";

        public const string inFormSpectralRegionAdded = "inFormSpectralRegionAdded";
        public const string inFormSpectralRegionModified = "inFormSpectralRegionModified";
        public const string inFormSpectralRegionRemoved = "inFormSpectralRegionRemoved";
        public const string inFormSpectralRegionFinished = "inFormSpectralRegionFinished";

        /// <summary>
        /// PhenotypeTrainingChanged below tests inFormPhenotypeChanged, so the method name and the
        /// tag name differ.
        /// </summary>
        public const string inFormPhenotypeChanged = "inFormPhenotypeChanged";
        public const string inFormPhenotypeResultsAdded = "inFormPhenotypeResultsAdded";

        /// <summary>
        /// Segmentation and class-map tags record only additions; there are no Modified or Removed
        /// forms for them.
        /// </summary>
        public const string inFormClassMapAdded = "inFormClassMapAdded";
        public const string inFormNucSegAdded = "inFormNucSegAdded";
        public const string inFormCytoSegAdded = "inFormCytoSegAdded";
        public const string inFormMembraneSegAdded = "inFormMembraneSegAdded";


        /// <summary>
        /// inFormProcessPreviewRegion is not one of the tags PreviewRegionChanged checks, so a set
        /// holding only this tag reports no preview-region change.
        /// </summary>
        public const string inFormProcessPreviewRegion = "inFormProcessPreviewRegion";
        public const string inFormPreviewRegionAdded = "inFormPreviewRegionAdded";
        public const string inFormPreviewRegionModified = "inFormPreviewRegionModified";
        public const string inFormPreviewRegionRemoved = "inFormPreviewRegionRemoved";



        /// <summary>
        /// Single-tag tests like this one return the Contains result directly, so a change set
        /// without the tag gives false.
        /// </summary>
        public static bool TrainingRegionAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormTrainingRegionAdded);
        }

        public static bool TrainingRegionModified(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormTrainingRegionModified);
        }

        public static bool TrainingRegionRemoved(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormTrainingRegionRemoved);
        }

        public static bool TrainingRegionFinished(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormTrainingRegionFinished);
        }

        /// <summary>
        /// Returns true when any of the four training tags is present. The || chain stops at the
        /// first hit, and Finished is checked last. Example: a set holding only
        /// inFormTrainingRegionFinished fails the Added, Modified and Removed checks, then returns
        /// true from the Finished check, so a finished region also counts as a change.
        /// </summary>
        public static bool TrainingRegionChanged(this FieldVanChangeType vanChanges)
        {
            if (vanChanges.TrainingRegionAdded() || vanChanges.TrainingRegionModified() || vanChanges.TrainingRegionRemoved())
                return true;
            return vanChanges.TrainingRegionFinished();
        }

        public static bool ManualClassificationRegionAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormManualClassRegionAdded);
        }

        public static bool ManualClassificationRegionModified(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormManualClassRegionModified);
        }

        public static bool ManualClassificationRegionRemoved(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormManualClassRegionRemoved);
        }

        public static bool ManualClassificationRegionFinished(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormManualClassRegionFinished);
        }

        /// <summary>
        /// Same pattern as TrainingRegionChanged, applied to the four manual-class tags; the method
        /// names say ManualClassification while the tags say ManualClass.
        /// </summary>
        public static bool ManualClassificationRegionChanged(this FieldVanChangeType vanChanges)
        {
            if (vanChanges.ManualClassificationRegionAdded() || vanChanges.ManualClassificationRegionModified() || vanChanges.ManualClassificationRegionRemoved())
                return true;
            return vanChanges.ManualClassificationRegionFinished();
        }


        public static bool ClassInfoModified(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormClassInfoModified);
        }
        public static bool EditRegionAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormEditRegionAdded);
        }

        public static bool EditRegionModified(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormEditRegionModified);
        }

        public static bool EditRegionRemoved(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormEditRegionRemoved);
        }

        public static bool EditRegionFinished(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormEditRegionFinished);
        }

        public static bool ThresholdRegionAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormThresholdRegionAdded);
        }

        public static bool ThresholdRegionModified(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormThresholdRegionModified);
        }

        public static bool ThresholdRegionRemoved(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormThresholdRegionRemoved);
        }

        public static bool ThresholdRegionFinished(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormThresholdRegionFinished);
        }

        /// <summary>
        /// Runs up to four separate Contains checks, trying Added first. A set holding several
        /// threshold tags returns true at the first one found.
        /// </summary>
        public static bool ThresholdRegionChanged(this FieldVanChangeType vanChanges)
        {
            if (vanChanges.ThresholdRegionAdded() || vanChanges.ThresholdRegionModified() || vanChanges.ThresholdRegionRemoved())
                return true;
            return vanChanges.ThresholdRegionFinished();
        }

        /// <summary>
        /// Component min/max has no region quartet; only this single dvct_ tag is checked.
        /// </summary>
        public static bool ComponentMinMaxChanged(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(dvct_ComponentMinMaxChanged);
        }

        public static bool ProcessRegionAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(dvct_ProcessRegionAdded);
        }

        public static bool ProcessRegionModified(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(dvct_ProcessRegionModified);
        }

        public static bool ProcessRegionRemoved(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(dvct_ProcessRegionRemoved);
        }

        public static bool ProcessRegionFinished(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(dvct_ProcessRegionFinished);
        }

        /// <summary>
        /// ORs the four dvct_ process-region tags. A set holding only inForm region tags of other
        /// kinds returns false here.
        /// </summary>
        public static bool ProcessRegionChanged(this FieldVanChangeType vanChanges)
        {
            if (vanChanges.ProcessRegionAdded() || vanChanges.ProcessRegionModified() || vanChanges.ProcessRegionRemoved())
                return true;
            return vanChanges.ProcessRegionFinished();
        }

        public static bool SpectralRegionAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormSpectralRegionAdded);
        }

        public static bool SpectralRegionModified(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormSpectralRegionModified);
        }

        public static bool SpectralRegionRemoved(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormSpectralRegionRemoved);
        }

        public static bool SpectralRegionFinished(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormSpectralRegionFinished);
        }

        /// <summary>
        /// ORs the four spectral tags, checked in the order Added, Modified, Removed, then
        /// Finished.
        /// </summary>
        public static bool SpectralRegionChanged(this FieldVanChangeType vanChanges)
        {
            if (vanChanges.SpectralRegionAdded() || vanChanges.SpectralRegionModified() || vanChanges.SpectralRegionRemoved())
                return true;
            return vanChanges.SpectralRegionFinished();
        }

        public static bool ClassMapAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormClassMapAdded);
        }

        /// <summary>
        /// The segmentation method names spell the parts out while the tags abbreviate them, so
        /// trace a tag by its constant rather than by method name.
        /// </summary>
        public static bool NuclearSegmentationAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormNucSegAdded);
        }

        public static bool CytoplasmSegmentationAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormCytoSegAdded);
        }
        public static bool MembraneSegmentationAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormMembraneSegAdded);
        }

        public static bool PhenotypeTrainingChanged(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormPhenotypeChanged);
        }

        public static bool PhenotypeResultsAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormPhenotypeResultsAdded);
        }

        /// <summary>
        /// This tag has no Added, Modified or Removed form and is kept apart from
        /// PreviewRegionChanged.
        /// </summary>
        public static bool ProcessPreviewRegion(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormProcessPreviewRegion);
        }
        public static bool PreviewRegionAdded(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormPreviewRegionAdded);
        }
        public static bool PreviewRegionRemoved(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormPreviewRegionRemoved);
        }

        public static bool PreviewRegionModified(this FieldVanChangeType vanChanges)
        {
            return vanChanges.Contains(inFormPreviewRegionModified);
        }

        /// <summary>
        /// Unlike the other Changed tests, this one checks three tags (Added, Modified and Removed)
        /// and has no Finished tag. Example: a set holding only inFormPreviewRegionRemoved fails
        /// the first two checks and returns true from the Removed check.
        /// </summary>
        public static bool PreviewRegionChanged(this FieldVanChangeType vanChanges)
        {
            if (vanChanges.PreviewRegionAdded() || vanChanges.PreviewRegionModified())
                return true;
            return vanChanges.PreviewRegionRemoved();
        }
    }
}
