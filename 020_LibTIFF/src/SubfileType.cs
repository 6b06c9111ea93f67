using System;

namespace LibTIFF
{
    /// <summary>
    /// Flags may combine, e.g. REDUCEDIMAGE | Mask is 5; DEFAULT (0) is a plain full image.
    /// </summary>
    [Flags]
    public enum SubfileType : uint
    {
        DEFAULT=0,
        REDUCEDIMAGE=1,
        Page=2,
        Mask=4,
    }
}
