/*
 * Serves fluorescence reference data for objective and filter pairs taken from the scanner's
 * reference store, while subclasses supply the objectives and filters. UpdateReferenceImage picks
 * a pair, fetches its extract and keeps it in m_extract. The availability, date, exposure, peak
 * and responsivity properties all read that extract, so they describe the most recent fetch.
 * ShadingResponseImage sets m_flatness the same way for FittedFlatness. AcquisitionCameraSettings
 * is built from m_objective, so each fetch sets the objective before it asks for settings.
 */
using Lego.Acquisition;
using Mango.Data;
using Mango.Views;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Lego.Core
{
    public abstract class FluorescenceBaseReferenceModel : ReferenceModel
    {
        protected Objective m_objective;
        internal FluorescenceReferenceStore m_referenceStore;
        protected FluorescenceReferenceExtract m_extract;
        /// <summary>
        /// Raw flatness, passed by ref to RenderShadingResponseImage or set to null when no
        /// reference exists; FittedFlatness reports it inverted.
        /// </summary>
        protected float? m_flatness;
        protected abstract IEnumerable<Objective> Objectives { get; }
        protected abstract IEnumerable<ExcitedFilterPair> Filters { get; }
        protected FluorescenceBaseReferenceModel(ILegoSlideScanner scanner, bool secretMode)
            : base(scanner, secretMode)
        {
            this.m_referenceStore = scanner.FluorescenceReferenceStore;
            this.m_extract = null;
            this.m_flatness = null;
        }
        public override CameraSettings AcquisitionCameraSettings
        {
            get
            {
                // First throws if the scanner reports no FL imaging filters; the exposure is fixed
                // at 10 and the rectangle is empty.
                return this.Scanner.GetFluorescentScanSettings(new global::Scanner.Data.AcqResolution(m_objective, 1), SpectralHelpers.ApplyExposureTime<SpectralSegmentRules>(new SpectralSegmentRules(global::Scanner.Acquisition.HWAccess.GetFLImagingFilters(this.Scanner).First(), 0, 0, false), 10f), Rectangle.Empty);
            }
        }
        public override List<ObjectiveFilterPair> LegalObjectiveFilterPairs
        {
            get
            {
                // The list gets one pair per objective and filter, so 3 objectives and 4 filters
                // give 12 pairs.
                List<ObjectiveFilterPair> pairs = new List<ObjectiveFilterPair>();
                foreach (Objective objective in this.Objectives)
                {
                    foreach (ExcitedFilterPair excitedFilterPair in this.Filters)
                        pairs.Add(new ObjectiveFilterPair(objective, excitedFilterPair));
                }
                return pairs;
            }
        }
        /// <summary>
        /// True only while the last fetch stored an extract; the four properties below return null
        /// otherwise.
        /// </summary>
        public override bool Available => this.m_extract != null;
        public override DateTime? AcquisitionDate => this.Available ? new DateTime?(this.m_extract.AcquiredTime) : new DateTime?();
        public override float? ExposureTime => this.Available ? new float?(this.m_extract.ExposureMs) : new float?();
        public override float? PeakCounts => this.Available ? new float?(this.m_extract.CentralSignalLevel) : new float?();
        public override double? Responsivity => this.Available ? new double?(this.m_extract.NormalizedResponse) : new double?();
        public override float? FittedFlatness
        {
            get
            {
                if (!this.m_flatness.HasValue)
                    return new float?();
                // Reports one minus the stored value, clamped at zero: a stored 0.15 gives 0.85,
                // and any stored value above 1, such as 1.3, gives 0.
                return new float?(Math.Max(0.0f, 1f - this.m_flatness.Value));
            }
        }
        public override bool StoreHasReferences
        {
            get
            {
                foreach (ObjectiveFilterPair legalPair in this.LegalObjectiveFilterPairs)
                {
                    // Returns on the first legal pair found in the store, so one stored reference
                    // is enough.
                    if (this.m_referenceStore.ContainsReferenceFor(legalPair.Objective, legalPair.FilterPair, false))
                        return true;
                }
                return false;
            }
        }
        /// <summary>
        /// Maps four fixed objective names to other labels and returns any other name unchanged.
        /// </summary>
        private string GetObjectiveDisplayAlias(Objective o)
        {
            switch (o.Name)
            {
                case "Objective20XA":
                    return "PreLCCF";
                case "Objective20XBUpper":
                    return "PreFocusingLensLCCF";
                case "Objective20XBLower":
                    return "PostFocusingLensLCCF";
                case "Objective10XB":
                    return "PostLCCF10";
                default:
                    return o.Name;
            }
        }
        public override Bitmap UpdateReferenceImage(string objectiveName, string filterName)
        {
            // Set before the store check, so it changes even when no reference exists; the camera
            // settings requested below are built from it.
            m_objective = GetObjectiveFromName(objectiveName);
            ExcitedFilterPair filter = GetFilter(filterName);
            if (m_referenceStore.ContainsReferenceFor(m_objective, filter, false))
            {
                m_extract = m_referenceStore.GetExtract(m_objective, filter, AcquisitionCameraSettings, Scanner.VirtualSensorPatch, 1, false);
                if (m_extract != null)
                {
                    return ImageViewUtils.ConvertByteArrayToBitmap(m_extract.Array);
                }
                else
                {
                    return UnavailableReferenceImage;
                }
            }
            // Clearing the extract makes Available false, so the date and measurement properties
            // return null for this pair.
            m_extract = null;
            return UnavailableReferenceImage;
        }
        public override Bitmap ShadingResponseImage(string objectiveName, string filterName, bool withWatermark)
        {
            Objective objective = GetObjectiveFromName(objectiveName);
            ExcitedFilterPair filter = GetFilter(filterName);
            if (m_referenceStore.ContainsReferenceFor(objective, filter, false))
            {
                // The ref argument lets the render write m_flatness, so FittedFlatness reflects
                // this pair afterwards.
                return RenderShadingResponseImage(objective, filter, withWatermark, ref m_flatness);
            }
            else
            {
                m_flatness = null;
                return UnavailableReferenceImage;
            }
        }
        public override void ExportReferences(string exportFolder)
        {
            foreach (ObjectiveFilterPair objectiveFilterPair in LegalObjectiveFilterPairs)
            {
                if (m_referenceStore.ContainsReferenceFor(objectiveFilterPair.Objective, objectiveFilterPair.FilterPair, false))
                {
                    // Set first because AcquisitionCameraSettings, passed to GetExtract, reads it;
                    // after the loop, m_objective and m_extract hold the last pair fetched,
                    // replacing what UpdateReferenceImage chose.
                    m_objective = objectiveFilterPair.Objective;
                    m_extract = m_referenceStore.GetExtract(objectiveFilterPair.Objective, objectiveFilterPair.FilterPair, AcquisitionCameraSettings, Scanner.VirtualSensorPatch, 1, false);
                    if (m_extract == null)
                        continue;
                    // A filter display name "Red" and objective name "20X" give
                    // "RedReferenceAt20X" inside exportFolder, with no extension added here.
                    string path = string.Format("{0}ReferenceAt{1}", objectiveFilterPair.FilterDisplayName, objectiveFilterPair.ObjectiveName);
                    string outputPath = Path.Combine(exportFolder, path);
                    Mango.Tiff.Support.Write<byte>(m_extract.Array, outputPath, null, null);
                }
            }
        }
    }
}
