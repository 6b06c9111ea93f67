using System.IO;
using System.Linq;

namespace FenteRia
{
    public static class MetadataUtil
    {
        /// <summary>
        /// Queries if the directory specified by the 'folder' path is a slide folder
        /// containing one or more images.
        /// </summary>
        /// <param name="folder">The path to the folder to query</param>
        /// <returns>Bool indicating whether the specified folder is a slide folder</returns>
        public static bool IsSlideFolder(this string folder)
        {
            // Any folder holding at least one *.metadata file counts, including when the folder is
            // unreadable returns 0 and so false.
            return (folder.GetNumberOfMetadataFiles() > 0);
        }

        /// <summary>
        /// Returns the number of metadata files of the provided slidefolder
        /// </summary>
        /// <param name="slideFolder">The folder to get the number of metadata files for</param>
        /// <returns>The number of metadata files</returns>
        public static int GetNumberOfMetadataFiles(this string slideFolder)
        {
            try
            {
                // A null or missing path, or a denied folder, throws here and is reported as 0
                // files.
                return Directory.GetFiles(slideFolder, "*" + ".metadata").Length;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Queries if the directory specified by the 'folder' path is not a slide folder
        /// but is a parent folder containing one or more slide folders.
        /// </summary>
        /// <param name="folder">The path to the folder to query</param>
        /// <returns>Bool indicating whether the specified folder is a parent slide folder</returns>
        public static bool IsParentSlideFolder(this string folder)
        {
            // A folder that is itself a slide folder is never a parent, even if it has slide
            // subfolders.
            if (string.IsNullOrEmpty(folder) || folder.IsSlideFolder())
                return false;
            try
            {
                // Checks direct children only; nested slide folders deeper down are not found.
                return Directory.GetDirectories(folder).Any(x => x.IsSlideFolder());
            }
            catch
            {
                return false;
            }
        }
    }
}
