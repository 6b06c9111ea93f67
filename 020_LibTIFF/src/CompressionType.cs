/*
 * Compression scheme codes stored as uint. A member without an explicit value takes the previous
 * value plus one, so CCIT1D is 2.
 */
namespace LibTIFF
{
    public enum CompressionType : uint
    {
        Uncompressed = 1,
        CCIT1D,
        Group3Fax,
        /// <summary>
        /// T4 is only an alias of Group3Fax (3), so Group4Fax becomes 4, then LZW 5, OldJPEG 6 and
        /// JPEG 7.
        /// </summary>
        T4 = Group3Fax,
        Group4Fax,
        T6 = Group4Fax,
        LZW,
        OldJPEG,
        JPEG,
        T85 = 9,
        T43,
        NeXT = 32766,
        RLEW = 32771,
        PackBits = 32773,
        ThunderScan = 32809,
        It8CTPad=32895,
        It8LW=32896,
        It8MP=32897,
        It8Binary=32898,
        PixarFilm = 32908,
        PixarLog,
        Deflate = 32946,
        /// <summary>
        /// AdobeDeflate is 8, listed out of numeric order; Deflate is 32946.
        /// </summary>
        AdobeDeflate = 8,
        OceanaDCS = 32947,
        IsoJBIG = 34661,
        SgiLog = 34676,
        SgiLog24 = 34677,
        LeadToolsJPeg2000 = 34712,
        LZMA = 34925,

    }
}
