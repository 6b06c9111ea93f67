using System.Linq;
using Lego.Data;
using Lego.Hardware;
using Mango.Data;
using Scanner.Data;

namespace Lego.Core
{
    public partial class ProtocolModel
    {
        /// <summary>
        /// The default fluorescence scan bands of a filter kit: the PhenoCycler fresh-frozen or FFPE
        /// channels, else the Opal (motif) filters; each at its default exposure for the default
        /// fluorescence scan objective.
        /// </summary>
        private SpectralSegmentBasis[] MakeScanBands(OpalKitType kit)
        {
            ExcitedFilterPair[] filters;
            switch (kit)
            {
                case OpalKitType.PhenoCyclerFF:
                    filters = FiltersHelper.PhenoCyclerFFFiltersInAcquisitionOrder;
                    break;
                case OpalKitType.PhenoCyclerFFPE:
                    filters = FiltersHelper.PhenoCyclerFFPEFiltersInAcquisitionOrder;
                    break;
                default:
                    filters = FiltersHelper.MotifFilters;
                    break;
            }
            return AtDefaultExposures(filters);
        }

        /// <summary>The MSI filters, at their default exposures.</summary>
        private SpectralSegmentBasis[] GetAvailableMSIBands() => AtDefaultExposures(FiltersHelper.MsiFilters);

        private static string ExcitedBandIDString(SpectralSegmentBasis band) => band.ExcitedBandIDString();

        private SpectralSegmentBasis[] AtDefaultExposures(ExcitedFilterPair[] filters)
        {
            Objective objective = Scanner.ScopeInfo.GetObjectiveByName(LegoResolutionHelper.GetDefaultFLScanResolution(Scanner).ObjectiveName);
            return filters.Select(f => new SpectralSegmentRules(f, 0, false)
                .ApplyExposureTime(DataUtilities.GetScanDefaultExposureTime(objective, f.FilterPair))).ToArray();
        }
    }
}
