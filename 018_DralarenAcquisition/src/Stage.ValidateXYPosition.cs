using System;
using FenteRia;

namespace Dralaren.Acquisition
{
    public abstract partial class Stage
    {
        /// <summary>
        /// Throws when a user XY position lies outside the selected region's user limits (edges
        /// included). Like ValidateZPosition, each coordinate is rounded before the check.
        /// </summary>
        protected void ValidateXYPosition(PointD p)
        {
            var limits = RegionMotionLimits;
            var xRange = new Range<double>(limits.Left, limits.Right);
            var yRange = new Range<double>(limits.Top, limits.Bottom);
            if (!xRange.Contains(Math.Round(p.X)) || !yRange.Contains(Math.Round(p.Y)))
                throw new ArgumentOutOfRangeException("XY", string.Format("Stage position {0} is outside the user limits {1}.",
                                                                          p, limits));
        }
    }
}
