/*
 * Rounds integers to a multiple of a step, takes the minimum or maximum of two or more values, and
 * computes integer base-2 logarithms; CeilingLog2 is built on FloorLog2.
 */
using System;

namespace FenteRia
{
    public static class MathExtensions
    {
        public static int RoundUp(this int value, int step)
        {
            if (step == 0)
                return value;

            // C# remainder keeps the sign of value, so -7 % 5 is -2 and subtracting it moves
            // toward zero. For 7 and 5 this gives 5, then one step is added to reach 10. For -7 it
            // gives -5, which is already the ceiling.
            int remainder = value % step;
            if (remainder == 0)
                return value;

            int result = value - remainder;
            if (value >= 0)
                result += Math.Abs(step);

            return result;
        }

        public static int RoundDown(this int value, int step)
        {
            if (step == 0)
                return value;

            int remainder = value % step;
            if (remainder == 0)
                return value;

            // Truncating toward zero is already the floor for positive values; negatives need one
            // more step, so -7 and 5 give -5 and then -10.
            int result = value - remainder;
            if (value < 0)
                result -= Math.Abs(step);

            return result;
        }

        public static int Min(int first, int second, params int[] rest)
        {
            var res = Math.Min(first, second);
            foreach (var i in rest)
                res = Math.Min(res, i);
            return res;
        }

        public static int Max(int first, int second, params int[] rest)
        {
            var res = Math.Max(first, second);
            foreach (var i in rest)
                res = Math.Max(res, i);
            return res;
        }

        public static float Min(float first, float second, params float[] rest)
        {
            var res = Math.Min(first, second);
            foreach (var i in rest)
                res = Math.Min(res, i);
            return res;
        }

        public static float Max(float first, float second, params float[] rest)
        {
            var res = Math.Max(first, second);
            foreach (var i in rest)
                res = Math.Max(res, i);
            return res;
        }

        /// <summary>
        /// Computes ceil(log2(number))
        /// </summary>
        public static int CeilingLog2(this int number)
        {
            if (number <= 1)
                return 0;

            // For n above 1, ceil(log2(n)) equals floor(log2(n - 1)) + 1. For example, 5 gives 2 +
            // 1 = 3, and 8 also gives 2 + 1 = 3.
            return (number - 1).FloorLog2() + 1;
        }

        /// <summary>
        /// Computes floor(log2(number))
        /// </summary>
        public static int FloorLog2(this int number)
        {
            if (number <= 1)
                return 0;

            int result = 0;

            // Counts halvings until one remains, so 5 becomes 2 and then 1, giving 2.
            while (number > 1)
            {
                result += 1;
                number >>= 1;
            }

            return result;
        }
    }
}
