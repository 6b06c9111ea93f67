/*
 * Eight orientation codes, 1 to 8, naming where row 0 and column 0 lie.
 */
namespace LibTIFF
{
    public enum OrientationType : uint
    {
        TopLeft = 1,
        TopRight,
        BottomRight,
        BottomLeft,
        LeftTop,
        RightTop,
        RightBottom,
        LeftBottom,

    }
}
