/*
 * Builds an ArgumentOutOfRangeException naming the enum's type and value, and returns it for
 * callers to throw on an unhandled case.
 */
using System;

namespace FenteRia
{
    public static class EnumUtils
    {
        public static ArgumentOutOfRangeException UnrecognizedException(this Enum x, string paramName)
        {
            string msg = string.Format("{0} value of {1} is unsupported.", x.GetType().Name, x);
            return new ArgumentOutOfRangeException(paramName, msg);
        }
    }
}
