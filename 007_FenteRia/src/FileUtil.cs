/*
 * Static helpers for file paths: they swap invalid path characters for a replacement string, find
 * the one file in a directory that matches a pattern, and turn a local or mapped-drive path into
 * its UNC form through the Windows mpr.dll API. Each method stands alone, with no shared state and
 * no required call order.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FenteRia
{
    public static partial class FileUtil
    {
        /// <summary>
        /// Level 1 is the only info level passed by this class. The callee writes the required byte
        /// count back through bufferSize when the buffer is too small.
        /// </summary>
        [DllImport("mpr.dll", EntryPoint = "WNetGetUniversalName", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int WNetGetUniversalName(string localPath,
            [MarshalAs(UnmanagedType.U4)] int levelOfInfo, IntPtr buffer, [MarshalAs(UnmanagedType.U4)] ref int bufferSize);

        /// <summary>Go through <paramref name="name"/>, replacing any invalid file path characters with the specified <paramref name="replacement"/>.</summary>
        public static string ReplaceInvalidPathCharacters(string name, string replacement)
        {
            // A replacement holding an invalid character would put those characters back into the
            // result, so it is rejected before any work is done.
            if(InvalidPathCharacters.Any(a => replacement.Contains(a)))
                throw new ArgumentException("THe replacement string may not contain any of the InvalidPathCharacters.");

            // Adjacent invalid characters leave an empty part between them, so each one gets its
            // own replacement rather than sharing one.
            string[] parts = name.Split(InvalidPathCharacters);
            return String.Join(replacement, parts);
        }

        public static string FindSingleFile(string inputPath, string pattern, string description)
        {
            var directory = new DirectoryInfo(inputPath);
            // GetFiles searches only the top directory, not subfolders.
            var files = directory.GetFiles(pattern);
            if(files.Length == 0)
                throw new ArgumentException("Failed to find the " + description + " in input path " + inputPath);
            if(files.Length > 1)
                throw new ArgumentException("`Too many `" + description + "' files in input path " + inputPath);

            return files[0].FullName;
        }

        public static string GetUniversalName(string localPath)
        {
            localPath = Path.GetFullPath(localPath);
            string result = null;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int currentBufferSize = 0;
                // The first call only asks for the needed size through currentBufferSize; 234 is
                // the only result that lets the code go on.
                int error = WNetGetUniversalName(localPath, 1, (IntPtr)IntPtr.Size, ref currentBufferSize);

                if(error == 2250 || error == 1200)
                    return localPath; //Not a network path

                if(error != 234)
                    throw new Win32Exception(error); // other error  (http://msdn.microsoft.com/en-us/library/aa385488(VS.85).aspx)

                buffer = Marshal.AllocCoTaskMem(currentBufferSize);

                error = WNetGetUniversalName(localPath, 1, buffer, ref currentBufferSize);

                if(error != 0)
                    throw new Win32Exception(error); // other error  (http://msdn.microsoft.com/en-us/library/aa385488(VS.85).aspx)

                // Skips IntPtr.Size header bytes and reads the rest as chars: for example, a
                // 40-byte buffer on 64-bit gives (40-8)/2 = 16 chars.
                result = Marshal.PtrToStringAuto(new IntPtr(buffer.ToInt64() + (long)IntPtr.Size), (currentBufferSize - IntPtr.Size) / sizeof(char)); //skip past DWORD size to get to the value
                result = result.Substring(0, result.IndexOf('\0')); //only read through null terminator
            }
            finally
            {
                // Runs on early return and on exceptions too; buffer stays IntPtr.Zero if it was
                // never allocated.
                Marshal.FreeCoTaskMem(buffer);
            }

            return result;
        }
    }
}
