using System;

namespace FenteRia {
    /// <summary>
    /// Helpers for reporting enum values that a switch does not handle.
    /// </summary>
    public static class EnumUtils {

        /// <summary>
        /// Creates, rather than throws, an exception specifying the unrecognized value.
        /// </summary>
        /// <param name="x">a value of the offending enum type.</param>
        /// <param name="paramName">name of param.</param>
        public static ArgumentOutOfRangeException UnrecognizedException(this Enum x, string paramName) {
            // The message names the runtime enum type and the value's string form.
            string messageStr = string.Format("Unrecognized value for enumerated type {0}: {1}",
                x.GetType().Name, x);
            // Returned for the caller to throw, so the stack trace starts at the throw site.
            return new ArgumentOutOfRangeException(paramName, messageStr);
        }
        //end method UnrecognizedException
    } //end class EnumUtils
}
