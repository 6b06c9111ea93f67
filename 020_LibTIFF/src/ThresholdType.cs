/*
 * Codes for how an image was thresholded, numbered 1 to 3 starting at Bilevel.
 */
namespace LibTIFF
{
    public enum ThresholdType: uint
    {
        Bilevel=1,
        HalfTone,
        ErrorDiffusion,
    }
}
