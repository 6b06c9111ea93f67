/*
 * Unit scales for colour response values, numbered 1 to 5 starting at tenths.
 */
namespace LibTIFF
{
    public enum ColorResponseUnitType:uint
    {
        Tenths=1,
        Hundredths,
        Thousandths,
        TenThousandths,
        HundredThousandths,
    }
}
