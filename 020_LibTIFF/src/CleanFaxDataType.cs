/*
 * Codes, stored as uint, saying whether received fax data still has uncorrected errors.
 */
namespace LibTIFF
{
    public enum CleanFaxDataType:uint
    {
        Clean = 0,
        Regenerated = 1,
        Unclean = 2,
    }
}
