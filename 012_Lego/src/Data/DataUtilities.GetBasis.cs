using System;
using System.Collections.Generic;
using Mango.Data;
using Lego.Acquisition;
using static Scanner.Data.DataExtensionHelper;

namespace Lego.Data
{
    public partial class DataUtilities
    {
        /// <summary>
        /// Plane wavelengths (nm) of the colour filter sets whose band the brightfield filter may
        /// not hold yet: the three-band set is one plane each for blue, green and red.
        /// </summary>
        private static readonly Dictionary<BFCompensation.ColorFilterSet, float[]> ColorFilterSetWavelengths =
            new Dictionary<BFCompensation.ColorFilterSet, float[]>
            {
                { BFCompensation.ColorFilterSet.ThreeBand, new float[] { 460.0f, 540.0f, 620.0f } },
            };

        /// <summary>
        /// The brightfield basis for a colour filter set: the brightfield filter's band named
        /// "Brightfield_" + set (added with the set's wavelengths when missing), at the exposure of
        /// the objective's stored brightfield reference.
        /// </summary>
        public static SpectralSegmentBasis GetBasis(ILegoSlideScanner scanner, string objectiveName, BFCompensation.ColorFilterSet set)
        {
            string bandName = "Brightfield_" + set;
            float[] wavelengths;
            if (!ColorFilterSetWavelengths.TryGetValue(set, out wavelengths)
                && GetBandIndexFromName(scanner.ScopeInfo.BrightfieldFilter, bandName) < 0)
                throw new ArgumentException($"The brightfield filter has no band {bandName} for colour filter set {set}.", nameof(set));
            return ApplyExposureTime(scanner, objectiveName, bandName, wavelengths);
        }
    }
}
