using System;

namespace LibTIFF
{
    /// <summary>
    /// Flags may combine, e.g. ReducedImage | Mask is 5; 0 is a plain full image.
    /// </summary>
    [Flags]
    public enum SubfileType : uint
    {
        ReducedImage=1,
        Page=2,
        Mask=4,
    }
}
