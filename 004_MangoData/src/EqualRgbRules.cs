/*
 * Splits the captured wavelengths into three colour rows by wavelength and returns a 3-by-N weight
 * matrix with one column per wavelength. GetWeights reads the wavelengths from the rules and hands
 * monochrome output to getMonochromeWeights. Otherwise getWavelengthRange cuts the sorted
 * wavelengths into three ranges, and getWeights turns those ranges into normalised 0/1 membership
 * weights. Serialization writes a rules version of 2 ahead of the base class data.
 */
using FenteRia;

using System;
using System.Collections.Generic;
using System.Linq;

using Mango.Serialization;

namespace Mango.Data
{
    /// <summary>
    /// Equally splits the captured wavelengths into R, G, and B.
    /// </summary>
    [MangoSerialization(SerializeAs = "EqualRgbRules")]
    public partial class EqualRgbRules : CubeWeightingBase
    {
        #region Const/Static Data

        private static readonly String kSerializeAs = "EqualRgbRules";

        #endregion

        #region CubeWeightingBase Overrides

        public override double[,] GetWeights<T>(IEnumerable<T> rules, EImagingMode mode, EImageFormat format, Boolean isOD)
        {
            float[] wavelengths = rules.Wavelengths();
            UInt32 numBands = (UInt32)wavelengths.Length;

            if (format == EImageFormat.cft_Monochrome)
            {
                return getMonochromeWeights(numBands);
            }

            // The ranges come from sorted wavelengths, but the columns follow the rules' own
            // order, so each column lines up with its band.
            Range<Single>[] wavelengthRanges = getWavelengthRange(wavelengths);
            return getWeights(wavelengthRanges, wavelengths);
        }

        #endregion

        #region Private Methods

        private Range<Single>[] getWavelengthRange(float[] wavelengths)
        {
            Int32 numWavelengths = wavelengths.Length;
            List<Single> sortedWavelengths = wavelengths.ToList();
            sortedWavelengths.Sort();
            Range<Single>[] ranges = new Range<Single>[3];
            if (numWavelengths == 1)
            {
                // ContainsOpenRight excludes the upper bound, so adding 1 keeps the largest
                // wavelength inside the last range. With a single wavelength, all three rows give
                // it weight 1.
                Range<Single> rng = new Range<Single>(sortedWavelengths[0], sortedWavelengths.Last() + 1f);
                ranges = new Range<float>[] { rng, rng, rng };
            }
            else if (numWavelengths == 2)
            {
                // For wavelengths 500 and 600, the ranges [500,600), [500,601) and [600,601) give
                // rows {1,0}, {0.5,0.5} and {0,1} after normalising.
                Range<Single> rng1 = new Range<Single>(sortedWavelengths[0], sortedWavelengths[1]);
                Range<Single> rng2 = new Range<Single>(sortedWavelengths[0], sortedWavelengths[1] + 1f);
                Range<Single> rng3 = new Range<Single>(sortedWavelengths[1], sortedWavelengths[1] + 1f);
                ranges = new Range<float>[] { rng1, rng2, rng3 };
            }
            else
            {
                // Integer division rounds the cut points up. For 6 wavelengths, first=2 and
                // second=4, so each range holds two. For 4 wavelengths, first=2 and second=3, so
                // the ranges hold 2, 1 and 1.
                int first = (numWavelengths + 2) / 3;
                int second = ((2 * numWavelengths) + 2) / 3;
                Range<Single> rng1 = new Range<Single>(sortedWavelengths[0], sortedWavelengths[first]);
                Range<Single> rng2 = new Range<Single>(sortedWavelengths[first], sortedWavelengths[second]);
                Range<Single> rng3 = new Range<Single>(sortedWavelengths[second], sortedWavelengths.Last() + 1f);
                ranges = new Range<float>[] { rng1, rng2, rng3 };
            }

            return ranges;
        }

        private Double[,] getWeights(Range<Single>[] ranges, float[] wavelengths)
        {
            Int32 rgbIdx, wIdx, len;
            Double[,] weights = new Double[3, wavelengths.Length];
            Double[] nRangeVals = new Double[3];

            for (wIdx = 0; wIdx < wavelengths.Length; wIdx++)
            {
                for (rgbIdx = 0; rgbIdx < 3; rgbIdx++)
                {
                    weights[rgbIdx, wIdx] = ranges[rgbIdx].ContainsOpenRight(wavelengths[wIdx]) ? 1 : 0;
                    nRangeVals[rgbIdx] += weights[rgbIdx, wIdx];
                }
            }

            // Divides each row by the number of wavelengths that fall in its range, so the weights
            // in that row add up to 1.
            for (len = 0; len < wavelengths.Length; len++)
            {
                for (rgbIdx = 0; rgbIdx < 3; rgbIdx++)
                {
                    weights[rgbIdx, len] /= nRangeVals[rgbIdx];
                }
            }

            return weights;
        }
        #endregion

        #region IMangoSerializable Members

        public override void Serialize(Serializer ser)
        {
            ser.Serialize(2, "RULESETVERSION");
            base.Serialize(ser);
        }

        public override void Deserialize(Serializer ser)
        {
            // Version 1 data has no base-class section, so base.Deserialize runs only for later
            // versions. Any version other than 1 or 2 ends in ArgumentOutOfRangeException.
            int version = ser.Deserialize<int>("RULESETVERSION");

            //Check base version for versions after the first one
            if (version > 1)
            {
                base.Deserialize(ser);
            }

            if (version != 1 && version != 2)
            {
                throw new ArgumentOutOfRangeException(String.Format("Got unknown version value ({0}).", version));
            }
        }

        #endregion
    }
}
