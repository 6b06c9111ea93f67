using System.Linq;

namespace Mango.Data
{
    public partial class SpectralSegmentRules
    {
        /// <summary>
        /// A segment through a fixed filter pair with the tunable filter not engaged (emission
        /// band index 0).
        /// </summary>
        public SpectralSegmentRules (ExcitedFilterPair excitedFilter)
            : this (excitedFilter, 0, false)
        {
        }

        /// <summary>
        /// A segment through the given filter pair, excited in band excitedBandIndex, using
        /// emission band msiBandIndex.
        /// </summary>
        public SpectralSegmentRules (FilterPair filterPair, int msiBandIndex, int excitedBandIndex, bool tunableFilterEngaged)
            : this (new ExcitedFilterPair (filterPair, excitedBandIndex), msiBandIndex, tunableFilterEngaged)
        {
        }
    }

    public partial class SpectralSegmentBasis
    {
        /// <summary>
        /// A segment whose tunable filter states and exposures are given as pairs, with the
        /// given bandwidth, through the given filter pair (which may be null).
        /// </summary>
        public SpectralSegmentBasis (ExposureFilterStatePair[] pairs, TunableFilterBandwidth bandwidth, ExcitedFilterPair excitedFilter)
            : base (new SpectralSegmentRules (excitedFilter, new WavelengthGroup (bandwidth, pairs.Select (p => p.TunableFilterState))))
        {
            Exposure = pairs.Select (p => p.ExposureMs).ToArray ();
        }
    }
}
