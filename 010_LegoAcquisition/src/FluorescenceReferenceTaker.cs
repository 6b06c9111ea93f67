/*
 * Fits the generic fluorescence reference procedure to an ILegoSlideScanner by supplying the
 * scanner-specific pieces that the base class calls. The constructor passes the filters, shading
 * site and carrier shading slide setup to the base and keeps a coverage mode. That mode picks the
 * objective set. The remaining overrides fix the artifact regions, take an artifact height from a
 * focus reading at the current stage position, load or save brightfield references, and give a
 * fixed row of acquisition points.
 */
using Cyvirel.ImageMath;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Acquisition;
using Scanner.Data;
using System;
using System.Collections.Generic;
using FenteRia;

namespace Lego.Acquisition
{
    public class FluorescenceReferenceTaker : FluorescenceReferenceTakerBase<ILegoSlideScanner>
    {
        /// <summary>
        /// Each value maps to one objective-list helper in ObjectivesToMeasure.
        /// </summary>
        public enum Coverage
        {
            Slides,
            Microfluidics,
            OverviewOnly
        }

        public FluorescenceReferenceTaker(ILegoSlideScanner scanner, IEnumerable<ExcitedFilterPair> filters,
            Coverage coverage, PointD_3D? shadingSite)
            : base(scanner, filters, StringTable.aw(-24844168), shadingSite, Lego.Data.ConfigHelper.SetupCarrierShadingSlide, null)
        {
            m_coverage = coverage;
        }

        internal override IEnumerable<Objective> ObjectivesToMeasure
        {
            get
            {
                // Any value outside the three named ones, such as an integer cast to Coverage,
                // throws with the offending value formatted into the message.
                return m_coverage switch
                {
                    Coverage.Microfluidics => Lego.Data.DataUtilities.PhenoCyclerReferenceObjectives(Scanner),
                    Coverage.Slides => Lego.Data.DataUtilities.FluorescentReferenceObjectives(Scanner),
                    Coverage.OverviewOnly => Lego.Data.DataUtilities.OverviewOnlyReferenceObjectives(Scanner),
                    _ => throw new ArgumentOutOfRangeException(StringTable.aw(-24844263),
                        string.Format(StringTable.aw(-24844242), m_coverage))
                };
            }
        }

        protected override IEnumerable<StageRegionType> ArtifactTypes
        {
            get
            {
                // The out-of-bounds bottom and top regions are the only stage regions treated as
                // artifacts.
                return new[] {StageRegionType.OOBBottom, StageRegionType.OOBTop};
            }
        }

        protected override bool UseForMsi(Objective o)
        {
            // Returns false for every objective.
            return false;
        }

        protected override double MeasureArtifactHeight()
        {
            PointD_3D location = new PointD_3D();
            Lego.Data.HsoHelper hso = new Lego.Data.HsoHelper(Scanner)
            {
                ExpectedSurfaceFocusZ = 200.0
            };
            // The reading is taken at the stage's current XY, so the result depends on where the
            // stage sits when this is called.
            location = Scanner.StageInfo.CurrentPosition;
            // The sweep runs toward higher Z; an invalid reading throws a focus error instead of
            // returning a height.
            var r = hso.TakeHsoReading(location.XY, Lego.Data.HsoHelper.SweepDirection.TowardHigherZ,
                m_cancelToken);
            if (!r.Valid)
                throw new FocusMeasurementException(StringTable.aw(-24844084));
            return r.Z;
        }

        protected override void RestoreBrightfieldReferences()
        {
            // If there is no reference store, this does nothing, and so does
            // SaveBrightfieldReferences.
            if (null != Scanner.BrightfieldReferenceStore)
                Scanner.BrightfieldReferenceStore.Load();
        }

        protected override void SaveBrightfieldReferences()
        {
            if (null != Scanner.BrightfieldReferenceStore)
                Scanner.BrightfieldReferenceStore.Save();
        }

        protected override List<PointD> MakeAcquisitionPoints()
        {
            // All five points lie at Y 6000, with X from 6500 to 14500. They are 2000 apart except
            // for the 1900 step from 8500 to 10400.
            return new List<PointD>
            {
                new PointD(6500, 6000),
                new PointD(8500, 6000),
                new PointD(10400, 6000),
                new PointD(12500, 6000),
                new PointD(14500, 6000)
            };
        }

        private Coverage m_coverage;
    }
}
