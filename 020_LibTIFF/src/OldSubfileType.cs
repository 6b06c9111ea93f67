/*
 * Older subfile kind codes, Image 1, ReducedImage 2, Page 3; these are not flags.
 */
namespace LibTIFF
{
    public enum OldSubfileType : uint
    {
        Image=1,
        ReducedImage,
        Page,
    }
}
