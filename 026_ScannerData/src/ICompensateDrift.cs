/*
 * Accepts Z-mechanism status reports stamped with a UTC time and exposes a drift factor as a
 * double.
 */
using System;
using Dralaren.Acquisition;

namespace Scanner.Data
{
    public interface ICompensateDrift
    {
        void UpdateStatus(DateTime currentUtcTime, ZMechanismStatus zmechStatus);

        double GetDriftFactor();
    }
}
