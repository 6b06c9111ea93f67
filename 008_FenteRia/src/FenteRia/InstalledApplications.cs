/*
 * Finds installed copies of an application and reads its settings. GetAllVersions scans a fixed
 * set of program-files folders for subfolders named as version numbers that hold the application's
 * executable. GetLatestVersion picks the highest of these, or null if none are found.
 * GetConfigFile returns the first existing config path from a list of candidates, and
 * GetConfigEntryFromFile reads one key from such a file.
 */
namespace FenteRia
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using Mango.Serialization;

	public class InstalledVersionInfo : IComparable<InstalledVersionInfo>
	{
		public string InstalledPath;
		public Version Version;

		public InstalledVersionInfo(string installedPath, Version version)
		{
			InstalledPath = installedPath;
			Version = version;
		}

		/// <summary>
		/// Ordering uses Version alone, so two installs with equal versions in different folders
		/// compare as equal.
		/// </summary>
		public int CompareTo(InstalledVersionInfo other)
		{
			return Version.CompareTo(other.Version);
		}
	}

	public static class InstalledApplications
	{
		public static InstalledVersionInfo GetLatestVersion(string appName)
		{
			var versionInfos = GetAllVersions(appName);
			if (versionInfos.Count > 0)
			{
				// Enumerable.Max uses the CompareTo above, so the highest version wins.
				return System.Linq.Enumerable.Max(versionInfos);
			}
			return null;
		}

		public static List<InstalledVersionInfo> GetAllVersions(string appName)
		{
			var result = new List<InstalledVersionInfo>();
			// Results keep this folder order, and duplicates across folders are not removed.
			SearchFileSystem(@"C:\Program Files\Prinera", appName, result);
			SearchFileSystem(@"C:\Program Files (x86)\Prinera", appName, result);
			SearchFileSystem(@"C:\Program Files\GalleVan", appName, result);
			SearchFileSystem(@"C:\Program Files (x86)\PerkinElmer", appName, result);
			SearchFileSystem(@"C:\Program Files\Northbridge Biosystems", appName, result);
			SearchFileSystem(@"C:\Program Files (x86)\Northbridge Biosystems", appName, result);
			return result;
		}

		public static string GetConfigFile(string appName)
		{
			var dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			var paths = new List<string>
			{
				dir + "/Prinera/" + appName + "/" + appName + ".config",
				dir + "/GalleVan/" + appName + "/" + appName + ".config",
			};
			// This was moved here directly from inForm.exe during the company name change
			if (appName == "inForm")
			{
				// For this one application name the whole candidate list is replaced, not added
				// to.
				paths = new List<string>
				{
					dir + "/CyviRel/" + appName + "/" + appName + ".config",
				};
			}
			foreach (var path in paths)
			{
				if (File.Exists(path))
				{
					return path;
				}
			}
			// An empty string, not null, means no candidate file exists.
			return String.Empty;
		}

		public static string GetConfigEntryFromFile(string configPath, string key, string defaultKey = "")
		{
			try
			{
				// The file is read as a string-to-string dictionary under the root name
				// Configuration; a missing key returns defaultKey.
				var configFile = Serializer.DeserializeFromFile<Dictionary<string, string>>(configPath, "Configuration");
				return configFile.ContainsKey(key) ? configFile[key] : defaultKey;
			}
			catch
			{
				// Any read or parse failure returns defaultKey.
				return defaultKey;
			}
		}

		static void SearchFileSystem(string baseDir, string appName, List<InstalledVersionInfo> result)
		{
			var rootDirInfo = new DirectoryInfo(Path.Combine(baseDir, appName));
			if (!rootDirInfo.Exists)
				return;

			const string exeExt = ".exe";
			var appExeName = String.Format("{0}{1}", appName, exeExt);
			var versionDirs = rootDirInfo.GetDirectories();
			foreach (var versionDir in versionDirs)
			{
				Version version;
				try
				{
					// Folders whose names do not parse, e.g. "latest" or a single number like "3",
					// throw here and are skipped.
					version = new Version(versionDir.Name);
				}
				catch
				{
					continue;
				}

				var matchingExes = versionDir.GetFiles(appExeName);
				if (matchingExes.Length > 0)
				{
					// GetFiles with an exact name yields at most one match on a normal folder, so
					// the first is taken.
					result.Add(new InstalledVersionInfo(matchingExes[0].FullName, version));
				}
			}
		}
	}
}
