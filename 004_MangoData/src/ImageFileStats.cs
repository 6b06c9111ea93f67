using System;
using Norvevik.Data;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

namespace Mango.Data
{
  public class ImageFileStats
  {
    /// <summary>
    /// return the number of pixels in a source given ideally by path (gets dimension data from the header)
    /// </summary>
    /// <param name="source">Path to File from which we are returning PixelCount</param>
    /// <returns>the pixel count; throws if the file is missing or cannot be read</returns>
    public static long GetImageSize(string source)
    {
      return GetImageSizeInner(source);
    }
    /// <summary>
    /// As GetImageSize, but uses an unzipped annotations folder
    /// </summary>
    /// <param name="source">Path to file</param>
    /// <param name="annotationsFolderForTest">Path to unzipped annotations</param>
    /// <returns>Image size in pixels</returns>
    public static long GetImageSizeForTest(string source, string annotationsFolderForTest)
    {
      return GetImageSizeInner(source, annotationsFolderForTest);
    }

    /// <summary>
    /// source may carry extra data after '|', such as a crop; only the part before it is the file
    /// path. QPSlide and QPExport readers get the full source.
    /// </summary>
    static long GetImageSizeInner(string source, string annotationsFolderForTest = null)
    {
      var path = GetPathFromSource(source);
      CheckFileExists(path);
      var fileType = Path.GetExtension(path).ToLowerInvariant();
      if (fileType == ".multicube")
      {
        var cubeSource = new CubeSourceFromFile(path, new ImageLoadSettings());
        var imageSize = cubeSource.RawCubeInfo.ImageSize;
        var area = imageSize.Width * imageSize.Height;
        if (area == 0)
        {
          throw new Exception($@"MultiCube reported ImageSize of zero:{path}");

        }
        // The uint cast wraps any area at or above 2^32, and any negative area.
        return (uint)area;
      } 
      else if (fileType == ".qpexport")
      {
        // prepare to read data from the TIFF.
        using (var tr = new PelbeTor.PelbeTorReader(source, 200))
        {
          // read height, width
          var frame = (PelbeTor.TiffInfo)tr.SlideInfo.FrameInfo[0];
          // The product is evaluated in the frame fields' own type before it is widened to long.
          return (long)(frame.Width * frame.Length);
        }
      }
      else if (fileType == ".qpslide")
      {
        return QPSlideAnnotationCubeSource.GetUnbinnedSize(source, annotationsFolderForTest);
      }
      else if (FileTypes.TiffFileExtensions.Contains(fileType) || FileTypes.OtherFileExtensions.Contains(fileType))
      {
        var imageInfo = new ImageFileInfo(path);

        // ImageFileInfo accepts a PNG with a .bmp extension, so that case is rejected explicitly
        // here.
        if (fileType == ".bmp" && imageInfo.ImageType == ImageFileInfo.TypePNG)
        {
          throw new Exception($@"This Bmp file '{source}' is actually a PNG");
        }
        // An Empty size means the header held no usable dimensions.
        if (!imageInfo.ImageSize.isEmpty)
        {
          return imageInfo.ImageSize.Width * imageInfo.ImageSize.Height;
        }
        throw new Exception($@"'{source}' could not be read as a NetPbm file");
      }
      else
      {
        throw new ArgumentException($@"{fileType.Substring(1)} is not a supported image format");
      }
    }

    public static string GetPathFromSource(string source)
    {
      if (!string.IsNullOrEmpty(source))
      {
        // Split always returns at least one element, so First never throws here.
        return source.Split('|').First();
      }

      return string.Empty;
    }

    /// <summary>
    /// Checks that the image file exists
    /// </summary>
    /// <param name="path">The path of the image file</param>
    private static void CheckFileExists(string path)
    {
      if (!File.Exists(path))
      {
        throw new ArgumentException($@"File was not found in GetImageSize:{path}");
      }
    }

    /// <param name="source">filepath, possibly with crop</param>
    public static FileTypes.FileType GetFileTypeForImage(string source)
    {
      var path = GetPathFromSource(source);
      if (!Path.HasExtension(path))
      {
        throw new Exception("No filetype for valid image");
      }

      string type = Path.GetExtension(path).ToLowerInvariant();
      switch (type)
      {
        case ".jpg":
        case ".bmp":
        case ".png":
        case ".tif":
        case ".pgm":
          return FileTypes.FileType.RGB;
        case ".multicube":
        case FileTypes.LegacyFileExtension:
          return FileTypes.FileType.Multispectral;
        case ".qpslide":
          return FileTypes.FileType.QPSlide;
        case ".qpexport":
          return FileTypes.FileType.QPExport;
        default:
          throw new Exception(@"type couldn't be determined for image," + type);
      }
    }

    /// <summary>
    /// If the current slide path is not in studyFolder, use remap the path to be inside the study folder and return that path.
    /// Studies are loaded with a specific source path constructed through Path.Combine in Model, so while correct format for the current OS, we expect
    /// the remapped slidePath's format to be appropriate for the current OS.
    /// </summary>
    public static string RemapToStudyFolder(string slidePath, string studyFolder)
    {
      // Keeps only the last one or two folders of slidePath, as chosen by PathRelativeToStudy, and
      // puts them under studyFolder. An empty studyFolder leaves the path unchanged.
      return string.IsNullOrEmpty(studyFolder) ? slidePath : Path.Combine(studyFolder, PathRelativeToStudy(slidePath));
    }

    public static string GetStudyFolder(string slideOrSnapshotPath)
    {
      // For example, study/Scans/Set1/a.tif gives the study folder "study", and
      // study/Snapshots/s.png also gives "study", when the snapshot folder name matches
      // AppFolders.SnapshotsFolder.
      var slideOrSnapshotFolder = Path.GetDirectoryName(Path.GetFullPath(slideOrSnapshotPath));

      // Inside the snapshots folder we go one folder up, otherwise two folders
      return NameHelpers.NamesMatch(Path.GetFileName(slideOrSnapshotFolder), AppFolders.SnapshotsFolder)
        ? Path.GetDirectoryName(slideOrSnapshotFolder)
        : Path.GetDirectoryName(Path.GetDirectoryName(slideOrSnapshotFolder));
    }

    /// <summary>
    /// Returns the path of the file relative to the folder returned by GetStudyFolder
    /// </summary>
    public static string PathRelativeToStudy(string slideOrSnapshotPath)
    {
      var fileName = Path.GetFileName(Path.GetFullPath(slideOrSnapshotPath));
      var containingFolder = Path.GetDirectoryName(Path.GetFullPath(slideOrSnapshotPath));
      var parentOfContainingFolder = Path.GetFileName(containingFolder);

      // Inside the snapshots folder only that folder is included; otherwise the two containing folders are included
      return NameHelpers.NamesMatch(parentOfContainingFolder, AppFolders.SnapshotsFolder)
        ? Path.Combine(parentOfContainingFolder, fileName)
        : Path.Combine(Path.GetFileName(Path.GetDirectoryName(containingFolder)), parentOfContainingFolder, fileName);
    }
  }
}
