namespace LibTIFF
{
    /// <summary>
    /// CONTIG interleaves samples per pixel; Separate keeps one plane per sample.
    /// </summary>
    public enum PlanarConfigType : uint
    {
        CONTIG=1,
        Separate,
    }
}
