/*
 * Holds a FileType enum of file kinds and constants for dot-prefixed, lowercase file extensions.
 * Two arrays group the two TIFF spellings and the bitmap, JPEG and PNG spellings.
 */
using System.Runtime.CompilerServices;


namespace Norvevik.Data
{
    public class FileTypes
    {
        /// <summary>
        /// The enum members are not linked to the extension constants anywhere in this class.
        /// </summary>
        public enum FileType
        {
            Multispectral,
            RGB,
            AllImage,
            Project,
            Procedure,
            ProjectOrProcedure,
            QPSlide,
            QPExport
        }
        public const string LegacyFileExtension = ".im3";
        public const string QPSlideExtension = ".qptiff";
        public const string QPExportExtension = ".qpexport";
        public const string TifExtension = ".tif";
        public const string TifExtensionAlt = ".tiff";

        public const string BitmapExtension = ".bmp";
        public const string JPEGExtension = ".jpg";
        public const string JPEGExtensionAlt = ".jpeg";
        public const string PNGExtension = ".png";

        /// <summary>
        /// Both arrays are built from the constants above, so editing a constant also changes the
        /// array contents; TIFF and JPEG each appear with both spellings.
        /// </summary>
        public static string[] TiffFileExtensions = new string[] { TifExtension, TifExtensionAlt };
        public static string[] OtherFileExtensions = new string[] { BitmapExtension, JPEGExtension, JPEGExtensionAlt, PNGExtension};

    }
    
}
