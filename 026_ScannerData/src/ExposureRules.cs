/*
 * Holds exposure rules for the scanner. It looks up numerical apertures by objective name,
 * ignoring case, and clamps exposures into a valid range. It also rescales an exposure time
 * between objectives by the square of their aperture ratio. These pieces combine to derive the
 * fluorescence overview exposure from a protocol's scan settings.
 */
using FenteRia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Scanner.Data
{
    public static class ExposureRules
    {
        /// <summary>
        /// Built on first access; every key is lower-case, which is why each lookup lower-cases the
        /// name first.
        /// </summary>
        private static Dictionary<string, float> lensToApertureDataBase;
        private static Dictionary<string, float> LensToApertureDataBase
        {
            get
            {
                if (lensToApertureDataBase == null)
                {
                    lensToApertureDataBase = new Dictionary<string, float>()
                    {
                      { "4x" , 0.2f },
                      { "10x", 0.45f },
                      { "20x", 0.75f },
                      { "nikon", 0.70f }
                    };
                }
                return lensToApertureDataBase;
            }
        }
        /// <summary>
        /// Exposure bounds in milliseconds; a fresh Range is returned on every access.
        /// </summary>
        public static Range<float> ValidExposureRange
        {
            get
            {
                return new Range<float>(0.1f, 2000.0f);
            }
        }
        /// <summary>
        /// Throws ArgumentException for any name missing from the table, so callers check
        /// HasTabulatedNumericalAperture first.
        /// </summary>
        public static float GetNumericalAperture(string objName)
        {
            string objNameInvariant = objName.ToLowerInvariant();
            if (!HasTabulatedNumericalAperture(objNameInvariant))
            {
                throw new ArgumentException("The objName parameter doesn't have data, please use ExposureRules.HasTabulatedNumericalAperture to find out.", objName);
            }
            return LensToApertureDataBase[objNameInvariant];
        }

        public static bool HasTabulatedNumericalAperture(string objName)
        {
            return LensToApertureDataBase.ContainsKey(objName.ToLowerInvariant());
        }

        /// <summary>
        /// Clamps the exposure in place through the ref parameter and returns false whenever it
        /// fell outside the range. For example, 2500 with the default range becomes 2000 and the
        /// method returns false.
        /// </summary>
        public static bool ValidateExposure(ref float exposure, Range<float> validRange)
        {
            bool valid = true;
            if (!validRange.Contains(exposure))
            {
                if (exposure > validRange.Max)
                {
                    exposure = validRange.Max;
                }
                else if (exposure < validRange.Min)
                {
                    exposure = validRange.Min;
                }
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// Starts from the first exposure of the overview band in the scan settings and rescales it
        /// from the scan objective to the overview objective. It then applies the configured
        /// factor, caps the result at the prescan maximum, and finally bounds it to the valid
        /// range.
        /// </summary>
        public static float GetFLOverviewExposure(this Protocol proto, string overviewObjective)
        {
            var scanExposureMs = proto.ScanBands.GetBandByExcitedBandID(proto.OverviewBand).Exposure[0];
            var exposureMs = Math.Min(
                ScaleExposureTimeToObjective(proto.ScanObjective, scanExposureMs, overviewObjective)
                          * (float)ConfigHelperBase.FLOverviewExposureFactor,
                ConfigHelperBase.MaxPrescanFLExpMs);
            return ValidExposureRange.Bound(exposureMs);
        }

        public static float ScaleExposureTimeToObjective(string fromObj, float exp, string toObj)
        {
            float naFrom = ExposureRules.GetNumericalAperture(fromObj);
            float naTo = ExposureRules.GetNumericalAperture(toObj);

            // Exposure grows as the target aperture shrinks. From 20x (0.75) to 10x (0.45), the
            // factor is (0.75/0.45)² ≈ 2.78, so 100 ms becomes about 278 ms.
            float exposureFactor = (float)Math.Pow(naFrom / naTo, 2.0);

            return exp * exposureFactor;
        }

    }
}
