/*
 * Ink set codes: CMYK is 1, and MultiInk follows as 2.
 */
namespace LibTIFF
{
    public enum InkSetType : uint
    {
        CMYK=1,
        MultiInk,
    }
}
