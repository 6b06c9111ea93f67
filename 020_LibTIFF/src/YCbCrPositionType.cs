/*
 * Chroma sample position codes: Centered is 1, and Cosited follows as 2.
 */
namespace LibTIFF
{
    public enum YCbCrPositionType : uint
    {
        Centered = 1,
        Cosited,
    }
}
