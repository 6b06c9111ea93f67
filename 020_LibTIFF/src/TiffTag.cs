using System;

namespace LibTIFF
{
    /// <summary>
    /// Mixes tag numbers with the values those tags may hold, so many members share a number and
    /// Enum.ToString cannot pick a unique name.
    /// </summary>
    public enum TiffTag : uint
    {
        /// <summary>
        /// Value members follow the tag they belong to until the next tag number.
        /// </summary>
        SUBFILETYPE = 254,
        FILETYPE_REDUCEDIMAGE = 0x1,	/* reduced resolution version */
        FILETYPE_PAGE = 0x2,	/* one page of many */
        FILETYPE_MASK = 0x4,	/* transparency mask */
        /// <summary>
        /// 255 shares its number with no value member because all value codes here are small.
        /// </summary>
        OldSubfileType = 255,
        OFILETYPE_IMAGE = 1,	/* full resolution image data */
        OFILETYPE_REDUCEDIMAGE = 2,	/* reduced size image data */
        OFILETYPE_PAGE = 3,	/* one page of many */
        IMAGEWIDTH = 256,
        IMAGELENGTH = 257,
        BITSPERSAMPLE = 258,
        /// <summary>
        /// Tag numbers are not kept in ascending order; look each one up by name, not by position.
        /// </summary>
        SAMPLESPERPIXEL = 277,
        ROWSPERSTRIP = 278,
        COMPRESSION = 259,
        /// <summary>
        /// Values 1 to 10 overlap the CompressionType codes and carry the same numbers.
        /// </summary>
        COMPRESSION_NONE = 1,	/* dump mode */
        COMPRESSION_CCITTRLE = 2,	/* CCITT modified Huffman RLE */
        COMPRESSION_CCITTFAX3 = 3,	/* CCITT Group 3 fax encoding */
        /// <summary>
        /// Each TIFF 6 name repeats the older fax number, e.g. T4 and FAX3 are both 3.
        /// </summary>
        COMPRESSION_CCITT_T4 = 3,	/* CCITT T.4 (TIFF 6 name) */
        COMPRESSION_CCITTFAX4 = 4,	/* CCITT Group 4 fax encoding */
        COMPRESSION_CCITT_T6 = 4,	/* CCITT T.6 (TIFF 6 name) */
        COMPRESSION_LZW = 5,	/* Lempel-Ziv  & Welch */
        COMPRESSION_OJPEG = 6,	/* !6.0 JPEG */
        COMPRESSION_JPEG = 7,	/* %JPEG DCT compression */
        COMPRESSION_T85 = 9,	/* !TIFF/FX T.85 JBIG compression */
        COMPRESSION_T43 = 10,	/* !TIFF/FX T.43 colour by layered JBIG compression */
        PHOTOMETRIC = 262,
        /// <summary>
        /// White-is-zero takes 0, so a zero value is a real photometric setting, not an empty one.
        /// </summary>
        PHOTOMETRIC_MINISWHITE = 0,	/* min value is white */
        PHOTOMETRIC_MINISBLACK = 1,	/* min value is black */
        PHOTOMETRIC_RGB = 2,	/* RGB color model */
        PHOTOMETRIC_PALETTE = 3,	/* color map indexed */
        PHOTOMETRIC_MASK = 4,	/* $holdout mask */
        PHOTOMETRIC_SEPARATED = 5,	/* !color separations */
        PHOTOMETRIC_YCBCR = 6,	/* !CCIR 601 */
        /// <summary>
        /// 7 has no name here; the list jumps from YCbCr 6 to CIELAB 8.
        /// </summary>
        PHOTOMETRIC_CIELAB = 8,	/* !1976 CIE L*a*b* */
        PHOTOMETRIC_ICCLAB = 9,	/* ICC L*a*b* [Adobe TIFF Technote 4] */
        PHOTOMETRIC_ITULAB = 10,	/*  ITU L*a*b* */
        IMAGEDESCRIPTION = 270,
        Make = 271,
        Model = 272,
        STRIPOFFSETS = 273,
        STRIPBYTECOUNTS = 279,
        ORIENTATION = 274,
        ORIENTATION_TOPLEFT = 1,	/* row 0 top, col 0 lhs */
        ORIENTATION_TOPRIGHT = 2,	/* row 0 top, col 0 rhs */
        ORIENTATION_BOTRIGHT = 3,	/* row 0 bottom, col 0 rhs */
        ORIENTATION_BOTLEFT = 4,	/* row 0 bottom, col 0 lhs */
        ORIENTATION_LEFTTOP = 5,	/* row 0 lhs, col 0 top */
        ORIENTATION_RIGHTTOP = 6,	/* row 0 rhs, col 0 top */
        ORIENTATION_RIGHTBOT = 7,	/* row 0 rhs, col 0 bottom */
        ORIENTATION_LEFTBOT = 8,	/* row 0 lhs, col 0 bottom */
        XRESOLUTION = 282,
        YRESOLUTION = 283,
        PLANARCONFIG = 284,
        PLANARCONFIG_CONTIG = 1,	/* single image plane */
        PLANARCONFIG_SEPARATE = 2,	/* separate planes of data */
        XPOSITION = 286,
        YPOSITION = 287,
        RESOLUTIONUNIT = 296,
        RESUNIT_NONE = 1,	/* no meaningful units */
        RESUNIT_INCH = 2,	/* English */
        RESUNIT_CENTIMETER = 3,	/* Metric */
        PageNumber = 297,
        TransferFunction = 301,
        SOFTWARE = 305,
        DATETIME = 306,
        Artist = 315,
        HostComputer = 316,
        TILEWIDTH = 322,
        TILELENGTH = 323,
        TILEOFFSETS = 324,
        TILEBYTECOUNTS = 325,
        SAMPLEFORMAT = 339,
        SAMPLEFORMAT_UINT =1,	/* !unsigned integer data */
        SAMPLEFORMAT_INT = 2,	/* !signed integer data */
        SAMPLEFORMAT_IEEEFP = 3,	/* !IEEE floating point data */
        SAMPLEFORMAT_VOID = 4,	/*  !untyped data */
        SAMPLEFORMAT_COMPLEXINT = 5,	/*  !complex signed int */
        SAMPLEFORMAT_COMPLEXIEEEFP=6,	/*  !complex ieee floating */

