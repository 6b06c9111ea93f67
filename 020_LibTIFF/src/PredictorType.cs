/*
 * Predictor codes numbered from 1. None is 1, so 0 names no member.
 */
namespace LibTIFF
{
    public enum PredictorType : uint
    {
        None=1,
        Horizontal,
        FloatingPoint,
    }
}
