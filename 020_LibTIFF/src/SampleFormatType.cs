/*
 * Sample data format codes 1 to 6, stored as ushort, unlike the uint enums beside it.
 */
namespace LibTIFF
{
    public enum SampleFormatType : ushort
    {
        UINT = 1,
        Int,
        IEEEFP,
        Undefined,
        ComplexInt,
        ComplexIEEE,
    }
}
