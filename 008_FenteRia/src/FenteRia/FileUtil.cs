/*
 * Provides file-system helpers: the set of characters treated as invalid in paths, replacing them
 * in a name, locating exactly one file that matches a pattern, and converting a local path to its
 * universal network form through the Windows mpr.dll WNetGetUniversalName call. GetUniversalName
 * uses a two-call pattern. The first call asks how large the buffer must be, and the second fills
 * an unmanaged buffer that a finally block releases.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace FenteRia
{
    public static class FileUtil
    {
        /// <summary>
        /// Info level passed to WNetGetUniversalName to request a UNIVERSAL_NAME_INFO result.
        /// </summary>
        private const int UNIVERSAL_NAME_INFO_LEVEL = 1;
        private const int REMOTE_NAME_INFO_LEVEL = 2;
        private const int ERROR_MORE_DATA = 234;
        private const int ERROR_BAD_DEVICE = 1200;
        private const int ERROR_NOT_CONNECTED = 2250;
        private const int NOERROR = 0;

        [DllImport("mpr.dll", CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int WNetGetUniversalName
            (
            string lpLocalPath,
            [MarshalAs(UnmanagedType.U4)] int dwInfoLevel,
            IntPtr lpBuffer,
            [MarshalAs(UnmanagedType.U4)] ref int lpBufferSize
            );
        public static char[] InvalidPathCharacters
        {
            // A new array is built on each access, and Union also drops any characters that appear
            // in both the fixed list and the platform list.
            get { return new[] { '<', '>', ':', '"', '/', '\\', '|', '?', '*' }.Union(Path.GetInvalidPathChars()).ToArray(); }
        }

        public static string ReplaceInvalidPathCharacters(string name, string replacement)
        {
            // The replacement is checked first so that the joined result cannot reintroduce a
            // character from the invalid set.
            if (InvalidPathCharacters.Any(c => replacement.Contains(c)))
            {
                throw new ArgumentException("Replacement string contains invalid characters.");
            }
            // The name is split on every invalid character and rejoined, so each invalid character
            // becomes one copy of the replacement: "a<>b" with "_" gives "a__b".
            return string.Join(replacement, name.Split(InvalidPathCharacters));
        }

        public static string FindSingleFile(string inputPath, string pattern, string description)
        {
            // Only the top directory is searched, using DirectoryInfo.GetFiles pattern rules;
            // anything other than exactly one match throws, with the description placed in the
            // message.
            var files = new DirectoryInfo(inputPath).GetFiles(pattern);
            if (files.Length == 0)
            {
                throw new ArgumentException("No " + description + " file found in " + inputPath);
            }
            else if (files.Length > 1)
            {
                throw new ArgumentException("Multiple " + description + " files found in " + inputPath);
            }
            return files[0].FullName;
        }

        public static string GetUniversalName(string localPath)
        {
            // Relative paths are resolved against the current directory first, so the local
            // fallback returned below is an absolute path.
            localPath = Path.GetFullPath(localPath);
            string uniPath = null;
            IntPtr buffer = IntPtr.Zero;
            try
            {
                int size = 0;
                // The first call supplies a size of zero to learn how large the buffer must be;
                // the API answers with ERROR_MORE_DATA and writes the required byte count into
                // size.
                int result = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, (IntPtr)IntPtr.Size, ref size);
                // Not connected or bad device means the path is not on a connected network drive,
                // so the full local path is returned unchanged.
                if (result == ERROR_NOT_CONNECTED || result == ERROR_BAD_DEVICE)
                {
                    return localPath;
                }
                if (result != ERROR_MORE_DATA)
                {
                    throw new Win32Exception(result);
                }
                // The buffer comes from the COM task allocator and is released in the finally
                // block, which also runs on the early return and on exceptions thrown while buffer
                // is still zero.
                buffer = Marshal.AllocCoTaskMem(size);
                result = WNetGetUniversalName(localPath, UNIVERSAL_NAME_INFO_LEVEL, buffer, ref size);
                if (result != NOERROR)
                {
                    throw new Win32Exception(result);
                }
                // UNIVERSAL_NAME_INFO begins with a pointer to the string, and the text follows it
                // in the same buffer. Skipping IntPtr.Size bytes reaches the characters. The length
                // passed is the rest of the buffer in characters, which includes the terminator, and
                // the Substring call cuts it off at the first null.
                uniPath = Marshal.PtrToStringUni(new IntPtr(buffer.ToInt64() + IntPtr.Size), (size - IntPtr.Size) / sizeof(char));
                uniPath = uniPath.Substring(0, uniPath.IndexOf('\0'));
            }
            finally
            {
                Marshal.FreeCoTaskMem(buffer);
            }
            return uniPath;
        }
    }
}
