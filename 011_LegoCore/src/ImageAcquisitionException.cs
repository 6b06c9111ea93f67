/*
 * Carries the cycle number and experiment of a failed acquisition, copying the wrapped exception's
 * message and its inner exception, not the wrapped exception itself.
 */
using System;

namespace Lego.Core
{
    public class ImageAcquisitionException : Exception
    {
        public ImageAcquisitionException(int cycleNumber, ExperimentDescription exp, Exception ex)
            : base(ex.Message, ex.InnerException)
        {
            CycleNumber = cycleNumber;
            ExpDescription = exp;
        }

        public int CycleNumber { get; private set; }

        public ExperimentDescription ExpDescription { get; private set; }
    }
}
