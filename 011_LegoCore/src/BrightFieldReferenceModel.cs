/*
 * Exposes the scanner's brightfield compensation references to the reference-viewing model. The
 * objectives checked are the brightfield reference objectives plus the 20x spec target objective.
 * That single list drives the legal objective/filter pairs, the existence check and the export.
 * UpdateReferenceImage loads and caches one rendered reference. Available, AcquisitionDate and
 * ExposureTime all read that cached reference, so they describe the objective most recently
 * requested.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Lego.Acquisition;
using Lego.Data;
using Lego.Util;
using Mango.Data;
using Mango.Tiff;
using Scanner.Acquisition;
using System.Drawing.Imaging;
using System;
using Dralaren.Acquisition;
using System.IO;

namespace Lego.Core
{
    public class BrightFieldReferenceModel : ReferenceModel
    {
        private BFCompensation m_bfCompensation;
        /// <summary>
        /// Null until UpdateReferenceImage finds a reference, and set back to null when a later
        /// request finds none.
        /// </summary>
        internal BFCompensation.RenderedReference m_renderedReference;

        public BrightFieldReferenceModel(ILegoSlideScanner scanner, bool secretMode)
            : base(scanner, secretMode)
        {
            m_bfCompensation = Scanner.BrightfieldReferenceStore;
        }

        private IEnumerable<Objective> ObjectivesToCheck()  
        {
            // The 20x spec target is appended with no duplicate check, so it appears twice if the
            // reference list already holds it.
            return  DataUtilities.BrightfieldReferenceObjectives(Scanner).ToList()
                .Append(Scanner.ScopeInfo.GetObjectiveByName(LegoUtil.SPEC_TARGET_20X_OBJECTIVE))
                .ToList();
        }
        
        public override ReferenceType ReferenceTypeOf => ReferenceType.Brightfield;

        public override CameraSettings AcquisitionCameraSettings => Scanner.GetBrightfieldScanSettings();

        public override List<ObjectiveFilterPair> LegalObjectiveFilterPairs => ObjectivesToCheck().Select(objective => new ObjectiveFilterPair(objective)).ToList();

        public override bool Available => (m_renderedReference != null);

        public override System.DateTime? AcquisitionDate => Available ? new System.DateTime?(m_renderedReference.AcquisitionDate) : new System.DateTime?();

        /// <summary>
        /// Reports only the first entry of the exposure array.
        /// </summary>
        public override float? ExposureTime => Available ? new System.Nullable<float>(m_renderedReference.ExposureMs[0]) : new System.Nullable<float>();

        public override bool StoreHasReferences
        {
            get
            {
                foreach (var obj in ObjectivesToCheck())
                {
                    // Returns on the first objective that has a stored cube, so an empty list
                    // yields false.
                    if (m_bfCompensation.GetRenderedReferenceAsCube(obj.Name, false) != null)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override System.Drawing.Bitmap UpdateReferenceImage(string objectiveName, bool useRawData)
        {
            m_renderedReference = m_bfCompensation.GetRenderedReference(objectiveName, useRawData);
            if (m_renderedReference != null)
            {
                return m_renderedReference.Image;
            }
            else
            {
                return UnavailableReferenceImage;
            }
        }

        public override System.Drawing.Bitmap ShadingResponseImage(string objectiveName, string filterName, bool withWatermark)
        {
            throw new System.NotImplementedException("BrightFieldCorrectionSpecModel.ShadingResponseImage");
        }

        public override void ExportReferences(string exportFolder)
        {
            foreach (var obj in ObjectivesToCheck())
            {
                var refCube = m_bfCompensation.GetRenderedReferenceAsCube(obj.Name, false);
                // Objectives with no stored reference are skipped, so the export may write fewer
                // files than there are objectives.
                if (refCube == null) continue;
                
                // The 20x spec target gets a fixed file name. Other objectives fill {0} with their
                // name, so an objective named 10x gives BrightfieldSpecModelReferenceRCB10x.tif.
                var exportFile = string.Format(obj.Name == LegoUtil.SPEC_TARGET_20X_OBJECTIVE ? "20xBrightFieldSpecModelReference.tif" : "BrightfieldSpecModelReferenceRCB{0}.tif", obj.Name);
                var fileToSave = Path.Combine(exportFolder, exportFile);
                Support.WriteRgb(refCube, fileToSave, true);
            }
        }
    }
}
