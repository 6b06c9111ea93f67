using System;

namespace Lego.Acquisition
{
    /// <summary>The height sensor could not measure a height (coverslip top, focus on a blank slide).</summary>
    public class HeightSensingException : Exception
    {
        public HeightSensingException(string message) : base(message) { }
    }
}
