/*
 * Raw (0) and RGB (1) JPEG colour modes, the same values as TiffTag's JPEGCOLORMODE members.
 */
namespace LibTIFF
{
    public enum JPEGColorModeType : uint
    {
        Raw=0,
        RGB=1,
    }
}
