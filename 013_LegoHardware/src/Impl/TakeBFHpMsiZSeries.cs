/*
 * Brightfield z-series taker whose LCTF step tunes the filter to one wavelength in nanometres,
 * fixed at construction. exposureMs defaults to null and is passed unchanged to the base.
 */
namespace Lego.Hardware.Impl
{
    using Data;
    using Dralaren.Acquisition;
    using Scanner.Data;
    using Scanner.Hardware.Impl;
    using System;

    internal class TakeBFHpMsiZSeries : TakeBFHpZSeriesBase
    {
        private float m_wavelengthNm;
        public TakeBFHpMsiZSeries(LegoSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor, AcqResolution resolution, float wavelengthNm, float? exposureMs=null)
            : base(scanner, illum, trigger, sensor, resolution.ObjectiveName, resolution.Binning, exposureMs)
        {
            m_wavelengthNm= wavelengthNm;
        }

        /// <summary>
        /// Returns a new delegate on each read. The LCTF is tuned only when that action runs, using
        /// the stored m_wavelengthNm.
        /// </summary>
        protected override Action LctfSetupAction => new Action(SelectWavelength);

        private void SelectWavelength()
        {
            m_scanner.SelectWavelengthUsingLCTF(m_wavelengthNm);
        }
    }
}
