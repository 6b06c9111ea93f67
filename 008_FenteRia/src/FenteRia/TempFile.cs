using System;
using System.IO;

namespace FenteRia
{
    /// <summary>
    /// Wraps a temporary file, deleting it when disposed.
    /// Wrap in a using block to ensure disposal:
    /// using (TempFile tempFile = new TempFile()) {}
    /// </summary>
    public class TempFile : IDisposable
    {
        public string Path { get; private set; }

        /// <summary>
        /// Creates a file in the user's temp directory.
        /// </summary>
        public TempFile()
        {
            // GetTempFileName creates an empty file on disk, so the file exists as soon as this
            // object is constructed.
            Path = System.IO.Path.GetTempFileName();
        }

        public override string ToString()
        {
            return "TempFile: " + Path;
        }

        /// <summary>
        /// The given file is taken over and will be deleted on Dispose, even though this class did
        /// not create it.
        /// </summary>
        public TempFile(string fullPath)
        {
            Path = fullPath;
        }

        public void Dispose()
        {
            // Setting Path to null after the first delete makes repeated Dispose calls do nothing.
            if (Path != null)
            {
                File.Delete(Path);
            }
            Path = null;
        }
    }
}
