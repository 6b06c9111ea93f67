using System.IO;
using FileAttributes = System.IO.FileAttributes;

namespace FenteRia
{
  public static class DirectoryUtils
  {
    public static void ValidateFolder(string folderName)
    {
      // we want to create the folder if it doesn't exist, but if there is an asset with a
      // conflicting name, we're going to get an exception from attempting to create with CreateDirectory
      if (File.Exists(folderName) && ((File.GetAttributes(folderName) & FileAttributes.Directory) != FileAttributes.Directory))
      {
        // if the existing file is not a directory then remove it to ensure that we can create our folder
        File.Delete(folderName);
      }

      Directory.CreateDirectory(folderName);
    }

    public static void ValidateParentFolder(string path)
    {
      // Makes sure the folder that holds the file at path exists.
      string folder = Path.GetDirectoryName(path);
      if (!string.IsNullOrEmpty(folder))
        ValidateFolder(folder);
    }
  }
}
