using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace Mango.Data
{
    public partial class ArchiveWriteCube
    {
        /// <summary>
        /// The thumbnail's pixels as 32-bit BGRA, row by row (height * width * 4 bytes), the
        /// layout the thumbnail section's shape describes.
        /// </summary>
        private static byte[] GetThumbnailBuffer(Bitmap thumbnail)
        {
            var rect = new Rectangle(0, 0, thumbnail.Width, thumbnail.Height);
            var data = thumbnail.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            try
            {
                int rowBytes = thumbnail.Width * 4;
                var buffer = new byte[rowBytes * thumbnail.Height];
                for (int y = 0; y < thumbnail.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, buffer, y * rowBytes, rowBytes);
                return buffer;
            }
            finally
            {
                thumbnail.UnlockBits(data);
            }
        }
    }

    internal partial class WriteArchiveHeader
    {
        /// <summary>A group: a Class entry whose contents are its subgroups.</summary>
        internal WriteArchiveHeader(string name)
            : this(name, ArchiveTypes.Class, null)
        {
        }

        /// <summary>An entry of the given type and shape; its data is given by SetData.</summary>
        internal WriteArchiveHeader(string name, ArchiveTypes type, IEnumerable<int> dims)
            : base(name, type, dims)
        {
        }
    }
}
