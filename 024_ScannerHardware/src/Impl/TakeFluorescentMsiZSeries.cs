/*
 * Runs a fluorescence z-series that also drives a tunable filter. It inherits the z-series flow,
 * passing the rules' excited filter pair to it, and places the tunable filter between the stage
 * and the CRU. During band selection, after the base step, the filter is loaded as a fluorescence
 * palette from the rules' wavelengths and moved to palette entry 0. That move waits for the filter
 * to acknowledge and then for its settle time.
 */
using System.Linq;
using Cyvirel.ImageMath;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition;
using Scanner.Data;
using Stopwatch = System.Diagnostics.Stopwatch;

namespace Scanner.Hardware.Impl
{
    /// <summary>
    /// Create a cube from the input tiles.
    /// </summary>
    internal class TakeFluorescentMsiZSeries : TakeFluorescentZSeries
    {
        private SpectralSegmentRules m_rules;
        private MsiHelper m_msiHelper;

        public TakeFluorescentMsiZSeries(VectorizedSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor,
                                            AcqResolution resolution, VectorizedTunableFilter tunableFilter, SpectralSegmentRules homeStateRules, float expTime, bool applyCompensation)
            : base(scanner, illum, trigger, sensor, resolution, homeStateRules.ExcitedFilterPair, expTime, applyCompensation)
        {
            m_rules = homeStateRules;
            m_msiHelper = new MsiHelper(tunableFilter, homeStateRules, EImagingMode.im_Fluorescence);
            m_tunableFilterPosition = TunableFilterPosition.BetweenStageAndCRU;
        }

        #region support

        protected override void DoBandSelection()
        {
            // Runs before the palette setup. If the rules list no wavelengths, PrepareLctfPalette
            // returns without configuring anything, but entry 0 is still selected.
            base.DoBandSelection();

            // prepare the lctf for imaging
            m_msiHelper.PrepareLctfPalette();

            // select the lctf palette state
            m_msiHelper.SelectPaletteEntry(0);
        }

        #endregion
    }
}
