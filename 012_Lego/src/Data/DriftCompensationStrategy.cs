using System;

using FenteRia;

using Scanner.Data;

using Dralaren.Acquisition;

namespace Lego.Data
{
    /// <summary>
    /// A class for providing Lego-based equations for the drift 
    /// compensation strategy method of estimating the current Z-offset
    /// to be used in acquistion for a given XY location on the slide.
    /// </summary>
    public class DriftCompensationStrategy : ICompensateDrift
    {
        #region ICompensateDrift interface

        public void UpdateStatus(DateTime time, ZMechanismStatus status)
        {

        }

        /// <summary>
        /// The factor is a constant 1/3, independent of any status passed to UpdateStatus, which
        /// ignores it.
        /// </summary>
        public double GetDriftFactor()
        { 
            return 1.0 / 3.0;
        }

        #endregion ICompensateDrift interface
    }
}
