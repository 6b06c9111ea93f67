using System;

namespace Scanner.Acquisition
{
    /// <summary>
    /// Thrown when the regions of an MSI task could not all be acquired.
    /// </summary>
    public class MsiRegionAcquisitionException : Exception
    {
        public MsiRegionAcquisitionException(string message) : base(message) { }
    }
}
