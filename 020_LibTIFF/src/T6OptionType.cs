using System;

namespace LibTIFF
{
    /// <summary>
    /// Only bit 0x2 is defined, matching the T4 Uncompressed bit.
    /// </summary>
    [Flags]
    public enum T6OptionType : uint
    {
        Uncompressed = 0x2,	/* data not compressed */

    }
}
