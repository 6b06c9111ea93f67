/*
 * Unit scales for grey response values, numbered 1 to 5 starting at tenths.
 */
namespace LibTIFF
{
    public enum GrayResponseUnitType:uint
    {
        Tenths=1,
        Hundredths,
        Thousandths,
        TenThousandths,
        HundredThousandths,
    }
}