        /// <summary>
        /// These sample-range tags follow SampleFormat and take typed values of that format.
        /// </summary>
        SMINSAMPLEVALUE = 340,
        SMAXSAMPLEVALUE = 341,
        /// <summary>
        /// 0x10000 + 27 is 65563, above any 16-bit tag number, so it cannot collide with a tag read
        /// from a file.
        /// </summary>
        PerSample = (0x10000 + 27),
        /// <summary>
        /// Each value group from here to the JPEG values has its own enum type with the same
        /// numbers; changing one means changing both.
        /// </summary>
        PERSAMPLE_MERGED = 0,	/* present as a single value */
        PERSAMPLE_MULTI = 1,	/* present as multiple values */
        FILLORDER_MSB2LSB = 1,	/* most significant -> least */
        FILLORDER_LSB2MSB = 2,	/* least significant -> most */
        THRESHHOLD_BILEVEL = 1,	/* b&w art scan */
        THRESHHOLD_HALFTONE = 2,	/* or dithered scan */
        THRESHHOLD_ERRORDIFFUSE = 3,	/* usually floyd-steinberg */
        GRAYRESPONSEUNIT_10S = 1,/* tenths of a unit */
        GRAYRESPONSEUNIT_100S = 2,	/* hundredths of a unit */
        GRAYRESPONSEUNIT_1000S = 3,	/* thousandths of a unit */
        GRAYRESPONSEUNIT_10000S = 4,	/* ten-thousandths of a unit */
        GRAYRESPONSEUNIT_100000S = 5,	/* hundred-thousandths */
        /// <summary>
        /// Group 3 bits combine: 2D coding plus fill bits is 0x5.
        /// </summary>
        GROUP3OPT_2DENCODING = 0x1,/* 2-dimensional coding */
        GROUP3OPT_UNCOMPRESSED = 0x2,/* data not compressed */
        GROUP3OPT_FILLBITS = 0x4,	/* fill to byte boundary */
        GROUP4OPT_UNCOMPRESSED = 0x2,	/* data not compressed */
        COLORRESPONSEUNIT_10S = 1,/* tenths of a unit */
        COLORRESPONSEUNIT_100S = 2,	/* hundredths of a unit */
        COLORRESPONSEUNIT_1000S = 3,	/* thousandths of a unit */
        COLORRESPONSEUNIT_10000S = 4,	/* ten-thousandths of a unit */
        COLORRESPONSEUNIT_100000S = 5,	/* hundred-thousandths */
        PREDICTOR_NONE = 1,	/* no prediction scheme used */
        PREDICTOR_HORIZONTAL = 2,	/* horizontal differencing */
        PREDICTOR_FLOATINGPOINT = 3,/* floating point predictor */
        /// <summary>
        /// Zero here means clean data, not an absent value.
        /// </summary>
        CLEANFAXDATA_CLEAN = 0,	/* no errors detected */
        CLEANFAXDATA_REGENERATED = 1,	/* receiver regenerated lines */
        CLEANFAXDATA_UNCLEAN = 2,	/* uncorrected errors exist */
        INKSET_CMYK = 1,	/* !cyan-magenta-yellow-black color */
        INKSET_MULTIINK = 2,	/* !multi-ink or hi-fi color */
        EXTRASAMPLE_UNSPECIFIED = 0,	/* !unspecified data */
        EXTRASAMPLE_ASSOCALPHA = 1,	/* !associated alpha channel */
        EXTRASAMPLE_UNASSALPHA = 2,	/* !unassociated alpha channel */
        JPEGPROC_BASELINE = 1,	/* !baseline sequential */
        JPEGPROC_LOSSLESS = 14,/* !Huffman coded lossless */
        YCBCRPOSITION_CENTERED=1,/* !as in PostScript Level 2 */
        YCBCRPOSITION_COSITED=2,/* !as in CCIR 601-1 */
        JPEGCOLORMODE_RAW=0,	/* unconverted */
        JPEGCOLORMODE_RGB=1,	/* CCIR Rec 601-1 YCbCr colorspace conversion */
        /// <summary>
        /// Like PerSample these lie above 0xFFFF so they can never match a tag number stored in a
        /// file.
        /// </summary>
        JPEGQUALITY =(0x10000 + 1),
        JPEGCOLORMODE = (0x10000 + 2),
        JPEGTABLESMODE = (0x10000 + 3),
        /// <summary>
        /// Bit flags; both tables together give 0x3.
        /// </summary>
        JPEGTABLESMODE_QUANT = 0x1,	/* include quantization tbls */
        JPEGTABLESMODE_HUFF = 0x2,	/* include Huffman tbls */

    }
}
