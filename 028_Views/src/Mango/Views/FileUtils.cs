namespace Mango.Views {
	using System;
	using System.Collections.Generic;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Windows.Forms;

	using FenteRia;
	
	using Mango.Data.FileTypes;

	/// <summary>
	/// Constants and methods for opening or saving image files.
	/// </summary>
	public class FileUtils {
		/// <summary>
		/// Filter for Multispectral Files.
		/// </summary>
		public const string MULTISPECTRAL_FILTER = "Multi-Spectral Files (*.im3)|*.im3";

		/// <summary>
		/// Filter for RGB Files.
		/// </summary>
		public const string RGB_FILTER = "Image Files (*.TIF;*.TIFF;*.BMP;*.JPG;*.JPEG;*.PNG)|*.TIF;*.TIFF;*.BMP;*.JPG;*.JPEG;*.PNG";

		/// <summary>
		/// Filter for Tiff files.
		/// </summary>
		public const string TIFF_FILTER = "TIFF files (*.tif)|*.tif";

		/// <summary>
		/// Filter for QPTiff files.
		/// </summary>
		public const string QPSLIDE_FILTER = "Prinera Digital Slide (*.qptiff)|*.qptiff";

		/// <summary>
		/// Filter for QPExport files.
		/// </summary>
		public const string QPEXPORT_FILTER = "Prinera Tiff Extract files (*.qpexport)|*.qpexport";

		/// <summary>
		/// Representation of file descriptors for all filetypes by FileType name.
		/// </summary>
		private static Dictionary<FileType, string> s_fileDescriptors = new Dictionary<FileType, string>() {
			{FileType.IM3, MULTISPECTRAL_FILTER},
			{FileType.TIFF, TIFF_FILTER},
			{FileType.RGB, string.Format("{0}|{1}|{2}|{3}|{4}", RGB_FILTER, MULTISPECTRAL_FILTER, QPSLIDE_FILTER, TIFF_FILTER, QPEXPORT_FILTER)},
			{FileType.CROPHI, QPSLIDE_FILTER},
			{FileType.CQF, QPEXPORT_FILTER},
			{FileType.CQE, QPEXPORT_FILTER},
			{FileType.QPTIFF, QPSLIDE_FILTER},
			{FileType.QPEXPORT, QPEXPORT_FILTER}
		};

		/// <summary>
		/// Representation of open dialog titles for all filetypes by FileType name.
		/// </summary>
		private static Dictionary<FileType, string> s_openDialogTitles = new Dictionary<FileType, string>() {
			{FileType.IM3, "Import Multispectral Image"},
			{FileType.TIFF, "Import Tiff Image"},
			{FileType.RGB, "Import RGB Image"},
			{FileType.CROPHI, "Import Prinera Digital Slide"},
			{FileType.CQF, "Import Prinera Tiff Extract"},
			{FileType.CQE, "Import Prinera Tiff Extract"},
			{FileType.QPTIFF, "Import Prinera Digital Slide"},
			{FileType.QPEXPORT, "Import Prinera Tiff Extract"}
		};

		/// <summary>
		/// Representation of save dialog titles for all filetypes by FileType name.
		/// </summary>
		private static Dictionary<FileType, string> s_saveDialogTitles = new Dictionary<FileType, string>() {
			{FileType.IM3, "Export Multispectral Image"},
			{FileType.TIFF, "Export Tiff Image"},
			{FileType.RGB, "Export RGB Image"},
			{FileType.CROPHI, "Save As Prinera Digital Slide"},
			{FileType.CQF, "Save As Prinera Tiff Extract"},
			{FileType.QPTIFF, "Save As Prinera Digital Slide"},
			{FileType.QPEXPORT, "Save As Prinera Tiff Extract"},
		};

		/// <summary>
		/// Create an open file dialog based on a given filetype.
		/// 
		/// Filters and titles as well as allowed multi-selection for certain files are set
		/// within this method.
		/// </summary>
		/// <param name="fileType">FileType (from enum) for this file.</param>
		/// <returns>An OpenFileDialog capable of opening files of this type.</returns>
		public static OpenFileDialog GetOpenFileDialog(FileType fileType) {
			OpenFileDialog retVal = new OpenFileDialog();

			// The dictionary indexer throws KeyNotFoundException for a file type that has no entry
			// in either lookup.
			retVal.Filter = s_fileDescriptors[fileType];
			retVal.Title = s_openDialogTitles[fileType];

			//open multiple files if eligible
			if (fileType <= FileType.RGB || (fileType >= FileType.QPTIFF && fileType <= FileType.QPEXPORT))
				retVal.Multiselect = true;

			return retVal;
		}

		/// <summary>
		/// Create a save file dialog based on a given filetype.
		/// 
		/// Filters and titles as well as allowed multi-selection for certain files are set
		/// within this method.
		/// </summary>
		/// <param name="fileType">FileType (from enum) for this file.</param>
		/// <returns>A SaveFileDialog capable of saving files of this type.</returns>
		public static SaveFileDialog GetSaveFileDialog(FileType fileType) {
			SaveFileDialog retVal = new SaveFileDialog();

			retVal.Filter = s_fileDescriptors[fileType];
			// Save titles are looked up in their own table, so a type with no save title throws
			// here even when it has a filter.
			retVal.Title = s_saveDialogTitles[fileType];

			return retVal;
		}

		/// <summary>
		/// Shows dialog with default selected directory. After selecting file new path will be saved.
		/// </summary>
		/// <param name="fileDialog">Dialog that should be opened on desired type.</param>
		/// <param name="directoryType">Type of default directory to look up and save.</param>
		/// <returns>Dialog result for selecting files.</returns>
		public static DialogResult ShowDialogWithDefaultLocation(FileDialog fileDialog, DefaultDirectoryType directoryType) {
			fileDialog.InitialDirectory = GetDefaultDirectory(directoryType);
			DialogResult result = fileDialog.ShowDialog();

			if (result == DialogResult.OK) {
				// Only the folder of the chosen file is remembered. With multiselect the first
				// selected file's folder is used.
				string directory = Path.GetDirectoryName(fileDialog.FileName);
				SaveDefaultDirectory(directory, directoryType);
			}

			return result;
		}

		/// <summary>
		/// Shows dialog with default selected directory. After selecting directory the selection will be saved.
		/// </summary>
		/// <param name="fileDialog">Folder selection dialog.</param>
		/// <param name="directoryType">Type of default directory to look up and save.</param>
		/// <returns>Dialog result.</returns>
		public static DialogResult ChooseFolderWithDefaultLocation(FolderBrowserDialog fileDialog, DefaultDirectoryType directoryType) {
			// SelectedPath is seeded from the stored default, which falls back to the user's
			// documents folder when nothing is stored.
			fileDialog.SelectedPath = GetDefaultDirectory(directoryType);
			DialogResult result = fileDialog.ShowDialog();

			if (result == DialogResult.OK) {
				string directory = fileDialog.SelectedPath;
				SaveDefaultDirectory(directory, directoryType);
			}

			return result;
		}

		/// <summary>
		/// Get the filter index for a given filetype in one of our image file savers.
		/// </summary>
		/// <param name="filetype">Filetype.</param>
		/// <returns>Filter index for use when saving images.</returns>
		public static int GetFilterIndexForFileType(FileType filetype) {
			// Indices are always measured against the combined RGB filter set, because that set is
			// what the image save dialogs use.
			string choice = null;
			int index = 0;
			string filterSet = s_fileDescriptors[FileType.RGB];

			try {
				choice = ParseFilters(s_fileDescriptors[filetype])[0];
				// GetFilterIndexForFilterChoice returns 0 when the choice is not in the set,
				// because IndexOf gives -1 and one is added.
				index = GetFilterIndexForFilterChoice(choice, filterSet);
			} catch (Exception) {
				// A file type with no filter entry makes the lookup throw, and it falls back to
				// the first filter, index 1.
				index = 1;
			}

			return index;
		}

		/// <summary>
		/// Get a filter choice (e.g. "*.tiff | *.tiff") given a selected index and a filter set (previous + filter string set).
		/// </summary>
		/// <param name="filterIndex">Filter index.</param>
		/// <param name="filterSet">Filter string set (previous + filter string set).</param>
		/// <returns>String representing the currently selected filter.</returns>
		public static string GetFilterChoiceForFilterIndex(int filterIndex, string filterSet) {
			string retVal = null;
			List<string> choices = ParseFilters(filterSet);
			// FileDialog.FilterIndex is one-based, while the parsed list is zero-based.
			filterIndex--; // Adjust for index flop.

			try {
				retVal = choices[filterIndex];
			} catch (Exception) {
				// An out-of-range index, including 0 or a negative one, falls back to the first
				// choice. An empty filter set still yields one choice from Split, so choices[0] is
				// present, but an odd number of parts makes ParseFilters throw first.
				retVal = choices[0];
			}

			return retVal;
		}

		/// <summary>
		/// Given a filter choice and a filter set, retrieve the filter index for that choice.
		/// </summary>
		/// <param name="filterChoice">The chosen filter, e.g. "*.tif | *.tif".</param>
		/// <param name="filterSet">Filter string set.</param>
		/// <returns>Filter index.</returns>
		public static int GetFilterIndexForFilterChoice(string filterChoice, string filterSet) {
			List<string> choices = ParseFilters(filterSet);

			// The result is one-based to match FileDialog.FilterIndex, and it is 0 when the choice
			// is absent.
			return choices.IndexOf(filterChoice) + 1; // 1-based indexing.
		}

		/// <summary>
		/// Parse out a choice set from a filter set.
		/// </summary>
		/// <param name="filterSet">Filter set.</param>
		/// <returns>List of filter choices.</returns>
		private static List<string> ParseFilters(string filterSet) {
			// Filters alternate between a description and a pattern, so each pair becomes one
			// choice. For example "A|*.a|B|*.b" gives "A | *.a" and "B | *.b". An odd part count
			// throws at i + 1.
			string[] filters = filterSet.Split('|');
			List<string> choices = new List<string>();

			for (int i = 0; i < filters.Length; i += 2)
				choices.Add(string.Format("{0} | {1}", filters[i], filters[i + 1]));

			return choices;
		}

		/// <summary>
		/// Get our save as filter.
		/// </summary>
		/// <returns>Filter specifying how to save images.</returns>
		public static string GetRGBSaveAsFilter() {
			// Defaults to "1" when nothing is stored, which is the first filter in one-based
			// dialog terms.
			return ConfigUtils.Get<string>("filetype", "1");
		}

		/// <summary>
		/// Set the RGB save as filter state.
		/// </summary>
		/// <param name="filter">File.</param>
		public static void SetRGBSaveAsFilter(string filter) {
			ConfigUtils.Set("filetype", filter);
		}

		/// <summary>
		/// Is this a Mango project file?
		/// </summary>
		/// <param name="path">File  to examine.</param>
		/// <returns>True if given path is a Mango project path.</returns>
		public static bool IsProjectPath(string path) {
			// The comparison ignores case, so ".MANGO" also matches. A path without an extension
			// yields an empty extension and returns false.
			return ".mango".Equals(Path.GetExtension(path).ToLowerInvariant());
		}

		/// <summary>
		/// Get our special image file format extensions.
		/// </summary>
		/// <param name="filename">Filename includng extension.</param>
		/// <returns>Image format.</returns>
		public static ImageFormat GetImageFormatForFilename(string filename) {
			// The check runs before lookup, so an extensionless name fails with a clearer message
			// than the unknown-extension error.
			if (!Path.HasExtension(filename))
				throw new Exception("File name must have an extension");

			// The extension is lower-cased so ".TIF" and ".tif" map to the same format.
			string extension = Path.GetExtension(filename).ToLowerInvariant();
			switch (extension) {
				case ".bmp": return ImageFormat.Bmp;
				case ".gif": return ImageFormat.Gif;
				case ".jpg":
				case ".jpeg": return ImageFormat.Jpeg;
				case ".png": return ImageFormat.Png;
				case ".tif":
				case ".tiff": return ImageFormat.Tiff;
			}

			// Any extension outside the cases above throws, including ".im3" and ".qptiff", which
			// the open filters accept.
			throw new Exception(string.Format("No known image format for extension: {0}", extension));
		}

		/// <summary>
		/// Get the configuation key for the directory type.
		/// </summary>
		/// <param name="directoryType">Default directory type to get key for.</param>
		/// <returns>String to use as key.</returns>
		private static string GetDefaultDirectoryKy(DefaultDirectoryType directoryType) {
			switch (directoryType) {
				case DefaultDirectoryType.ddt_General: return "PathToDefaultFilesLocation";
				case DefaultDirectoryType.ddt_Export: return "PathToDefaultExportFilesLocation";
			}

			// Reached only for enum values outside ddt_General and ddt_Export, for example a value
			// cast from an integer.
			throw new ArgumentException("Unknow default directory type");
		}

		/// <summary>
		/// Get path to default dirctory by type.
		/// </summary>
		/// <param name="directoryType">TYpe of directory.</param>
		/// <returns>Path to directory.</returns>
		public static string GetDefaultDirectory(DefaultDirectoryType directoryType) {
			string retval = FenteRia.ConfigUtils.Get<string>(GetDefaultDirectoryKy(directoryType), string.Empty);
			// Both a missing key and a stored empty value fall back to the documents folder. The
			// fallback is not saved.
			if (string.IsNullOrEmpty(retval)) {
				// if there is no directory one time, we use a default path to default directory
				retval = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
			}

			return retval;
		}

		/// <summary>
		/// Save path to default directory by type.
		/// </summary>
		/// <param name="path">Path to save.</param>
		/// <param name="directoryType">Type of directory.</param>
		public static void SaveDefaultDirectory(string path, DefaultDirectoryType directoryType) {
			// An empty path is not saved, so a previously stored folder is kept rather than
			// cleared.
			if (string.IsNullOrEmpty(path)) {
				// No need to save empty path.
				return;
			}

			FenteRia.ConfigUtils.Set(GetDefaultDirectoryKy(directoryType), path);
		}

		/// <summary>
		/// Remove a file.
		/// </summary>
		/// <param name="file">Path to a file.</param>
		public static void RemoveFile(string file) {
			// Any failure to delete is logged and swallowed, so callers never see an exception and
			// cannot tell whether the file was removed.
			try {
				if (File.Exists(file)) {
					File.Delete(file);
				}
			} catch (Exception ex) {
				FenteRia.Log.TraceError(ex.ToString());
			}
		}

		/// <summary>
		/// Default directory type for open/save dialogs.
		/// </summary>
		public enum DefaultDirectoryType {
			/// <summary>
			/// General default directory.
			/// </summary>
			ddt_General = 0,

			/// <summary>
			/// Export default directory.
			/// </summary>
			ddt_Export = 1,
		}
	}
}
