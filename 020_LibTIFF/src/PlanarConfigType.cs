namespace LibTIFF
{
    /// <summary>
    /// Contiguous interleaves samples per pixel; Separate keeps one plane per sample.
    /// </summary>
    public enum PlanarConfigType : uint
    {
        Contiguous=1,
        Separate,
    }
}
