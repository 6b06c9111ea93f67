/*
 * Makes sure a folder exists at a path, first deleting a plain file with that name, and can do the
 * same for the parent folder of a path.
 */
using System.IO;

namespace FenteRia
{

    public static class DirectoryUtils
    {

        public static void ValidateFolder(string folderName)
        {
            // A file with the folder's name would make Directory.CreateDirectory throw, so it is
            // removed first.
            if (File.Exists(folderName) && !(( File.GetAttributes(folderName) & FileAttributes.Directory) == FileAttributes.Directory))
            {
                File.Delete(folderName);
            }

            Directory.CreateDirectory(folderName);
        }

        public static void ValidateParentFolder(string path)
        {
            string parent = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(parent))
            {
                ValidateFolder(parent);
            }
        }
    } //end static class DirectoryUtils
}
