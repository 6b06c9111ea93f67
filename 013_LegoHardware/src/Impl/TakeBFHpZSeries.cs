/*
 * Brightfield z-series taker whose LCTF step selects a color wheel color, accepting only colors
 * listed in DataUtilitiesBase.BrightFieldColors.
 */
namespace Lego.Hardware.Impl
{
    #region Using Directives

    using Data;
    using Dralaren.Acquisition;
    using System;
    using Scanner.Data;
    using Scanner.Hardware;
    using Scanner.Hardware.Impl;
    using System.Linq;
    using FenteRia;
    #endregion

    internal class TakeBFHpZSeries : TakeBFHpZSeriesBase
    {
        private ColorWheelColor m_color;
        public TakeBFHpZSeries(LegoSlideScanner scanner, IlluminationManager illum, TriggerManager trigger, ITriggeredImagingSensor sensor, AcqResolution resolution, ColorWheelColor color, float? exposureMs = null)
            : base(scanner, illum, trigger, sensor, resolution.ObjectiveName, resolution.Binning, exposureMs)
        {
            // Runs after the base constructor has received the resolution's objective and binning.
            // An unsupported color throws ArgumentException, and no taker is created.
            if (!(DataUtilitiesBase.BrightFieldColors.Contains(color)))
                throw new ArgumentException(Properties.Resources.ERROR_UNSUPPORTED_BF_COLOR_WHEEL_INDEX);
            m_color= color;
        }

        protected override Action LctfSetupAction => new Action(SelectWavelength);

        private void SelectWavelength()
        {
            // The LCTF changes only when the setup action returned by LctfSetupAction is executed,
            // not when the delegate is created.
            m_scanner.SelectColorUsingLCTF(m_color);
        }
    }
}
