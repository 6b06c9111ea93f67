/*
 * Finds installed copies of an application by scanning a fixed set of location roots for
 * subfolders named as version numbers that contain the application's executable, then picks the
 * newest. It also locates a per-application configuration file under the common application data
 * folder and reads single string entries from it. On any read failure it falls back to a default
 * supplied by the caller. InstalledVersionInfo pairs an executable path with its version and
 * orders instances by version alone, which is the ordering GetLatestVersion relies on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mango.Serialization;

namespace FenteRia
{
    public static class InstalledApplications
    {
        public static InstalledVersionInfo GetLatestVersion(string appName)
        {
            var localInstalls = GetAllVersions(appName);
            if (localInstalls.Count > 0)
            {
                // Max uses InstalledVersionInfo's IComparable ordering, so the entry with the
                // highest Version wins, whichever location it came from. An empty search gives
                // null rather than throwing.
                return localInstalls.Max();
            }
            return null;
        }

        public static List<InstalledVersionInfo> GetAllVersions(string appName)
        {
            // Each GetInstallInfo call appends to this one shared list, so call order affects only
            // list order, not which install counts as latest.
            List<InstalledVersionInfo> installLocations = new List<InstalledVersionInfo>();

            GetInstallInfo(@"Software\Ralvoto\Applications\", appName, installLocations);
            GetInstallInfo(@"Software\Ralvoto\Applications\", appName, installLocations);
            GetInstallInfo(@"Software\Wow6432Node\Ralvoto\Applications\", appName, installLocations);

            // Also search in ProductAppData for per-product installs.
            GetInstallInfo(@"Software\Ralvoto\ProductAppData\7.0\Applications\", appName, installLocations);
            GetInstallInfo(@"Software\Ralvoto\ProductAppData\7.0\Applications\", appName, installLocations);
            GetInstallInfo(@"Software\Wow6432Node\Ralvoto\ProductAppData\7.0\Applications\", appName, installLocations);

            return installLocations;
        }

        /// <summary>
        /// Candidates are checked in order and the first existing file is returned. One specific
        /// application name replaces the list with a single, different candidate. When no candidate
        /// exists the result is an empty string, not null.
        /// </summary>
        public static string GetConfigFile(string appName)
        {
            string localData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

            List<string> possibleLocations = new List<string>()
            {
                localData + @"\Clarient\Applications\" + appName + @"\" + appName + @"Config.dat",
                localData + @"\Clarient\ProductAppData\7.0\Applications\" + appName + @"\" + appName + @"Config.dat"
            };

            if (appName == "Inform")
            {
                possibleLocations = new List<string>()
                {
                    localData + @"\Clarient\Products\" + appName + @"\" + appName + @"Config.dat"
                };
            }

            foreach (string loc in possibleLocations)
            {
                if (System.IO.File.Exists(loc))
                {
                    return loc;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Reads the file as a string-to-string dictionary stored under the ConfigEntries name.
        /// defaultKey is the value returned when the lookup fails; it is not a key.
        /// </summary>
        public static string GetConfigEntryFromFile(string configPath, string key, string defaultKey = "")
        {
            string value;

            // Any failure, such as an empty path or unreadable file, returns the default value.
            try //Some paths make be empty
            {
                Dictionary<string, string> configEntries = Serializer.DeserializeFromFile<Dictionary<string, string>>(configPath, "ConfigEntries");

                if (configEntries.ContainsKey(key))
                {
                    value = configEntries[key];
                }
                else
                {
                    // The default is also returned when the file reads successfully but lacks the
                    // key.
                    value = defaultKey;
                }
            }
            catch
            {
                return defaultKey;
            }

            return value;
        }

        #region Helpers

        private static void GetInstallInfo(string location, string appName, List<InstalledVersionInfo> installList)
        {
            // The location is combined with appName and probed as a directory, and a missing
            // directory adds nothing.
            DirectoryInfo dir = new DirectoryInfo(Path.Combine(location, appName));

            if (!dir.Exists)
            {
                return;
            }

            string searchString = appName + ".exe";

            foreach (DirectoryInfo appDir in dir.GetDirectories())
            {
                Version installedVersion;

                try
                {
                    // Folder names must parse as System.Version. For example, 2.3.1 parses, while
                    // a name like Current Release throws and is skipped.
                    installedVersion = new Version(appDir.Name);
                }
                catch
                {
                    //Directory was not in appVersion format - OK, This occurs for "Current Release" folder, ignore it
                    continue;
                }

                // The search string has no wildcard, so only a file named exactly appName.exe in
                // that version folder counts, and folders without it are skipped.
                FileInfo[] files = appDir.GetFiles(searchString);
                if (files.Length == 0)
                {
                    continue;
                }
                else
                {
                    installList.Add(new InstalledVersionInfo(files[0].FullName, installedVersion));
                }
            }
        }
        #endregion
    }

    public class InstalledVersionInfo : IComparable<InstalledVersionInfo>
    {
        public string InstalledPath;
        public Version Version;

        public InstalledVersionInfo(string installedPath, Version version)
        {
            this.InstalledPath = installedPath;
            this.Version = version;
        }

        /// <summary>
        /// Comparison uses Version only, so two installs with the same version at different paths
        /// compare as equal.
        /// </summary>
        public int CompareTo(InstalledVersionInfo other)
        {
            return this.Version.CompareTo(other.Version);
        }
    }
}
