/*
 * Codes, as uint, saying whether an extra sample is alpha, and which kind.
 */
namespace LibTIFF
{
    public enum ExtraSampleType : uint
    {
        Unspecified = 0,
        AssociatedAlpha = 1,
        UnassociatedAlpha = 2
    }
}
