/*
 * Maps each listed CoverslipThickness value to a fixed double through an extension method, and
 * throws for any value the switch does not list.
 */
using FenteRia;

namespace Scanner.Data
{
    public static class CoverslipThicknessHelper
    {
        public static double NominalMicrons(this CoverslipThickness ct)
        {
            switch (ct)
            {
                case CoverslipThickness.Zero:
                    return 105.0;

                case CoverslipThickness.Normal:
                    return 170;

                case CoverslipThickness.Thicker:
                    return 225;

                case CoverslipThickness.Three:
                    return 305;

                case CoverslipThickness.Four:
                    return 425;

                case CoverslipThickness.FlowCell:
                    return 800;
            }

            // Reached only when no case matched, such as an integer cast to the enum outside its
            // listed members; EnumUtils builds the exception and it is thrown here.
            throw EnumUtils.UnrecognizedException(ct, nameof(ct));
        }
    }
}
