/*
 * Extension methods that give each WellType its grid shape and its capacity per well in
 * milliliters. Any value outside the three defined members throws ArgumentException. SLAS96 gives
 * 8 rows by 12 columns at 0.30 ml, SLAS12 gives 3 by 4 at 3.00 ml, and SLAS6 gives 3 by 2 at 9.00
 * ml.
 */
using System;

namespace Prinera.Fluidics 
{
    public static class WellTypeHelper
    {
        public static int RowCount(this WellType type) {
            switch (type) {
                case WellType.SLAS6:
                    return 3;
                case WellType.SLAS12:
                    return 3;
                case WellType.SLAS96:
                    return 8;
                default:
                    throw new ArgumentException("WellType not supported");
            };
        }

        public static int ColCount(this WellType type) {
            switch (type) {
                case WellType.SLAS6:
                    return 2;
                case WellType.SLAS12:
                    return 4;
                case WellType.SLAS96:
                    return 12;
                default:
                    throw new ArgumentException("WellType not supported");
            };
        }

        /// <summary>
        /// Capacity is per well, so an SLAS12 plate's twelve wells of 3.00 ml come to 36 ml across
        /// the plate.
        /// </summary>
        public static double CapaticyMl(this WellType type) {
            switch (type) {
                case WellType.SLAS6:
                    return 9.00;
                case WellType.SLAS12:
                    return 3.00;
                case WellType.SLAS96:
                    return 0.30;
                default:
                    throw new ArgumentException("WellType not supported");
            };
        }
    }
}
