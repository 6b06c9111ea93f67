/*
 * Integer helpers: rounding to a multiple of a step, the minimum or maximum of two or more values,
 * and base-2 logarithms rounded down or up by shifting. RoundUp moves toward positive infinity and
 * RoundDown toward negative infinity for either sign of value, because C#'s % takes the sign of
 * the dividend.
 */
using System;

namespace FenteRia
{
    public static class MathExtensions
    {
        /// <summary>
        /// Rounds the value up to the next multiple if not already a multiple of step.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="step">Step.</param>
        public static int RoundUp(this int value, int step)
        {
            // A zero step returns the value unchanged instead of dividing by zero. For 7 and step
            // 3 the remainder 1 gives 7 + 3 - 1 = 9; for -7 the remainder -1 gives -7 + 1 = -6.
            if (step == 0) return value;
            var remainder = value%step;
            if (remainder == 0) return value;
            if (value >= 0) return value + Math.Abs(step) - remainder;
            return value - remainder;
        }

        /// <summary>
        /// Rounds the value down to the next multiple if not already a multiple of step.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="step">Step.</param>
        public static int RoundDown(this int value, int step)
        {
            if (step == 0) return value;
            var remainder = value%step;
            if (remainder == 0) return value;
            if (value >= 0) return value - remainder;
            // For -7 and step 3 the remainder is -1, so the result is -7 - 3 + 1 = -9; for 7 it is
            // 7 - 1 = 6.
            return value - Math.Abs(step) - remainder;
        }

        public static int Min(int first, int second, params int[] rest)
        {
            int ret = Math.Min(first, second);
            foreach (int num in rest)
                ret = Math.Min(ret, num);
            return ret;
        }

        public static int Max(int first, int second, params int[] rest)
        {
            int ret = Math.Max(first, second);
            foreach (int num in rest)
                ret = Math.Max(ret, num);
            return ret;
        }

        public static float Min(float first, float second, params float[] rest)
        {
            float ret = Math.Min(first, second);
            foreach (float num in rest)
                ret = Math.Min(ret, num);
            return ret;
        }

        public static float Max(float first, float second, params float[] rest)
        {
            float ret = Math.Max(first, second);
            foreach (float num in rest)
                ret = Math.Max(ret, num);
            return ret;
        }

        /// <summary>
        /// Takes the floor of number minus one and adds one: 9 gives FloorLog2(8) + 1 = 4, while 8
        /// gives FloorLog2(7) + 1 = 3. Zero, one and negative numbers give 0.
        /// </summary>
        public static int CeilingLog2(this int number)
        {
            if (number <= 1) return 0;
            return FloorLog2(number - 1) + 1;
        }

        public static int FloorLog2(this int number)
        {
            // Counts halvings until the value reaches one: 9 shifts to 4, 2 and then 1, giving 3.
            if (number <= 1) return 0;

            int res = 0;
            while (number > 1)
            {
                ++res;
                number >>= 1;
            }
            return res;
        }
    }
}
