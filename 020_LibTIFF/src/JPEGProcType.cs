/*
 * JPEG process codes: Baseline is 1 and Lossless is 14, with nothing between.
 */
namespace LibTIFF
{
    public enum JPEGProcType : uint
    {
        Baseline = 1,
        Lossless=14,
    }
}
