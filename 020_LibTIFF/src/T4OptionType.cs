using System;

namespace LibTIFF
{
    /// <summary>
    /// Bit flags; 2D encoding with fill bits is 0x5.
    /// </summary>
    [Flags]
    public enum T4OptionType : uint
    {
        Encoding2D= 0x1,	/* 2d-encoded data */
        Uncompressed= 0x2,	/* data not compressed */
        FillBits= 0x4	/* fill to byte boundary */
    }
}
