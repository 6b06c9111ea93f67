namespace LibTIFF
{
    /// <summary>
    /// The TIFF field data types (libtiff's TIFFDataType), as passed to DataWidth.
    /// </summary>
    public enum DataType
    {
        NoType = 0,
        Byte = 1,
        Ascii = 2,
        Short = 3,
        Long = 4,
        Rational = 5,
        SByte = 6,
        Undefined = 7,
        SShort = 8,
        SLong = 9,
        SRational = 10,
        Float = 11,
        Double = 12,
        Ifd = 13,
        Long8 = 16,
        SLong8 = 17,
        Ifd8 = 18,
    }
}
