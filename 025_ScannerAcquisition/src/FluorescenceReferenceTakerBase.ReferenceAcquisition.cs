using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenteRia;
using Mango.Data;
using Scanner.Data;

namespace Scanner.Acquisition
{
    public abstract partial class FluorescenceReferenceTakerBase<ScannerType>
    {
        /// <summary>Description of the reference taking task.</summary>
        private const string FL_REFERENCE_ACQUIRE_ARTICLE = "Acquiring fluorescence references";

        /// <summary>One progress step; SetTotalProgressSteps counts the steps in these units.</summary>
        private void FireIncrementalProgressEvent(object sender)
        {
            FireIncrementalProgressEvent(sender, 1);
        }

        /// <summary>
        /// Height at which references are taken: the measured height of the first artifact type,
        /// or the current stage height when no artifact was measured.
        /// </summary>
        private double ReferenceHeight()
        {
            foreach (var type in ArtifactTypes)
            {
                double z;
                if (m_artifactHeights.TryGetValue(type, out z))
                    return z;
            }
            return Scanner.StageInfo.CurrentPosition.Z;
        }

        /// <summary>
        /// The acquisition points at the reference height, shifted by the objective's offset from
        /// nominal.
        /// </summary>
        private List<PointD_3D> ReferenceSites(Objective o, List<PointD> acquisitionPoints)
        {
            SizeD_3D offset = DataUtilitiesBase.ObjectiveOffsetFromNominal(o.Name);
            double z = ReferenceHeight();
            return acquisitionPoints.Select(p => new PointD_3D(p, z) + offset).ToList();
        }

        /// <summary>
        /// Auto-exposes at the first point, takes one image at every point (all on the row of the
        /// first point) and returns the info of the first image with the median of all of them.
        /// </summary>
        private Pair<FilteredImageInfo<ExcitedFilterPair>, ushort[,]> AcquireFlWhiteReference(Objective o, ExcitedFilterPair filter, List<PointD> acquisitionPoints)
        {
            SelectLedPower(o);
            List<PointD_3D> sites = ReferenceSites(o, acquisitionPoints);
            Scanner.MoveToXYZ(sites[0]);
            float exposureMs = Scanner.AutoExposeFL(new AcqResolution(o.Name, o.NominalMag, 1), filter, Rectangle.Empty, null, 0.0001, 0.2);
            CancelIfRequested();

            var xz = sites.Select(s => new Pair<double, double>(s.X, s.Z)).ToList();
            var images = Scanner.TakeFluorescentReferences(sites[0].Y, xz, o.Name, filter, exposureMs);
            foreach (var unused in acquisitionPoints)
                FireIncrementalProgressEvent(this);

            return new Pair<FilteredImageInfo<ExcitedFilterPair>, ushort[,]>(images[0].Second, MedianFilterPlanes(images));
        }

        /// <summary>
        /// Auto-exposes the rules at the first point, takes a cube at every point and merges the
        /// cubes into a one-plane reference cube.
        /// </summary>
        private ICube AcquireMsiReference(Objective o, SpectralSegmentRules rules, List<PointD> acquisitionPoints)
        {
            SelectLedPower(o);
            List<PointD_3D> sites = ReferenceSites(o, acquisitionPoints);
            Scanner.MoveToXYZ(sites[0]);
            Pair<float, int> exposure = Scanner.AutoExposeFLMsi(new AcqResolution(o.Name, o.NominalMag, 1), rules, Rectangle.Empty, null, 0.0001, 0.2);
            CancelIfRequested();

            List<ICube> cubes = Scanner.TakeFLCubeReferences(sites, o.Name, rules, exposure.First);
            foreach (var unused in acquisitionPoints)
                FireIncrementalProgressEvent(this);

            return MergeMSIList(cubes);
        }

        private sealed partial class SimpleEntry
        {
            public SimpleEntry(FilteredImageInfo<ExcitedFilterPair> entry)
                : base(entry, AcquisitionType.SpatialFlatField)
            {
            }
        }

        private sealed partial class MultispectralEntry
        {
            public MultispectralEntry(ICubeInfo entry)
                : base(entry, AcquisitionType.SpectralFlatField)
            {
            }
        }
    }
}
