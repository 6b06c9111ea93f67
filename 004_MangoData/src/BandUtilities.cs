using System;
using System.Collections.Generic;
using System.Linq;
using FenteRia;

namespace Mango.Data
{
    public static class BandUtilities
    {
        /// <summary>
        /// Returns a new instance with only states in the home wavelength of the band being
        /// used. This allows you to select only one state from an existing range based on the
        /// current set of bands supported by the system.
        /// </summary>
        public static SpectralSegmentRules HomeStateOnly(this SpectralSegmentRules r)
        {
            return subRangeHome(r);
        }

        /// <summary>
        /// Returns a new instance with only states in the home wavelength of the band being
        /// used. This allows you to select only one state from an existing range based on the
        /// current set of bands supported by the system.
        /// </summary>
        public static SpectralSegmentBasis HomeStateOnly(this SpectralSegmentBasis b)
        {
            var rr = ((SpectralSegmentRules)b).HomeStateOnly();
            // This is the index of the wavelength closest to the band's home wavelength. Its
            // exposure is kept because the narrowed basis has a single state. Example: wavelengths
            // 480, 488 and 495 with home 490 pick index 1.
            var minDist = b.Wavelengths.Select(w => Math.Abs(w - b.TuningInfo.Band.HomeWavelength)).MinIndex();

            var e = new[] { b.Exposure[minDist] };
            return new SpectralSegmentBasis(rr, e);
        }

        static SpectralSegmentRules subRangeHome(SpectralSegmentRules a)
        {
            var homeWavelength = new float[] { a.TuningInfo.Band.HomeWavelength };
            // The new band is named after the original with a "_HOME" suffix and holds only the
            // home wavelength.
            return a.SubRange(homeWavelength, a.TuningInfo.Band.Name + "_HOME");
        }

        /// <summary>
        /// create a new instance with wavelengths starting from the index of <paramref name="index"/>
        /// up to the end.
        /// </summary>
        /// <param name="r"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static SpectralSegmentRules SubRange(this SpectralSegmentRules r, int index)
        {
            // The count is everything from index to the end. Example: 5 wavelengths with index 2
            // gives 3 states.
            return r.SubRange(index, r.Wavelengths.Length - index);
        }

        public static SpectralSegmentRules SubRange(this SpectralSegmentRules r, int index, int stateCount)
        {
            // Negative values, or a range that runs past the end, are rejected before Skip and
            // Take, which would otherwise silently shorten the range.
            if ((r.Wavelengths.Length < stateCount + index) || index < 0 || stateCount < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index), $"The given wavelenghts must contain the desired range ({r.Wavelengths.Length}, {index}, {stateCount})");
            }

            return r.SubRange(
                r.Wavelengths.Skip(index).Take(stateCount),
                r.TuningInfo.Band.Name + $"_SUBRANGE_COUNT_{stateCount}");
        }

        public static SpectralSegmentRules SubRange(this SpectralSegmentRules r, IEnumerable<float> wavelengths)
        {
            return r.SubRange(wavelengths, r.TuningInfo.Band.Name + "_SUBRANGE");
        }

        public static SpectralSegmentRules SubRange(this SpectralSegmentRules r, IEnumerable<float> wavelengths, String name)
        {
            var ex = r.FilterPair.ExcitationFilter;
            var em = new EmissionFilter(r.FilterPair.EmissionFilter.FixedFilter,
                new Band[] { new Band(r.TuningInfo.Band.HomeWavelength, new WavelengthGroup(r.TuningInfo.Bandwidth, wavelengths), r.TuningInfo.Band.AutoExposeType, name, false) });
            // The excitation filter is reused unchanged. Only the emission filter is rebuilt,
            // holding the single narrowed band.
            return new SpectralSegmentRules(new FilterPair(ex, em, false), 0, r.ExcitedFilterPair.ExcitedBandIndex, true);
        }

        public static SpectralSegmentRules[] StripExposureTimes(this SpectralSegmentBasis[] b)
        {
            // We don't want to confuse the Exposure values, which are only specified
            // at the end of the setup-explicit calibration chain.
            var rules = new List<SpectralSegmentRules>();
            foreach (var basis in b)
            {
                if (basis == null)
                {
                    // Null entries are kept as null so the positions still line up with the input
                    // array.
                    rules.Add(null);
                }
                else
                {
                    rules.Add(new SpectralSegmentRules(basis));
                }
            }
            return rules.ToArray();
        }

        public static SpectralSegmentBasis[] AdjustExposureForCameraSettings(this SpectralSegmentBasis[] segments, CameraSettings to, CameraSettings from)
        {
            // Exposure scales by the ratio of gain times binning squared. Example: going from gain
            // 2, binning 2 to gain 1, binning 1 gives 8/1, so exposures become 8 times longer. The
            // float cast keeps the division from truncating when both products are integers.
            var exposureMultiplier = (from.Gain * from.Binning * from.Binning) / (float)(to.Gain * to.Binning * to.Binning);
            var newExposures = segments.ExposureTimes().Select(e => e * exposureMultiplier).ToArray();
            // Exposures are stripped first and then reapplied, so only the rescaled times remain.
            return SpectralHelpers.ApplyExposureTimes(segments.StripExposureTimes(), newExposures);
        }

        public static SpectralSegmentBasis ApplyHomeWavelength(this SpectralSegmentBasis b, float homeWavelength)
        {
            // The rules are rebuilt around the given home wavelength, while the existing exposures
            // are carried over unchanged.
            return new SpectralSegmentBasis(new SpectralSegmentRules(b, homeWavelength), b.Exposure);
        }
    }
}
