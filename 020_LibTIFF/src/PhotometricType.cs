namespace LibTIFF
{
    /// <summary>
    /// Values of the Photometric tag (libtiff's PHOTOMETRIC_*).
    /// </summary>
    public enum PhotometricType : ushort
    {
        MINISBLACK = 1,
        RGB = 2,
    }
}
