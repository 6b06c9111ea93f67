using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FenteRia
{
    /// <summary>
    /// Free and total space of the volume that holds a folder. Unlike DriveInfo it takes any folder
    /// path, UNC shares included (\\server\share\folder).
    /// </summary>
    public class UncSafeDriveInfo
    {
        public UncSafeDriveInfo(string folderPath)
        {
            FolderPath = folderPath;
        }

        public string FolderPath { get; private set; }

        /// <summary>
        /// True when the folder exists and its volume answers a space query.
        /// </summary>
        public bool IsReady
        {
            get
            {
                ulong free, total;
                return Query(out free, out total);
            }
        }

        /// <summary>
        /// Bytes free on the folder's volume; throws IOException when the volume cannot be read.
        /// </summary>
        public ulong AvailableFreeSpace
        {
            get
            {
                ulong free, total;
                if (!Query(out free, out total))
                    throw new IOException("The drive holding " + FolderPath + " is not ready.");
                return free;
            }
        }

        /// <summary>
        /// Size in bytes of the folder's volume; throws IOException when the volume cannot be read.
        /// </summary>
        public ulong TotalSize
        {
            get
            {
                ulong free, total;
                if (!Query(out free, out total))
                    throw new IOException("The drive holding " + FolderPath + " is not ready.");
                return total;
            }
        }

        private bool Query(out ulong free, out ulong total)
        {
            free = total = 0;
            if (string.IsNullOrEmpty(FolderPath) || !Directory.Exists(FolderPath))
                return false;

            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                ulong totalFree;
                return GetDiskFreeSpaceEx(FolderPath, out free, out total, out totalFree);
            }

            // Elsewhere the volume is the mounted drive whose root is the longest prefix of the path.
            var full = Path.GetFullPath(FolderPath);
            var drive = DriveInfo.GetDrives()
                .Where(d => full.StartsWith(d.RootDirectory.FullName, StringComparison.Ordinal))
                .OrderByDescending(d => d.RootDirectory.FullName.Length)
                .FirstOrDefault();
            if (drive == null || !drive.IsReady)
                return false;
            free = (ulong)drive.AvailableFreeSpace;
            total = (ulong)drive.TotalSize;
            return true;
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetDiskFreeSpaceEx(string lpDirectoryName, out ulong lpFreeBytesAvailable,
            out ulong lpTotalNumberOfBytes, out ulong lpTotalNumberOfFreeBytes);
    }
}
