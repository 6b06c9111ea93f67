/*
 * Bit order within each byte: most significant bit first (1), or least significant first (2).
 */
namespace LibTIFF
{
    public enum  FillOrderType:uint
    {
        MsbToLsb=1,
        LsbToMsb=2,
    }
}
