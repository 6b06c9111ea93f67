/*
 * Converts a float to decimal, clamping values at or beyond decimal's range to decimal.MinValue or
 * decimal.MaxValue instead of letting the conversion overflow.
 */
using System;

namespace FenteRia
{
    public static class DecimalExtensions
    {
        /// <summary>
        /// The range limits are converted to float once, so each call compares floats.
        /// </summary>
        private static readonly float MinFloatDecimal = Convert.ToSingle(decimal.MinValue);
        private static readonly float MaxFloatDecimal = Convert.ToSingle(decimal.MaxValue);

        public static decimal SafeToDecimal(this float f)
        {
            if (f <= MinFloatDecimal) return decimal.MinValue;
            if (f >= MaxFloatDecimal) return decimal.MaxValue;
            try
            {
                return Convert.ToDecimal(f);
            }
            catch (OverflowException e)
            {
                // Any overflow that the clamping does not catch is rethrown, wrapped with the
                // original exception as its inner exception.
                throw new Exception("Unexpected overflow in float to decimal conversion.", e);
            }
        }
    }
}
