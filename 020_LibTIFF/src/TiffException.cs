using System;

namespace LibTIFF
{
    /// <summary>
    /// A failed TIFF operation.
    /// </summary>
    public class TiffException : Exception
    {
        public TiffException(string message) : base(message)
        {
        }

        /// <summary>
        /// The message is the two parts joined, e.g. "Error parsing query type: Tag Type 5 is not Supported".
        /// </summary>
        public TiffException(string message, string detail) : base(message + ": " + detail)
        {
        }
    }
}
