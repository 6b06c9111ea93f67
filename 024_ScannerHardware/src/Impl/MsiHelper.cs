using System;
using Mango.Data;
using System.Threading;
using Dralaren.Acquisition;
using static Dralaren.Acquisition.Impl.TunableFilter;

namespace Scanner.Hardware.Impl
{
    /// <summary>
    /// Control a tunable filter for multispectral imaging.
    /// </summary>
    internal class MsiHelper
    {
        #region fields

        public event Action ExerciseFilterEvent;

        private VectorizedTunableFilter m_tunableFilter;
        private SpectralSegmentRules m_rules;
        private EImagingMode m_mode;

        #endregion

        #region ctor

        public MsiHelper(VectorizedTunableFilter tunableFilter, SpectralSegmentRules rules, EImagingMode mode)
        {
            m_tunableFilter = tunableFilter;
            m_rules = rules;
            m_mode = mode;
        }

        #endregion

        #region properties

        /// <summary>
        /// Zero when the rules carry no wavelengths, which makes PrepareLctfPalette do nothing.
        /// </summary>
        public int StateCount => m_rules.Wavelengths?.Length ?? 0;
        public float LctfSettleMsCurrentPalette => m_tunableFilter.SettleMsCurrentPalette;

        #endregion

        #region public methods

        /// <summary>
        /// Configure the tunable as a palette.
        /// </summary>
        public void PrepareLctfPalette()
        {
            if (StateCount == 0)
                return;

            // choose the configuration for the current spectral mode
            var temp = (m_mode == EImagingMode.im_Brightfield) ? TunableFilterBandwidth.Brightfield : TunableFilterBandwidth.Fluorescence;
            // Trigger counting is switched off before the configuration and palette are changed,
            // so no pulse arrives while the filter is half set up.
            m_tunableFilter.SetGoCount(0);
            m_tunableFilter.SelectConfiguration(temp);
            m_tunableFilter.SetPaletteStates(m_rules.Wavelengths);
            // Palette mode is entered last, once the states it steps through are loaded.
            m_tunableFilter.SetMode(Mode.AdvancePalette);
        }

        /// <summary>
        /// Enable the trigger to listen for subsequent control pulses.
        /// </summary>
        /// <param name="enabled"></param>
        public void EnableTunableFilterTrigger(bool enabled)
        {
            // A count of 1 arms the filter for the next control pulse; 0 disarms it.
            m_tunableFilter.SetGoCount(enabled ? 1 : 0);
            // Blocks until the filter answers, so the caller never fires a pulse before the
            // trigger setting is applied.
            GetAcknowledgement();
        }

        /// <summary>
        /// Move to one of the optical states.
        /// </summary>
        /// <param name="index"></param>
        public void SelectPaletteEntry(int index)
        {
            m_tunableFilter.SelectPaletteEntry(index);
            GetAcknowledgement();
            // The wait after the acknowledgement gives the filter time to reach the new state
            // before an image is taken.
            Thread.Sleep(m_tunableFilter.SettleMsCurrentPalette);
        }

        #endregion

        #region private methods

        /// <summary>
        /// When in GO_TRIGGER mode, CMD_GO_COUNT sets the count to 0, so a no-op will wait for the next TTL to be received before returning.
        /// </summary>
        private void GetAcknowledgement()
            => _ = m_tunableFilter.GetTemperature();

        #endregion
    }
}
