using System;
using System.Linq;

namespace FenteRia
{
    /// <summary>
    /// Finds round numbers next to a given value, e.g. for "pretty" tick scales.
    /// </summary>
    /// <remarks>
    /// Not thread safe.
    /// </remarks>
    public partial class PrettyNumber
    {
        /// <summary>
        /// Precondition: value should be positive and finite; zero or negative values make
        /// Math.Log10 return -Infinity or NaN, and every later step inherits that.
        /// </summary>
        private readonly double value; // the value
        private readonly double expval; // floor(log10(value))
        private readonly double mulfact; // value / 10^expval

        private static double[] P;

        public PrettyNumber(double value)
        {
            this.value = value;
            double log10 = Math.Log10(value);
            this.expval = Math.Floor(log10);
            // Scaled into [1, 10) for positive input, e.g. 347 gives expval 2 and mulfact 3.47.
            this.mulfact = value / Math.Pow(10, this.expval);
        }

        private double Mulfact(double mul)
        {
            return mul * Math.Pow(10, this.expval); // recover the value from the exponent and multiplier
        }

        public double NextLarger()
        {
            // Move through the multipliers until we reach the current mulfact.

            foreach (double a in this.Multipliers())
            {
                // Returns the first multiplier at or above mulfact, so the result depends on
                // Multipliers() yielding ascending values.
                if (a >= this.mulfact)
                {
                    return this.Mulfact(a); // multiply by 10^(expval) to recover the actual value
                }
            }

            // Reached when no multiplier is at least mulfact; callers get 0, not a scale value.
            return 0.0;
        }

        public double NextSmaller()
        {
            // Move through the multipliers until we reach the current mulfact.

            foreach (double a in Enumerable.Reverse(this.Multipliers()))
            {
                // Walks the ascending multipliers from the top, so the first one at or below
                // mulfact is the nearest smaller one.
                if (a <= this.mulfact)
                {
                    return this.Mulfact(a); // multiply by 10^(expval) to recover the actual value
                }
            }

            return 0.0;
        }
    }
}
