/*
 * Drives a tunable filter through a palette of up to 64 wavelengths. Each wavelength is loaded
 * with a device property command and later selected by its index. A local copy of the loaded
 * palette lets repeated identical requests skip the device. The copy is also used for index checks
 * and for the settle time. Switching to a different bandwidth configuration clears the palette
 * first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;
using Mango.Data;
using Dralaren.Acquisition.Impl;

namespace Scanner.Hardware.Impl
{
    public class VectorizedTunableFilter : TunableFilter
    {
        private List<float> paletteWavelengths = new List<float>();
        /// <summary>
        /// Starts at -1, which never equals a real configuration, so the first SelectConfiguration
        /// call always reaches the device.
        /// </summary>
        private TunableFilterBandwidth currentBandwidthConfigId = (TunableFilterBandwidth)(-1);

        public int SettleMsCurrentPalette
        {
            get
            {
                // Any palette wavelength above 720 gives a fixed 50 ms; otherwise the base
                // SettleTimeMs is used.
                if (paletteWavelengths != null && paletteWavelengths.Any() && paletteWavelengths.Any(a=>a > 720 ) )
                {
                    return 50;
                }

                return SettleTimeMs;
            }
        }
        public void SelectConfiguration(TunableFilterBandwidth bw)
        {
            if (bw == currentBandwidthConfigId)
                return;

            // Clearing before the switch keeps the local copy matching the device, which is empty
            // afterwards.
            ClearPalette();
            base.SelectConfiguration(bw);
            currentBandwidthConfigId = bw;
        }

        public void SetPaletteStates(IEnumerable<float> wavelengths)
        {
            // Compares with the local copy in order, so the same wavelengths in a different order
            // are reloaded.
            if (wavelengths.SequenceEqual(paletteWavelengths))
                return;

            if (wavelengths.Count() > 64)
            {
                throw new ArgumentOutOfRangeException(string.Format("Number of palette positions {0} is greater than the maximum of 64 for the VectorizedTunableFilter", wavelengths.Count()));
            }

            // All wavelengths are checked before anything is cleared, so a bad list throws and
            // leaves the current palette in place.
            foreach (var wavelength in wavelengths)
            {
                // Error-check that wavelength is valid.
                var validRange = IdentityInformation.WavelengthRange;
                if (!validRange.Contains(wavelength))
                    throw new ArgumentOutOfRangeException(string.Format("Specified wavelength {0} is outside the valid range {1}", wavelength, IdentityInformation.WavelengthRange));
            }

            ClearPalette();
            
            // Load the palette entries.
            foreach (var wavelength in wavelengths)
            {
                // Wavelengths are rounded to whole numbers for the device, so 532.6 is sent as 533
                // while the local copy keeps 532.6.
                SetIntProperty('D', (int)Math.Round(wavelength), false);
            }
            paletteWavelengths.AddRange(wavelengths);
        }

        private void ClearPalette()
        {
            paletteWavelengths.Clear();
            SetIntProperty('C', 1, false);
        }

        public void SelectPaletteEntry(int paletteindex)
        {
            // Valid indexes run from 0 to the palette count minus one, matching the load order in
            // SetPaletteStates.
            var paletteRange = new Range<int>(0, paletteWavelengths.Count - 1);
            // Error-check that new state is valid.
            if (!paletteRange.Contains(paletteindex))
            {
                throw new ArgumentOutOfRangeException(string.Format("Requested palette index out of range, {0} - {1}", paletteRange.Min, paletteRange.Max));
            }

            SetIntProperty('P', paletteindex, false);
        }
    }
}
